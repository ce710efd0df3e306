/*
 * Holds the sign-in and registration form values and passes user actions to the DalsariaAPI
 * singleton. Results come back as messages: Login switches the root to MainContainer, LoginFailed
 * switches it to AuthenticationContainer, and Logout clears the typed credentials. All
 * subscriptions are made once in the constructor. The constructor also reads the keep_logged_in
 * preference and, when it is set, restores only the saved email from SecureStorage. Registration
 * input is checked locally before any request is sent.
 */
using System;
using System.Windows.Input;

using Xamarin.Forms;

using MelreRio.Services;
using MelreRio.Pages;
using FreshMvvm;
using Xamarin.Essentials;

namespace MelreRio.PageModels
{
    /// <summary>
    /// Page model for sign-in and registration. It reacts to login and logout messages from
    /// DalsariaAPI and to taps sent by LoginPage.
    /// </summary>
    public class LoginPageModel : FreshBasePageModel
    {
        /// <summary>
        /// Backing fields start empty, not null. None of the setters below raise a property-changed
        /// notification; they only assign when the value differs.
        /// </summary>
        string _reg_username = string.Empty, _reg_password = string.Empty,
                _reg_password_confirm = string.Empty, _reg_email = string.Empty,
                _avatarURL = string.Empty,
                _email = string.Empty,
                _messageLabel = string.Empty,
                _password = string.Empty,
                _two_fa = string.Empty;
		bool wantsAutologin = false;
		public LoginPageModel()
        {
			// Records the current app version and build with Xamarin.Essentials version tracking
			// each time this model is built.
			Xamarin.Essentials.VersionTracking.Track();

			email = "";
			password = "";
			messageLabel = "";

		MessagingCenter.Subscribe<DalsariaAPI>(this, "LoginFailed", (sender) =>
			{
				CoreMethods.SwitchOutRootNavigation(nameof(AuthenticationContainer));
			});

			MessagingCenter.Subscribe<DalsariaAPI>(this, "Login", (sender) =>
			{
				this.didLogin();
			});

			MessagingCenter.Subscribe<DalsariaAPI>(this, "Logout", (sender) =>
			{
				password = "";
				email = "";
			});

			// The autologin message only runs the platform simulator check and sends no login
			// request here.
			MessagingCenter.Subscribe<LoginPage>(this, "autologin", (sender) => {
				DependencyService.Get<PlatformSpecificInterface>().CheckIfSimulator();
			});
			MessagingCenter.Subscribe<LoginPage>(this, "didTapLogin", (sender) =>
				{
					DalsariaAPI.Instance.authLogin(email, password, two_fa);
				});
			// keep_logged_in defaults to false when it was never saved, so a first launch skips
			// the credential lookup.
			WantsAutoLogin = Preferences.Get("keep_logged_in", false);
			if (WantsAutoLogin)
			{
				GetCredentials();
			}
		}
		/// <summary>
		/// The url argument is ignored; every invocation just asks listeners to switch to
		/// registration.
		/// </summary>
		public ICommand ClickCommand => new Command<string>((url) =>
		{
			MessagingCenter.Send(this, "SwitchRegister");
		});
		/// <summary>
		/// Because this is async void, no caller can observe a failure, so any storage exception is
		/// caught here and both email and password are cleared. On success only the email is
		/// restored.
		/// </summary>
		async void GetCredentials()
		{
			try
			{
				String email = await SecureStorage.GetAsync("email");
				this.email = email;
			}
			catch (Exception ex)
			{
				password = "";
				email = "";
			}
		}
		public String reg_username
		{
			get { return _reg_username; }
			set
			{
				if (_reg_username != value)
				{
					_reg_username = value;
				}
			}
		}

		public String reg_password
		{
			get { return _reg_password; }
			set
			{
				if (_reg_password != value)
				{
					_reg_password = value;
				}
			}
		}

		public String reg_password_confirm
		{
			get { return _reg_password_confirm; }
			set
			{
				if (_reg_password_confirm != value)
				{
					_reg_password_confirm = value;
				}
			}
		}

		public String reg_email
		{
			get { return _reg_email; }
			set
			{
				if (_reg_email != value)
				{
					_reg_email = value;
				}
			}
		}
        public bool WantsAutoLogin
		{
			get
			{
				return wantsAutologin;
			}
			set
			{
				wantsAutologin = value;
			}
        }

		public string AvatarURL
		{
			get
			{
				return _avatarURL;
			}
			set
			{
				_avatarURL = value;
			}
		}
		public String email
		{
			get { return _email; }
			set
			{
				if (_email != value)
				{
					_email = value;
				}
			}
		}

		public String messageLabel
		{
			get { return _messageLabel; }
			set
			{
				if (_messageLabel != value)
				{
					_messageLabel = value;
				}
			}
		}

		public String password
		{
			get { return _password; }
			set
			{
				if (_password != value)
				{
					_password = value;
				}
			}
		}

		public String two_fa
		{
			get { return _two_fa; }
			set
			{
				if (_two_fa != value)
				{
					_two_fa = value;
				}
			}
		}

		public void didLogin()
		{
			CoreMethods.SwitchOutRootNavigation(nameof(MainContainer));
		}
		public Command OnLoginButtonClicked
		{
			get
			{
				return new Command(() =>
				{
					// Makes the same call as the didTapLogin message handler, so the button and
					// the page message log in the same way.
					DalsariaAPI.Instance.authLogin(email, password, two_fa);
				});
			}
		}

		public Command OnRegisterButtonClicked
		{
			get
			{
				return new Command(() =>
				{
					// Checks run in order: a username of at least 4 characters, an email
					// containing '@', a password of at least 8 characters, then a matching
					// confirmation. For example, the username "abc" fails the first check and
					// falls through to RegisterFailed.
					if (reg_username != null && reg_username.Length >= 4)
					{
						if (reg_email != null && reg_email.Contains("@"))
						{
							if (reg_password != null && reg_password.Length >= 8)
							{
								if (reg_password == reg_password_confirm)
								{
									// TryRegister goes out before the request so the page can
									// react at once, and the return skips the failure message.
									MessagingCenter.Send(this, "TryRegister");
									DalsariaAPI.Instance.register(reg_username, reg_email, reg_password);
									return;
								}

							}
						}

					}

					MessagingCenter.Send(this, "RegisterFailed", "Invalid parameters");
				});
			}
		}
	}
}
