using MelreRio.Services;
using Plugin.PushNotification;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace MelreRio
{
    public partial class App : Application
    {
        public App()
        {
            InitializeComponent();

            // Both roots are made at start, so the tab page models hear the first "Login" and "User".
            new MainContainer();
            MainPage = new AuthenticationContainer();

            CrossPushNotification.Current.OnTokenRefresh += (source, e) =>
            {
                Preferences.Set("device_token", e.Token);
                DalsariaAPI.Instance.SendAndroidToken(e.Token, Preferences.Get("device_id", ""));
            };
        }

        protected override void OnResume()
        {
            MessagingCenter.Send(DalsariaAPI.Instance, "Foreground");
        }
    }
}
