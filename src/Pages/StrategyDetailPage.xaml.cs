/*
 * Shows one trading strategy: a price chart, an analysis grid comparing the strategy with simply
 * holding, and a list of log lines, switched between by two tab-like buttons. The constructor
 * wires the UI, subscribes to DalsariaAPI messages, and then fires the requests whose replies
 * arrive later as those messages. Each handler hides the activity indicator and fills part of the
 * page from DalsariaAPI.Instance.currentStrategy. Fuel, refill and stop actions go through
 * confirmation dialogs before calling DalsariaAPI, whose reply messages then clear the indicator
 * again.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using MelreRio.Services;
using MelreRio.Models;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms.Internals;
using Syncfusion.SfChart.XForms;

using Plugin.PushNotification;

namespace MelreRio.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class StrategyDetailPage : ContentPage, System.ComponentModel.INotifyPropertyChanged
    {

        /// <summary>
        /// Snapshot of currentStrategy taken in the constructor; the message handlers read
        /// currentStrategy again to get the data that has arrived since.
        /// </summary>
        Strategy strat;
        private ObservableCollection<string> _logLines;

        public StrategyDetailPage()
        {
            // Must run first, because every named element used below (Chart, Analysis, Logs, the
            // buttons, logsListView) is created by the XAML load.
            InitializeComponent();

            NavigationPage.SetHasNavigationBar(this, false);

            // Hide graph until its data is loaded:
            Chart.IsVisible = false;
            // The analysis panel is the tab shown first; the logs panel stays hidden until the
            // logs button is tapped.
            Analysis.IsVisible = true;
            Logs.IsVisible = false;

            // Add onClickListener on button:
            TapGestureRecognizer analysisTapGestureRecognizer = new TapGestureRecognizer();
            // The "Faked" elements get tap recognizers so that tapping them runs the same code as
            // the real buttons.
            analysisTapGestureRecognizer.Tapped += (s, e) =>
            {
                // Null sender and args are passed because the click handlers ignore both.
                OnAnalysisButtonClicked(null, null);
            };


            AnalysisButtonFaked.GestureRecognizers.Add(analysisTapGestureRecognizer);
            TapGestureRecognizer logsTapGestureRecognizer = new TapGestureRecognizer();
            logsTapGestureRecognizer.Tapped += (s, e) =>
            {
                OnLogsButtonClicked(null, null);
            };
            LogsButtonFaked.GestureRecognizers.Add(logsTapGestureRecognizer);

            // Add Logs binding:
            _logLines = new ObservableCollection<string>();
            // Order matters: _logLines is created on the previous line, so the getter hands the
            // ListView a live collection; the GotLogs handler then edits that same collection in
            // place and the ListView updates from its change events.
            logsListView.ItemsSource = LogLines;

            // Taken before the subscriptions and requests below, which read strat to decide what
            // to ask for.
            strat = DalsariaAPI.Instance.currentStrategy;

            // Replies come back as MessagingCenter messages sent by DalsariaAPI, so each handler
            // below must be subscribed before the requests at the end of the constructor are sent.
            MessagingCenter.Subscribe<DalsariaAPI>(this, "GotInfos", async (sender) =>
            {
                await DalsariaAPI.Instance.removeActivityIndicator();
                Strategy curStrat = DalsariaAPI.Instance.currentStrategy;
                // A custom vertical axis is built only when the maximum is above 0.00001;
                // otherwise the chart keeps its existing axis.
                if (curStrat.MaxValue > 0.00001)
                {
                    NumericalAxis secondaryAxis = new NumericalAxis();
                    secondaryAxis.Maximum = curStrat.MaxValue;
                    secondaryAxis.Minimum = curStrat.MinValue;
                    // Splits the range into four steps, e.g. Min 0.0001 and Max 0.0005 give an
                    // interval of 0.0001 and labels at 0.0001, 0.0002, ..., 0.0005.
                    secondaryAxis.Interval = (curStrat.MaxValue - curStrat.MinValue) / 4;
                    secondaryAxis.AxisLineStyle.StrokeColor = Color.White;
                    secondaryAxis.LabelStyle = new ChartAxisLabelStyle();
                    // Labels are first produced with ten decimals;
                    // Chart_SecondaryAxis_LabelCreated then rewrites each one to six significant
                    // digits.
                    secondaryAxis.LabelStyle.LabelFormat = "0.0000000000";
                    secondaryAxis.LabelCreated += Chart_SecondaryAxis_LabelCreated;
                    // A unit title is added only when the multiplier is above 1, picked by whether
                    // the page's pair ends in "BTC" (ordinal, case-sensitive match).
                    if (curStrat.Multiplier > 1)
                    {
                        if (this.strat.Pair.EndsWith("BTC", StringComparison.Ordinal))
                        {
                            secondaryAxis.Title.Text = "Satoshi";
                        }
                        else
                        {
                            secondaryAxis.Title.Text = "1e-6";
                        }
                        secondaryAxis.Title.TextColor = Color.White;
                        secondaryAxis.Title.FontSize = 10f;
                    }
                    Chart.SecondaryAxis = secondaryAxis;
                }
                // Show graph:
                Chart.IsVisible = true;
                // The trade count is shown as soon as strategy info arrives, independently of the
                // analysis.
                ShowOrders();
                // Same running test as in the constructor: not finished and a non-empty status.
                if (!strat.IsFinished() && strat.Status != "")
                {
                    // The flag is set before the dialog opens, so the notification question is
                    // asked at most once across app runs, whatever the answer.
                    if (!Preferences.Get("asked_notifications", false))
                    {
                        Preferences.Set("asked_notifications", true);
                        AskForNotifications();
                    }
                } else
                {
                    await DalsariaAPI.Instance.removeActivityIndicator();
                    // ShowAnalysis returns without drawing anything while the analysis is still
                    // null, so it is harmless to call here before GotAnalysis has arrived.
                    ShowAnalysis();
                }
            });

            MessagingCenter.Subscribe<DalsariaAPI>(this, "GotAnalysis", async (sender) =>
            {
                await DalsariaAPI.Instance.removeActivityIndicator();
                ShowAnalysis();
            });

            MessagingCenter.Subscribe<DalsariaAPI>(this, "StoppedStrategy", async (sender) =>
            {
                await DalsariaAPI.Instance.removeActivityIndicator();
                // Passes this page as sender so any subscriber to "WantsBack" can leave the page
                // once the strategy has stopped.
                MessagingCenter.Send<StrategyDetailPage>(this, "WantsBack");
            });

            // Rebuilds the whole log list each time logs arrive: it is cleared first, so repeated
            // replies do not duplicate lines.
            MessagingCenter.Subscribe<DalsariaAPI>(this, "GotLogs", async (sender) =>
            {
                Strategy theStrat = DalsariaAPI.Instance.currentStrategy;
                _logLines.Clear();
                await DalsariaAPI.Instance.removeActivityIndicator();
                string firstId = "";
                // With the default (true) each line is inserted at index 0, reversing the server
                // order. Example with logs a, b, c: a blank spacer goes in first, then the list
                // becomes [a, spacer], [b, a, spacer], [c, b, a, spacer]. With false the lines are
                // appended in server order: [a, b, c].
                bool showAscending = Preferences.Get("show_ascending", true);
                foreach (var log in theStrat.logs)
                {
                    // firstId is only assigned in ascending mode, so in descending mode this test
                    // stays true on every pass but does nothing.
                    if (firstId.Length == 0)
                    {
                        if (showAscending)
                        {
                            String id = "             ";
                            _logLines.Insert(0, id);
                            firstId = id;
                            
                        }
                    }
                    if (showAscending)
                    {
                        _logLines.Insert(0, log);
                        // Scrolls to the spacer, which always sits at the bottom of the list in
                        // ascending mode.
                        logsListView.ScrollTo(firstId, ScrollToPosition.MakeVisible, false);
                    }
                    else
                    {
                        _logLines.Insert(_logLines.Count, log);
                    }
                }
            });
            MessagingCenter.Subscribe<DalsariaAPI>(this, "Error", async (msgSender) =>
            {
                await DalsariaAPI.Instance.removeActivityIndicator();
                // Not awaited: the alert is shown and the handler returns at once.
                DisplayAlert("Error", "An error occured while talking to server, please check your connection and try again.", "OK");
            });

            MessagingCenter.Subscribe<DalsariaAPI>(this, "RefuelError", async (msgSender) =>
            {
                await DalsariaAPI.Instance.removeActivityIndicator();
                DisplayAlert("Error", "An error occured while refueling the strategy. Please check your available KRL", "OK");
            });
            
            // A successful refill only needs the indicator removed; nothing on the page is redrawn
            // here.
            MessagingCenter.Subscribe<DalsariaAPI>(this, "RefuelDone", async (msgSender) =>
            {
                await DalsariaAPI.Instance.removeActivityIndicator();
            });
            
            MessagingCenter.Subscribe<DalsariaAPI>(this, "DataError", async (msgSender) =>
            {
                await DalsariaAPI.Instance.removeActivityIndicator();
                DisplayAlert("Error", "Invalid Strategy", "OK");
            });
            // Check if stopped:
            if (!strat.IsFinished() && strat.Status != "")
            {
                // Running strategies request analysis and info (with true); finished or
                // status-less ones request info only (with false), and their analysis is drawn
                // from the GotInfos handler. Logs are requested in both cases.
                DalsariaAPI.Instance.getRunningStratAnalysis(strat);
                DalsariaAPI.Instance.getStratInfo(strat, true);
            }
            else
            {
                DalsariaAPI.Instance.getStratInfo(strat, false);
            }
            DalsariaAPI.Instance.getStratLogs(strat);
        }

        /// <summary>
        /// Guards pushedRefuelAsync so repeated taps cannot stack several fuel dialogs; it is reset
        /// only after the dialog has closed.
        /// </summary>
        bool canDisplayAlert = true;
        private async Task pushedRefuelAsync()
        {
            if (canDisplayAlert)
            {
                canDisplayAlert = false;
                if (strat.KRLCostPerDay > 0)
                {
                    // Remaining days are allocated KRL over daily cost, e.g. 30 KRL at 2 KRL per
                    // day gives "15.0" days. The cost is known to be positive here, so the
                    // division cannot be by zero. DisplayAlert returns true for the first button
                    // ("OK") and false for "Refill".
                    bool res = await DisplayAlert("Strategy Fuel", string.Format("You have allocated {0:0.##} KRL to this strategy.\nIt currently consumes {1:0.##} KRL per day.\nIt should run for another {2:0.0} days with its current capital and your holding Tier.", strat.KRLs, strat.KRLCostPerDay, (strat.KRLs / (strat.KRLCostPerDay))), "OK", "Refill");
                    if (!res)
                    {
                        Refuel_Clicked();
                    }
                }
                else
                {
                    // Zero or negative daily cost gets an information-only dialog with no refill
                    // choice.
                    await DisplayAlert("Strategy Fuel", string.Format("You have allocated {0:0.##} KRL to this strategy. But it doesn't cost you any :).", strat.KRLs), "OK");
                }
                canDisplayAlert = true;
            }
        }

        private void FuelButton_Clicked(object sender, EventArgs e)
        {
            // Not awaited; the canDisplayAlert flag inside is what keeps the dialogs from
            // overlapping.
            pushedRefuelAsync();
        }

        private async void stopClicked(object sender, EventArgs e)
        {
            // "No" is the accept button here, so a false result means the user chose "Yes".
            bool res = await DisplayAlert("Strategy Stop", "Are you sure you want to stop this strategy ?", "No", "Yes");
            if (!res)
                Stop_Clicked();
        }

        async void Stop_Clicked()
        {
            // The indicator is removed by the "StoppedStrategy" or "Error" handler once
            // DalsariaAPI replies.
            DalsariaAPI.Instance.showActivityIndicator();
            DalsariaAPI.Instance.stopStrategy(DalsariaAPI.Instance.currentStrategy);
        }
        async void Refuel_Clicked()
        {
            // Requires currentPortfolio.Refills to hold at least three entries, since indexes 0 to
            // 2 are read before the sheet opens.
            string wantKRL = string.Format("{0} KRL", DalsariaAPI.Instance.currentPortfolio.Refills[0]);
            string wantKRL2 = string.Format("{0} KRL", DalsariaAPI.Instance.currentPortfolio.Refills[1]);
            string wantKRL3 = string.Format("{0} KRL", DalsariaAPI.Instance.currentPortfolio.Refills[2]);
            // The action sheet returns the chosen button text, "Cancel", or null when dismissed.
            string action = await this.DisplayActionSheet("Refill your strategy", "Cancel", null, new string[] { wantKRL, wantKRL2, wantKRL3 });
            // The choice is mapped back by comparing text, so if two refill amounts format the
            // same, the first matching branch wins.
            if (action != null && action != "Cancel")
            {
                // Call Refuel:
                if (action == wantKRL)
                    DalsariaAPI.Instance.refillCurrentStrategy(DalsariaAPI.Instance.currentPortfolio.Refills[0]);
                else if (action == wantKRL2)
                    DalsariaAPI.Instance.refillCurrentStrategy(DalsariaAPI.Instance.currentPortfolio.Refills[1]);
                else if (action == wantKRL3)
                    DalsariaAPI.Instance.refillCurrentStrategy(DalsariaAPI.Instance.currentPortfolio.Refills[2]);
                // Shown only after a refill was requested; "RefuelDone" or "RefuelError" removes
                // it.
                DalsariaAPI.Instance.showActivityIndicator();
            }
        }

        void ShowOrders()
        {
            Strategy curStrat = DalsariaAPI.Instance.currentStrategy;

            string nbr_order_string = " trade";
            // Only counts above 1 get the plural: 0 gives "0 trade", 1 gives "1 trade", 2 gives "2
            // trades".
            if (curStrat.Orders.Count > 1)
                nbr_order_string = " trades";
            var label = new Label
            {
                Text = curStrat.Orders.Count.ToString() + nbr_order_string,
                HorizontalOptions = LayoutOptions.End,
                TextColor = Color.White,
            };
            // Grid children are added as (view, column, row), so this is column 2, row 2 of
            // AnalysisGrid.
            AnalysisGrid.Children.Add(label, 2, 2);
        }

        void ShowAnalysis()
        {
            Strategy curStrat = DalsariaAPI.Instance.currentStrategy;
            // With no analysis yet, nothing is drawn; a later GotAnalysis message calls this
            // again.
            if (curStrat.analysis == null)
            {
                return;
            }

            var label = new Label
            {
                Text = curStrat.CapitalizedTitle,
                HorizontalOptions = LayoutOptions.End,
                TextColor = Color.White,
                VerticalOptions = LayoutOptions.Center,
                LineBreakMode = LineBreakMode.TailTruncation
            };
            // Each call adds new labels to the grid cells rather than replacing earlier ones.
            AnalysisGrid.Children.Add(label, 2, 1);
            // Starting Capital:
            label = new Label
            {
                Text = curStrat.analysis.Starting.Traded.Amount.ToSignificantDigits(4) + " " + curStrat.analysis.Starting.Traded.Ticker,
                HorizontalOptions = LayoutOptions.Start,
                TextColor = Color.White,
                FontSize = 14,
            };
            // Column 1 holds the starting-side figures and column 2 the matching figures in the
            // same row; amounts are shown to four significant digits.
            AnalysisGrid.Children.Add(label, 1, 4);
            label = new Label
            {
                Text = curStrat.analysis.Starting.Traded.Amount.ToSignificantDigits(4) + " " + curStrat.analysis.Starting.Traded.Ticker,
                HorizontalOptions = LayoutOptions.End,
                TextColor = Color.White,
                FontSize = 14,
            };
            AnalysisGrid.Children.Add(label, 2, 4);

            label = new Label
            {
                Text = curStrat.analysis.Starting.Base.Amount.ToSignificantDigits(4) + " " + curStrat.analysis.Starting.Base.Ticker,
                HorizontalOptions = LayoutOptions.Start,
                TextColor = Color.White,
                FontSize = 14,
            };
            AnalysisGrid.Children.Add(label, 1, 5);
            label = new Label
            {
                Text = curStrat.analysis.Starting.Base.Amount.ToSignificantDigits(4) + " " + curStrat.analysis.Starting.Base.Ticker,
                HorizontalOptions = LayoutOptions.End,
                TextColor = Color.White,
                FontSize = 14,
            };
            AnalysisGrid.Children.Add(label, 2, 5);

            // Current Wallet:
            label = new Label
            {
                Text = curStrat.analysis.ClosingStart.Traded.Amount.ToSignificantDigits(4) + " " + curStrat.analysis.ClosingStart.Traded.Ticker,
                HorizontalOptions = LayoutOptions.Start,
                TextColor = Color.White,
                FontSize = 14,
            };
            AnalysisGrid.Children.Add(label, 1, 7);
            label = new Label
            {
                Text = curStrat.analysis.Current.Traded.Amount.ToSignificantDigits(4) + " " + curStrat.analysis.Current.Traded.Ticker,
                HorizontalOptions = LayoutOptions.End,
                TextColor = Color.White,
                FontSize = 14,
            };
            AnalysisGrid.Children.Add(label, 2, 7);
            label = new Label
            {
                Text = "0 " + curStrat.analysis.Starting.Base.Ticker,
                HorizontalOptions = LayoutOptions.Start,
                TextColor = Color.White,
                FontSize = 14,
            };
            AnalysisGrid.Children.Add(label, 1, 8);
            label = new Label
            {
                Text = curStrat.analysis.Current.Base.Amount.ToSignificantDigits(4) + " " + curStrat.analysis.Current.Base.Ticker,
                HorizontalOptions = LayoutOptions.End,
                TextColor = Color.White,
                FontSize = 14,
            };
            AnalysisGrid.Children.Add(label, 2, 8);

            // Row 10 compares the holding result (column 1) with the strategy's closing value
            // (column 2), both in bold.
            FormattedString hold_formatted = new FormattedString();
            hold_formatted.Spans.Add(
                new Span { Text = curStrat.analysis.Hodl.Base.Amount.ToSignificantDigits(4) + " " + curStrat.analysis.Hodl.Base.Ticker, ForegroundColor = Color.White, FontAttributes = FontAttributes.Bold });
            label = new Label { FormattedText = hold_formatted };
            label.HorizontalOptions = LayoutOptions.Start;
            AnalysisGrid.Children.Add(label, 1, 10);

            FormattedString strategy_formatted = new FormattedString();
            strategy_formatted.Spans.Add(
                new Span { Text = curStrat.analysis.ClosingEnd.Base.Amount.ToSignificantDigits(4) + " " + curStrat.analysis.ClosingEnd.Base.Ticker, ForegroundColor = Color.White, FontAttributes = FontAttributes.Bold });
            label = new Label { FormattedText = strategy_formatted };
            label.HorizontalOptions = LayoutOptions.End;
            AnalysisGrid.Children.Add(label, 2, 10);

            // Both gains are measured from ClosingStart.Base. Example: ClosingStart 1.0, Hodl 1.1
            // and ClosingEnd 1.05 give hold_diff 0.1 (10 %) and str_diff 0.05 (5 %).
            var str_diff = (curStrat.analysis.ClosingEnd.Base.Amount - curStrat.analysis.ClosingStart.Base.Amount);
            var hold_diff = (curStrat.analysis.Hodl.Base.Amount - curStrat.analysis.ClosingStart.Base.Amount);
            var hold_ratio = hold_diff / curStrat.analysis.ClosingStart.Base.Amount * 100;
            var str_ratio = str_diff / curStrat.analysis.ClosingStart.Base.Amount * 100;

            var hold_color = Utils.DalsariaGreen;
            var str_color = Utils.DalsariaGreen;
            // Holding is red when it lost value and green otherwise.
            if (hold_diff < 0)
            {
                hold_color = Utils.DalsariaRed;
            }
            // The strategy is red when it lost more than holding, and orange when it lost no more
            // than holding or gained less than holding. It is green only when it gained at least
            // as much as holding; the example above gives orange.
            if (str_diff < 0)
            {
                str_color = str_diff < hold_diff ? Utils.DalsariaRed : Utils.DalsariaOrange;
            }
            else
            {
                if (str_diff < hold_diff)
                {
                    str_color = Utils.DalsariaOrange;
                }
            }


            hold_formatted = new FormattedString();
            hold_formatted.Spans.Add(
                new Span { Text = hold_diff.ToSignificantDigits(7), ForegroundColor = hold_color, FontAttributes = FontAttributes.Bold });
            hold_formatted.Spans.Add(
                new Span { Text = " " + curStrat.analysis.Starting.Base.Ticker, ForegroundColor = Color.White });
            label = new Label { FormattedText = hold_formatted };
            label.HorizontalOptions = LayoutOptions.Start;
            // The spans carry their own colours; the label colour is also set to the outcome
            // colour.
            label.TextColor = hold_color;

            AnalysisGrid.Children.Add(label, 1, 12);

            hold_formatted = new FormattedString();
            hold_formatted.Spans.Add(
                new Span { Text = string.Format("{0:0.##}", hold_ratio), ForegroundColor = hold_color, FontAttributes = FontAttributes.Bold });
            hold_formatted.Spans.Add(
                new Span { Text = " %", ForegroundColor = Color.White });
            label = new Label { FormattedText = hold_formatted };
            label.HorizontalOptions = LayoutOptions.Start;
            label.TextColor = hold_color;
            AnalysisGrid.Children.Add(label, 1, 13);

            strategy_formatted = new FormattedString();
            strategy_formatted.Spans.Add(
                new Span { Text = str_diff.ToSignificantDigits(7), ForegroundColor = str_color, FontAttributes = FontAttributes.Bold });
            strategy_formatted.Spans.Add(
                new Span { Text = " " + curStrat.analysis.Starting.Base.Ticker, ForegroundColor = Color.White });
            label = new Label { FormattedText = strategy_formatted };
            label.HorizontalOptions = LayoutOptions.End;
            label.TextColor = str_color;
            AnalysisGrid.Children.Add(label, 2, 12);

            strategy_formatted = new FormattedString();
            strategy_formatted.Spans.Add(
                new Span { Text = string.Format("{0:0.##}", str_ratio), ForegroundColor = str_color, FontAttributes = FontAttributes.Bold });
            strategy_formatted.Spans.Add(
                new Span { Text = " %", ForegroundColor = Color.White });
            label = new Label { FormattedText = strategy_formatted };
            label.HorizontalOptions = LayoutOptions.End;
            label.TextColor = str_color;
            AnalysisGrid.Children.Add(label, 2, 13);

            var started = new Label
            {
                Text = curStrat.StartedLine,
                HorizontalOptions = LayoutOptions.Center,
                TextColor = Color.White,
                FontSize = 12,
            };
            // TimingGrid uses the same (view, column, row) order; the start line goes in column 1,
            // row 0.
            TimingGrid.Children.Add(started, 1, 0);

            // The "Launched since" line is added only for a running strategy, using the same test
            // as in the constructor.
            if (!strat.IsFinished() && curStrat.Status != "")
            {
                var runningSince = new Label
                {
                    Text = "Launched since " + curStrat.LaunchedSinceLine,
                    HorizontalOptions = LayoutOptions.Center,
                    TextColor = Color.White,
                    FontSize = 12,
                };
                TimingGrid.Children.Add(runningSince, 2, 0);
            }
        }

        void OnAnalysisButtonClicked(object sender, EventArgs args)
        {
            Analysis.IsVisible = true;
            Logs.IsVisible = false;
            // The two tab buttons swap the same pair of colours, so the visible panel's button
            // always has the other colour from the hidden one's.
            AnalysisButton.BackgroundColor = Color.FromHex("15bbc6");
            LogsButton.BackgroundColor = Color.FromHex("4b90b3");
        }
        void OnLogsButtonClicked(object sender, EventArgs args)
        {
            Analysis.IsVisible = false;
            Logs.IsVisible = true;
            AnalysisButton.BackgroundColor = Color.FromHex("4b90b3");
            LogsButton.BackgroundColor = Color.FromHex("15bbc6");
        }

        /// <summary>
        /// Raises PropertyChanged when replaced. The handlers in this class only edit _logLines in
        /// place and never call this setter.
        /// </summary>
        public ObservableCollection<string> LogLines
        {
            get => _logLines;
            set
            {
                _logLines = value;
                OnPropertyChanged("LogLines");
            }
        }

        private void Chart_SecondaryAxis_LabelCreated(object sender, ChartAxisLabelEventArgs e)
        {
            // Commas are turned into dots and parsed with the invariant culture, so labels made
            // under a comma-decimal locale still parse.
            double axis_value = Double.Parse(e.LabelContent.Replace(',', '.'), System.Globalization.CultureInfo.InvariantCulture);
            int digits = 6;
            e.LabelContent = axis_value.ToSignificantDigits(digits);
            e.LabelStyle = new ChartAxisLabelStyle();
            // Labels are capped at 60 units wide and drawn white to match the white axis line.
            e.LabelStyle.MaxWidth = 60;
            e.LabelStyle.TextColor = Color.White;
        }

        private async void AskForNotifications()
        {
            // "Yes" is the accept button, so isOK is true only when the user agrees.
            var isOK = await DisplayAlert("Notifications?", "Would you like to be notified of your sell and buy orders?\n(This can always be changed in the settings tab)", "Yes", "No");
            if (isOK)
            {
                // The preference is stored before registration is awaited; a "No" answer leaves it
                // unset.
                Preferences.Set("wants_notifications", true);
                await CrossPushNotification.Current.RegisterForPushNotifications();
            }
        }
    }
}
