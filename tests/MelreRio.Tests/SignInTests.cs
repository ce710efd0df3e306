/*
 * Drives the phone app through its sign-in paths: each test opens a Session, pipes commands into
 * one or more runs and checks the printed screens. Session.Screens splits the output at each
 * prompt, so index 0 is the start screen and index n is the screen after the n-th command; the
 * four Session.Alice commands end on screens[4]. Runs within one test share the data folder, which
 * is how a stored token reaches a later run.
 */
using System.Linq;
using Xunit;

namespace MelreRio.Tests
{
    public class SignInTests
    {
        [Fact]
        public void StartShowsTheLoginFormWithTheVersion()
        {
            using (var session = new Session())
            {
                // With no commands the output holds only the start screen; the version must begin
                // a line, as three dotted numbers and a bracketed build number.
                var screen = session.Run();
                Assert.Contains("<EmailField: >", screen);
                Assert.Contains("[2] Login", screen);
                Assert.Matches(@"\nv \d+\.\d+\.\d+ \(\d+\)", screen);
            }
        }

        [Fact]
        public void LoginOpensTheTabsAndAWrongPasswordIsRefused()
        {
            using (var session = new Session())
            {
                var screen = Session.Screens(session.Run(Session.Alice)).Last();
                Assert.Contains("[1] Strategies* [2] History [3] Wallet [4] Settings [5] More", screen);
                Assert.Contains("(image https://platform.botsuite.example/avatars/alice.png) | 120.50 KRL", screen);

                // A wrong password leaves the tabs closed and brings the credentials alert over an
                // empty form.
                screen = Session.Screens(session.Run("type EmailField alice@example.com", "type PasswordField wrong", "type TwoFAField 123456", "tap Login")).Last();
                Assert.Contains("ALERT Error: Please check your credentials and try again.", screen);
                Assert.Contains("<EmailField: >", screen);
            }
        }

        [Fact]
        public void TheLinksSwitchBetweenLoginAndRegistration()
        {
            using (var session = new Session())
            {
                var screens = Session.Screens(session.Run("tap Don't have an account ?", "tap Already have an account ?"));
                Assert.Contains("<UsernameField: >", screens[1]);
                Assert.DoesNotContain("<EmailField", screens[1]);
                Assert.Contains("<EmailField: >", screens[2]);
                Assert.DoesNotContain("<UsernameField", screens[2]);
            }
        }

        [Fact]
        public void RegistrationWelcomesOrTellsWhatIsWrong()
        {
            using (var session = new Session())
            {
                // Counting commands, the first Register is the sixth, so its welcome is
                // screens[6]; the second, with an address an account already holds, is the tenth;
                // the third, with username abc, is the thirteenth.
                var screens = Session.Screens(session.Run("tap Don't have an account ?",
                    "type UsernameField carol", "type RegEmailField carol@example.com", "type RegPasswordField long enough",
                    "type RegPasswordConfirmField long enough", "tap Register", "answer OK",
                    "type UsernameField carol2", "type RegEmailField alice@example.com", "tap Register", "answer OK",
                    "type UsernameField abc", "tap Register"));
                Assert.Contains("ALERT Welcome to Dalsaria.io", screens[6]);
                Assert.Contains("ALERT Error: Please check your input and try again: Email already taken", screens[10]);
                Assert.Contains("ALERT Error: Please check your input and try again: Invalid parameters", screens[13]);
            }
        }

        [Fact]
        public void RememberMeSignsInAgainAfterARestart()
        {
            using (var session = new Session())
            {
                // The switch is toggled before the login commands, so the next run, given no
                // commands, opens straight on the tabs with the balance.
                session.Run(new[] { "toggle switchLogin" }.Concat(Session.Alice).ToArray());
                var screen = session.Run();
                Assert.Contains("[1] Strategies*", screen);
                Assert.Contains("120.50 KRL", screen);
            }
        }

        [Fact]
        public void ARefusedStoredTokenLeadsBackToTheLoginForm()
        {
            using (var session = new Session())
            {
                session.Run(new[] { "toggle switchLogin" }.Concat(Session.Alice).ToArray());
                // The new server no longer knows the token saved by the first run, so the start-up
                // sign-in is refused and the form returns.
                session.RestartServer();
                var screen = session.Run();
                Assert.Contains("ALERT Error: Please check your credentials and try again.", screen);
                Assert.Contains("<EmailField: >", screen);
            }
        }

        [Fact]
        public void NoServerGivesTheConnectionAlert()
        {
            using (var session = new Session())
            {
                session.Server.Dispose();
                // With the server stopped first, the Login tap (screens[4]) and the retry
                // (screens[6]) each give the alert, and screens[7], after the second OK, must hold
                // no further alert.
                var screens = Session.Screens(session.Run(Session.Alice.Concat(new[] { "answer OK", "tap Login", "answer OK" }).ToArray()));
                Assert.Contains("ALERT Error: An error occured while talking to server", screens[4]);
                // A second try still gives one alert.
                Assert.Contains("ALERT Error: An error occured while talking to server", screens[6]);
                Assert.DoesNotContain("ALERT", screens[7]);
            }
        }

        [Fact]
        public void LogoutClearsTheFormAndTheNextAccountStartsEmpty()
        {
            using (var session = new Session())
            {
                // Commands 5 and 6 log out, so screens[6] is the form; Session.Bob's commands end
                // at 10, and at 11 the new account must see its own empty list.
                var screens = Session.Screens(session.Run(Session.Alice.Concat(new[] { "tap Settings", "tap Logout" }).Concat(Session.Bob).Concat(new[] { "tap Strategies" }).ToArray()));
                Assert.Contains("<EmailField: >", screens[6]);
                Assert.Contains("<PasswordField: >", screens[6]);
                Assert.DoesNotContain("Loading...", screens[6]);
                Assert.Contains("No running strategy!", screens[11]);
                Assert.DoesNotContain("Alpha Scalper", screens[11]);
            }
        }

        [Fact]
        public void ComingBackToTheForegroundSignsInWithTheStoredToken()
        {
            using (var session = new Session())
            {
                session.Run(Session.Alice);
                // In the second run screens[1] is still the form, and only the resume command
                // opens the tabs.
                var screens = Session.Screens(session.Run("toggle switchLogin", "resume"));
                Assert.Contains("<EmailField: >", screens[1]);
                Assert.Contains("[1] Strategies*", screens[2]);
            }
        }
    }
}
