/*
 * Checks the strategy screens and the refill, stop, share and history actions after the first
 * account signs in. The Alice helper appends commands to the four login commands, so the first
 * added command's screen is screens[5]. Some tests then read the Session's server, data folder or
 * preferences to confirm what the app sent or stored.
 */
using System.Globalization;
using System.IO;
using System.Linq;
using Xunit;

namespace MelreRio.Tests
{
    public class StrategyTests
    {
        static string[] Alice(params string[] then)
        {
            return Session.Alice.Concat(then).ToArray();
        }

        [Fact]
        public void RunningStrategiesAreGroupedByModeWithTheirAveragePerformance()
        {
            using (var session = new Session())
            {
                // The sync that Session.Run writes before calling between counts as the fifth
                // screen, so the list before the platform stop is screens[4] and the list after
                // pull is screens[6].
                var output = session.Run(Alice(), () => session.StopOnPlatform("101"), "pull");
                var screens = Session.Screens(output);
                var list = screens[4];
                Assert.Contains("# Swing | Avg perf | +5.31 %", list);
                // The averages fit a plain mean per group: with one other scalping strategy at
                // -3.71 %, (3.17 - 3.71) / 2 = -0.27, and once Alpha Scalper is stopped the group
                // shows -3.71 alone.
                Assert.Contains("# Scalping | Avg perf | -0.27 %", list);
                Assert.True(list.IndexOf("# Swing") < list.IndexOf("# Scalping"));
                Assert.Contains("Alpha Scalper | 12.50 KRL | Holding ETH | +3.17 %", list);
                Assert.DoesNotContain("Alpha Scalper", screens[6]);
                Assert.Contains("# Scalping | Avg perf | -3.71 %", screens[6]);

                Assert.Contains("No running strategy!", Session.Screens(session.Run(Session.Bob)).Last());
            }
        }

        [Fact]
        public void TheDetailShowsChartAnalysisAndLogsAndAsksOnceForNotifications()
        {
            using (var session = new Session())
            {
                // Answering Yes on the first detail registers one device and saves a device_id.
                // After switchLogs is toggled, the second detail (screens[12]) no longer asks, and
                // its logs (screens[13]) run oldest first.
                var screens = Session.Screens(session.Run(Alice("tap Alpha Scalper", "answer Yes", "tap LOGS", "tap Back",
                    "tap Settings", "toggle switchLogs", "tap Strategies", "tap Alpha Scalper", "tap LOGS")));
                var detail = screens[5];
                Assert.Contains("chart: 20 points, 3, 3", detail);
                Assert.Contains("axis (Satoshi): ", detail);
                Assert.Contains("1 trade | 6 trades", detail);
                Assert.Contains("STARTING CAPITAL", detail);
                Assert.Contains("4 ETH | 4 ETH", detail);
                Assert.Contains("Launched since ", detail);
                Assert.Contains("ALERT Notifications?", detail);
                Assert.Single(session.Server.Devices);
                Assert.NotEqual("", session.Preference("device_id"));

                var newestFirst = screens[7];
                Assert.True(newestFirst.IndexOf("Waiting for signal") < newestFirst.IndexOf("Strategy started"));
                Assert.DoesNotContain("ALERT Notifications?", screens[12]);
                var oldestFirst = screens[13];
                Assert.True(oldestFirst.IndexOf("Strategy started") < oldestFirst.IndexOf("Waiting for signal"));
            }
        }

        [Fact]
        public void GainsAreColouredAgainstHolding()
        {
            using (var session = new Session())
            {
                // Only the first detail asks about notifications, so Slow Wave opens at screens[8]
                // and Litecoin Sprint at screens[10] with no answer between. Negative amounts are
                // tagged red in both columns, while a positive amount may be tagged green or
                // orange.
                var screens = Session.Screens(session.Run(Alice("tap Alpha Scalper", "answer No", "tap Back", "tap Slow Wave", "tap Back", "tap Litecoin Sprint")));
                Assert.Contains("0.008{green} BTC | 0.01268{green} BTC", screens[6]);
                Assert.Contains("0.0175{green} BTC | 0.01181475{orange} BTC", screens[8]);
                Assert.Contains("-0.0023{red} BTC | -0.0034132{red} BTC", screens[10]);
            }
        }

        [Fact]
        public void SignificantDigitsRoundWithoutAnExponent()
        {
            // Invariant culture fixes '.' as the decimal mark. For example, 0.000123456 at 4
            // digits rounds to 0.0001235, 123456 becomes 123500 written out in full, -0.0034132
            // loses its trailing zeros, and zero gives plain 0.
            CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
            Assert.Equal("0.0001235", 0.000123456.ToSignificantDigits(4));
            Assert.Equal("123500", 123456.0.ToSignificantDigits(4));
            Assert.Equal("-0.0034132", (-0.00341320001).ToSignificantDigits(5));
            Assert.Equal("0", 0.0.ToSignificantDigits(4));
        }

        [Fact]
        public void RefillAddsFuelUnlessTheAccountLacksKrl()
        {
            using (var session = new Session())
            {
                // The fuel alert gives 12.5 / 2.5 = 5.0 days. Refilling 100 KRL raises the button
                // to 112.50 KRL and takes the account from 120.50 to 20.5, so the later 50 KRL
                // refill is refused and the balance stays 20.5.
                var screens = Session.Screens(session.Run(Alice("tap Alpha Scalper", "answer No", "tap 12.50 KRL", "answer Refill",
                    "answer 100 KRL", "tap 112.50 KRL", "answer Refill", "answer 50 KRL", "answer OK", "tap 112.50 KRL", "answer Refill", "dismiss")));
                Assert.Contains("ALERT Strategy Fuel: You have allocated 12.5 KRL to this strategy. It currently consumes 2.5 KRL per day. It should run for another 5.0 days", screens[7]);
                Assert.Contains("[10 KRL] [50 KRL] [100 KRL] [Cancel]", screens[8]);
                Assert.Contains("[8] 112.50 KRL", screens[9]);
                Assert.Contains("ALERT Error: An error occured while refueling the strategy. Please check your available KRL", screens[12]);
                Assert.Equal(20.5, session.Server.Krl("alice@example.com"));
                // A sheet closed without a choice sends nothing and leaves no spinner.
                Assert.DoesNotContain("Loading...", screens[16]);
            }
        }

        [Fact]
        public void AStoppedStrategyLeavesTheRunningListForTheHistory()
        {
            using (var session = new Session())
            {
                // After the stop is confirmed, screens[8] is the running list without Alpha
                // Scalper, and the History tab (screens[9]) lists it.
                var screens = Session.Screens(session.Run(Alice("tap Alpha Scalper", "answer No", "tap STOP", "answer Yes", "tap History")));
                Assert.Contains("ALERT Strategy Stop", screens[7]);
                Assert.Contains("Litecoin Sprint", screens[8]);
                Assert.DoesNotContain("Alpha Scalper", screens[8]);
                Assert.Contains("Alpha Scalper", screens[9]);
            }
        }

        [Fact]
        public void ShareSendsTheCaptionedScreenshotWithTheReferralLink()
        {
            using (var session = new Session())
            {
                var screen = Session.Screens(session.Run(Alice("tap Alpha Scalper", "answer No", "tap Share"))).Last();
                Assert.Contains("Shared: Dalsaria.io | ", screen);
                Assert.Contains("Sign up with my ref link and get 30% off fees for a limited time: https://platform.botsuite.example/r/alice", screen);
                var image = File.ReadAllBytes(Path.Combine(session.Data, "shared-1.png"));
                // The shared image must start with the first four bytes of the PNG file signature.
                Assert.Equal(new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G' }, image.Take(4));
            }
        }

        [Fact]
        public void HistoryShowsPastRunsAndOpensOne()
        {
            using (var session = new Session())
            {
                // Tapping Night Scalper keeps the History screen (screens[6]), while Autumn Swing
                // opens a past-run detail with a result instead of a launch time and no question.
                var screens = Session.Screens(session.Run(Alice("tap History", "tap Night Scalper", "tap Autumn Swing")));
                Assert.Contains("# Swing", screens[5]);
                Assert.Contains("Autumn Swing | ", screens[5]);
                Assert.Contains("# Scalping", screens[5]);
                Assert.Contains("== History", screens[6]);
                var detail = screens[7];
                Assert.Contains("AUTUMN SWING", detail);
                Assert.Contains("chart: 20 points", detail);
                Assert.Contains("STRATEGY RESULT", detail);
                Assert.DoesNotContain("Launched since", detail);
                Assert.DoesNotContain("ALERT", detail);
            }
        }
    }
}
