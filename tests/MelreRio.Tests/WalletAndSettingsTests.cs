/*
 * Checks the wallet and settings tabs for the first account and the wallet's empty state for the
 * second. Screen indexes count on from the four login commands, so the first added command's
 * screen is screens[5].
 */
using System.Linq;
using Xunit;

namespace MelreRio.Tests
{
    public class WalletAndSettingsTests
    {
        [Fact]
        public void TheWalletShowsHoldingsPerExchangeInTheChosenBase()
        {
            using (var session = new Session())
            {
                // The tap 6 command shows the estimates in BTC instead of USD (screens[6]), and
                // after switchDust is toggled the DOGE row is gone from the wallet at screens[9].
                var screens = Session.Screens(session.Run(Session.Alice.Concat(new[] { "tap Wallet", "tap 6", "tap Settings", "toggle switchDust", "tap Wallet" }).ToArray()));
                Assert.Contains("doughnut: BTC=14000, ETH=6400", screens[5]);
                Assert.Contains("BINANCE | Est. USD", screens[5]);
                Assert.Contains("BTC | 0.25 | 10000", screens[5]);
                Assert.Contains("DOGE", screens[5]);
                Assert.Contains("BINANCE | Est. BTC", screens[6]);
                Assert.Contains("BTC | 0.25 | 0.25", screens[6]);
                Assert.Contains("KRAKEN | Est. BTC", screens[9]);
                Assert.DoesNotContain("DOGE |", screens[9]);

                Assert.Contains("No API key!", Session.Screens(session.Run(Session.Bob.Concat(new[] { "tap Wallet" }).ToArray())).Last());
            }
        }

        [Fact]
        public void SettingsKeepTheSwitchesAndRegisterTheDeviceForNotifications()
        {
            using (var session = new Session())
            {
                // The between check runs after both switches are toggled and finds no device. The
                // sync counts as the eighth screen, so Settings is screens[10] with both switches
                // off, and the one device appears only after notifications are toggled again.
                var screens = Session.Screens(session.Run(Session.Alice.Concat(new[] { "tap Settings", "toggle switchLogs", "toggle switchNotifs" }).ToArray(),
                    () => Assert.Empty(session.Server.Devices), "tap Wallet", "tap Settings", "toggle switchNotifs", "tap Go to Platform"));
                var settings = screens[5];
                Assert.Contains("Welcome alice", settings);
                Assert.Contains(session.Server.Url, settings);
                Assert.Matches(@"v \d+\.\d+\.\d+\(\d+\)", settings);
                Assert.Contains("<switchLogs: off>", screens[10]);
                Assert.Contains("<switchNotifs: off>", screens[10]);
                Assert.Single(session.Server.Devices);
                Assert.Contains("Opened https://platform.botsuite.example/dashboard#android", screens[12]);
            }
        }

        [Fact]
        public void TheEmptyTabOpens()
        {
            using (var session = new Session())
            {
                Assert.Contains("== Nothing to see here...", Session.Screens(session.Run(Session.Alice.Concat(new[] { "tap More" }).ToArray())).Last());
            }
        }
    }
}
