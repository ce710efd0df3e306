/*
 * A tab-host view model that reacts to DalsariaAPI messages sent through MessagingCenter. A failed
 * login or a logout swaps the root navigation back to the authentication container. "Login" and
 * "User" messages copy the account's avatar URL (and, for "User", its KRL total) into backing
 * fields and raise PropertyChanged so bindings re-read AvatarImage and KRLs.
 */
using System;
using System.ComponentModel;
using FreshMvvm;
using Xamarin.Essentials;
using Xamarin.Forms;
using MelreRio.Services;

namespace MelreRio.PageModels
{
    public class TabTemplatePageModel : FreshBasePageModel, INotifyPropertyChanged
    {
        private string _avatarURL;
        private string _KRLs = "";

        public TabTemplatePageModel()
        {
            // Subscriptions start in the constructor, so messages sent before this instance exists
            // are not received.
            MessagingCenter.Subscribe<DalsariaAPI>(this, "LoginFailed", (sender) =>
            {
                CoreMethods.SwitchOutRootNavigation("AuthenticationContainer");
            });

            MessagingCenter.Subscribe<DalsariaAPI>(this, "Login", (sender) =>
            {
                _avatarURL = DalsariaAPI.Instance.acc.AvatarURL;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("AvatarImage"));
            });

            MessagingCenter.Subscribe<DalsariaAPI>(this, "Logout", (sender) =>
            {
                CoreMethods.SwitchOutRootNavigation("AuthenticationContainer");
            });

            MessagingCenter.Subscribe<DalsariaAPI>(this, "User", (sender) =>
            {
                _avatarURL = DalsariaAPI.Instance.acc.AvatarURL;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("AvatarImage"));

                // The format rounds to two decimals, e.g. 3.456 becomes "3.46 KRL".
                _KRLs = String.Format("{0:0.00} KRL", DalsariaAPI.Instance.acc.KRLtotal);
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("KRLs"));
            });
        }

        public void PropertyHasChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// The new modifier hides the base class's event, so the invocations here raise only this
        /// declaration.
        /// </summary>
        public new event PropertyChangedEventHandler PropertyChanged;

        public UriImageSource AvatarImage
        {
            // Each read builds a fresh source with caching off; a null URL yields null, and a
            // malformed URL string makes the Uri constructor throw.
            get => (_avatarURL != null
                    ? new UriImageSource { Uri = new Uri(_avatarURL), CachingEnabled = false }
                    : null);
        }

        public string KRLs
        {
            get => _KRLs;
            // Setting does not notify; call PropertyHasChanged("KRLs") afterwards for bindings to
            // update.
            set => _KRLs = value;
        }
    }
}
