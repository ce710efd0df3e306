/*
 * Switches between a login view and a register view, reacting through MessagingCenter to messages
 * from the page model and from the DalsariaAPI singleton. Each time the page appears with the
 * keep-logged-in preference on, it looks for a stored token. If one exists, it sets up login
 * response handlers and asks the API to log in automatically. Each login or register attempt
 * replaces the previous response subscriptions and shows the API activity indicator, which the
 * matching response handler removes. A shared flag keeps error alerts from stacking.
 */
using MelreRio.PageModels;
using MelreRio.Services;
using Plugin.PushNotification;
using System;
using System.Diagnostics;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MelreRio.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LoginPage : ContentPage
    {
        TapGestureRecognizer tapGestureRecognizer;
        /// <summary>
        /// displaysLogin decides which of the two views is visible, and the views are always set as
        /// an opposite pair from it. canDisplayAlert starts true and is false only while an error
        /// alert is open.
        /// </summary>
        bool displaysLogin, canDisplayAlert = true;

        public LoginPage()
        {
            InitializeComponent();

            NavigationPage.SetHasNavigationBar(this, false);

            // With version 1.2 and build 34 this reads "v 1.2 (34)".
            versionLabel.Text = "v " + VersionTracking.CurrentVersion + " (" + VersionTracking.CurrentBuild + ")";
            EmailField.Text = "";
            PasswordField.Text = "";
            TwoFAField.Text = "";

            displaysLogin = true;
            LoginView.IsVisible = displaysLogin;
            RegisterView.IsVisible = !displaysLogin;

            // A logout from the API clears every field and forces the login view, so the next
            // person sees no earlier input.
            MessagingCenter.Subscribe<DalsariaAPI>(this, "Logout", (sender) =>
            {
                EmailField.Text = "";
                PasswordField.Text = "";
                TwoFAField.Text = "";

                displaysLogin = true;
                LoginView.IsVisible = displaysLogin;
                RegisterView.IsVisible = !displaysLogin;
            });

            // From ViewModel Switch button clicked
            MessagingCenter.Subscribe<LoginPageModel>(this, "SwitchRegister", (msgSender) => {
                // Each message flips the view, so two switch messages in a row return to the login
                // view.
                displaysLogin = !displaysLogin;
                LoginView.IsVisible = displaysLogin;
                RegisterView.IsVisible = !displaysLogin;
            });

            // From ViewModel Register button clicked
            MessagingCenter.Subscribe<LoginPageModel>(this, "TryRegister", (msgSender) => {
                registerClicked(msgSender, null);
            });

            MessagingCenter.Subscribe<LoginPageModel, string>(this, "RegisterFailed", (msgSender, msg) => {
                registrationError(msg);
            });
        }

        protected override void OnDisappearing()
        {
            // Only the Foreground subscription is removed here, which pairs it with the subscribe
            // in OnAppearing so it fires only while the page is shown. The constructor
            // subscriptions stay for the page's lifetime.
            MessagingCenter.Unsubscribe<DalsariaAPI>(this, "Foreground");
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            MessagingCenter.Subscribe<DalsariaAPI>(this, "Foreground", (sender) =>
            {
                if (Preferences.Get("keep_logged_in", false))
                {
                    GetCredentials();
                }
            });

            if (tapGestureRecognizer == null)
            {
                tapGestureRecognizer = new TapGestureRecognizer();
                tapGestureRecognizer.Tapped += (s, e) =>
                {
                    MessagingCenter.Send<LoginPage>(this, "didTapLogin");
                };
            }

            // The switch shows the stored preference, so its state matches what the Foreground
            // handler will read.
            var wantsToAutoLogin = Preferences.Get("keep_logged_in", false);
            switchLogin.IsToggled = wantsToAutoLogin;
            if (wantsToAutoLogin)
            {
                GetCredentials();
            }

        }

        void Handle_Toggled(object sender, ToggledEventArgs e)
        {
            // The stored value is read again on the next appearance and on every foreground
            // message.
            Preferences.Set("keep_logged_in", switchLogin.IsToggled);
        }

        async void GetCredentials()
        {
            // Get Keychain items
            try
            {
                // GetAsync returns null when no token is stored, and then no auto-login is tried.
                string tokenItem = await SecureStorage.GetAsync("token");

                if (tokenItem != null)
                {
                    // loginClicked runs first so the Login, LoginFailed and Error handlers exist
                    // before TryAutoLogin can send any of them.
                    loginClicked(null, null);
                    DalsariaAPI.Instance.TryAutoLogin();
                }
            }
            catch (Exception)
            {
                //Possible that device doesn't support secure storage on device.
            }

        }

        // LOGIN
        async void registerClicked(object sender, EventArgs e)
        {
            // The indicator shown here is removed by whichever of the three response handlers
            // runs.
            DalsariaAPI.Instance.showActivityIndicator();
            // The handlers of an earlier call are removed first, so each response is handled once.
            MessagingCenter.Unsubscribe<DalsariaAPI>(this, "Register");
            MessagingCenter.Unsubscribe<DalsariaAPI, string>(this, "RegistrationFailed");
            MessagingCenter.Unsubscribe<DalsariaAPI>(this, "Error");
            MessagingCenter.Subscribe<DalsariaAPI>(
            this, "Register", async (msgSender) =>
            {
                await DalsariaAPI.Instance.removeActivityIndicator();
                this.DisplayAlert("Welcome to Dalsaria.io", "An email was sent to verify your account, please validate it before logging in.", "OK");
            });

            MessagingCenter.Subscribe<DalsariaAPI, string>(
            this, "RegistrationFailed", async (msgSender, msg) =>
            {
                await DalsariaAPI.Instance.removeActivityIndicator();
                this.registrationError(msg);
            });

            MessagingCenter.Subscribe<DalsariaAPI>(
            this, "Error", async (msgSender) =>
            {
                await DalsariaAPI.Instance.removeActivityIndicator();
                this.DisplayAlert("Error", "An error occured while talking to server, please check your connection and try again.", "OK");
            });
        }

        async void loginClicked(object sender, EventArgs e)
        {
            DalsariaAPI.Instance.showActivityIndicator();
            // Both this method and registerClicked use the same Error message, so the most recent
            // call's Error handler replaces the other's.
            MessagingCenter.Unsubscribe<DalsariaAPI>(this, "Login");
            MessagingCenter.Unsubscribe<DalsariaAPI>(this, "LoginFailed");
            MessagingCenter.Unsubscribe<DalsariaAPI>(this, "Error");
            MessagingCenter.Subscribe<DalsariaAPI>(
            this, "Login", async (msgSender) =>
            {
                await DalsariaAPI.Instance.removeActivityIndicator();
            });

            MessagingCenter.Subscribe<DalsariaAPI>(
            this, "LoginFailed", async (msgSender) =>
            {
                await DalsariaAPI.Instance.removeActivityIndicator();
                // A failed login calls the API logout with true before the credentials alert is
                // shown.
                DalsariaAPI.Instance.logout(true);
                this.loginError();
            });

            MessagingCenter.Subscribe<DalsariaAPI>(
            this, "Error", async (msgSender) =>
            {
                await DalsariaAPI.Instance.removeActivityIndicator();
                this.DisplayAlert("Error", "An error occured while talking to server, please check your connection and try again.", "OK");
            });
        }

        public async Task loginError()
        {
            // While an alert is open, later failures are dropped rather than queued.
            if (canDisplayAlert == true)
            {
                canDisplayAlert = false;
                await this.DisplayAlert("Error", "Please check your credentials and try again.", "OK");
                canDisplayAlert = true;
                // auto try login
                MessagingCenter.Send<LoginPage>(this, "autologin"); 
            }
        }

        public async Task registerError()
        {
            if (canDisplayAlert == true)
            {
                canDisplayAlert = false;
                await this.DisplayAlert("Error", "Please check your input and try again.", "OK");
                canDisplayAlert = true;
            }
        }

        public async Task registrationError(string msg)
        {
            if (canDisplayAlert == true)
            {
                canDisplayAlert = false;
                // A msg of "email taken" gives "Please check your input and try again: email
                // taken".
                await this.DisplayAlert("Error", "Please check your input and try again: " + msg , "OK");
                canDisplayAlert = true;
            }
        }
    }
}
