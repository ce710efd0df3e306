/*
 * Shows the signed-in user's name, the server address and the app version, and binds four switches
 * to stored preferences. OnAppearing copies the preferences into the switches. Toggling a switch
 * writes its key at once, and OnDisappearing writes three of those keys again. The notification
 * switch also asks for push registration or, when turned off, asks the API to remove the device.
 * Logout turns both switches off, runs the notification path directly, logs out through the shared
 * API instance and hides the activity indicator only when a "Logout" message arrives.
 */
using System;
using Plugin.PushNotification;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using MelreRio.Services;
using Xamarin.Essentials;

namespace MelreRio.Pages
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class SettingsPage : ContentPage
	{
		public SettingsPage()
		{
			InitializeComponent();
            Xamarin.Forms.NavigationPage.SetHasNavigationBar(this, false);
		}

		protected override void OnAppearing()
		{
            base.OnAppearing();

            welcomeLabel.Text = "Welcome " + DalsariaAPI.Instance.acc.Username;
       
			serverLabel.Text = DalsariaAPI.Instance.BaseAddress;
            versionLabel.Text = "v " + VersionTracking.CurrentVersion + "(" + VersionTracking.CurrentBuild + ")";

			// Defaults apply when a key was never stored: notifications and ascending order start
			// on, while staying logged in and hiding dust start off.
			bool wantsNotifications = Preferences.Get("wants_notifications", true);
			bool keepLoggedIn = Preferences.Get("keep_logged_in", false);
			bool showAscending = Preferences.Get("show_ascending", true);
			bool hideDust = Preferences.Get("hide_dust", false);

			// Setting IsToggled raises Toggled when the value changes, so loading the page can run
			// Handle_Toggled and its notification calls.
			switchLogin.IsToggled = keepLoggedIn;
			switchNotifs.IsToggled = wantsNotifications;
			switchLogs.IsToggled = showAscending;
			switchDust.IsToggled = hideDust;
		}

        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            Preferences.Set("keep_logged_in", switchLogin.IsToggled);
            Preferences.Set("wants_notifications", switchNotifs.IsToggled);
            Preferences.Set("show_ascending", switchLogs.IsToggled);
        }

        void Handle_Toggled(object sender, ToggledEventArgs e)
        {
            if (sender == switchNotifs)
            {
                Preferences.Set("wants_notifications", switchNotifs.IsToggled);
                // An empty id means no device is stored, and turning notifications off then makes
                // no API call.
                var deviceId = Preferences.Get("device_id", "");

                if (switchNotifs.IsToggled)
                {
					var deviceToken = Preferences.Get("device_token", "");
					// Registration is requested each time the switch turns on, but a stored token
					// is sent straight away only on platforms other than iOS.
					CrossPushNotification.Current.RegisterForPushNotifications();
					if (deviceToken.Length > 0)
					{
						if (Device.RuntimePlatform != "iOS")
							DalsariaAPI.Instance.SendAndroidToken(deviceToken, deviceId);
					}
                }
                else
                {
                    if(deviceId.Length > 0)
                        DalsariaAPI.Instance.RemoveFromNotifs(deviceId);
                }
            }
            else if (sender == switchLogs)
            {
                Preferences.Set("show_ascending", switchLogs.IsToggled);
            }
            else if (sender == switchLogin)
            {
                Preferences.Set("keep_logged_in", switchLogin.IsToggled);
            }
            else if (sender == switchDust)
            {
                Preferences.Set("hide_dust", switchDust.IsToggled);
            }
        }

		void platformClicked(System.Object sender, System.EventArgs e)
		{
			if (Device.RuntimePlatform == "iOS")
				Device.OpenUri(new Uri("https://platform.botsuite.example/dashboard#ios"));
			else
				Device.OpenUri(new Uri("https://platform.botsuite.example/dashboard#android"));
		}

		void logoutClicked(System.Object sender, System.EventArgs e)
		{
			DalsariaAPI.Instance.showActivityIndicator();
			switchLogin.IsToggled = false;
			switchNotifs.IsToggled = false;
			// This call makes the unregister path run even if the switch was already off and
			// raised no Toggled event. The null event args are safe because only the sender is
			// read.
			Handle_Toggled(switchNotifs, null);

			DalsariaAPI.Instance.logout(false);

			Preferences.Set("keep_logged_in", false);
			var deviceId = Preferences.Get("device_id", "");

			// The indicator shown above is removed only when a "Logout" message arrives from
			// DalsariaAPI; the handler of an earlier click is replaced, not added to.
			MessagingCenter.Unsubscribe<DalsariaAPI>(this, "Logout");
			MessagingCenter.Subscribe<DalsariaAPI>(this, "Logout", async (msgSender) =>
			{
				await DalsariaAPI.Instance.removeActivityIndicator();
			});
		}
    }
}
