/*
 * Describes a trading strategy as deserialized from the platform's JSON, with read-only properties
 * that turn its fields into the lines, icons and colours the pages bind to. DalsariaAPI fills
 * Performance, the details, the analysis and the logs in later calls, so the derived lines reflect
 * whatever has arrived so far. ChartPoint, Order and the Analysis classes are the nested shapes of
 * that JSON.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using MelreRio.PageModels;
using MelreRio.Services;
using Newtonsoft.Json;
using Xamarin.Forms;

namespace MelreRio.Models
{
    /// <summary>
    /// A trading strategy as the platform describes it, with the lines and colours the pages show.
    /// </summary>
    public class Strategy
    {
        public string Id { get; set; }
        public string Title { get; set; } = "";
        public string Mode { get; set; } = "";
        public string Status { get; set; } = "";
        public string Pair { get; set; } = "";
        public string Traded { get; set; } = "";
        public string Base { get; set; } = "";
        public string Holding { get; set; } = "";
        /// <summary>
        /// The JSON field krl maps here, and a refill overwrites it with the figure the server
        /// answers.
        /// </summary>
        [JsonProperty("krl")]
        public double KRLs { get; set; }
        public double KRLCostPerDay { get; set; }
        /// <summary>Profit in percent; a running strategy gets it after its list has loaded.</summary>
        public double? Performance { get; set; }
        public DateTime LaunchDate { get; set; }
        public DateTime? EndDate { get; set; }
        public double Multiplier { get; set; } = 1;
        public double MaxValue { get; set; }
        public double MinValue { get; set; }
        /// <summary>
        /// Maps the JSON field chart; getRunCharData replaces the whole collection when the server
        /// returns points.
        /// </summary>
        [JsonProperty("chart")]
        public ObservableCollection<ChartPoint> SfChartData { get; set; } = new ObservableCollection<ChartPoint>();
        public List<Order> Orders { get; set; } = new List<Order>();
        public Analysis analysis { get; set; }
        public List<string> logs { get; set; } = new List<string>();

        /// <summary>
        /// A strategy counts as finished once it has an end date, whatever its Status says.
        /// </summary>
        public bool IsFinished()
        {
            return EndDate.HasValue;
        }

        /// <summary>
        /// Loads a past run's chart points, which its summary does not hold.
        /// </summary>
        public async Task getRunCharData()
        {
            var points = await DalsariaAPI.Instance.fetch<ObservableCollection<ChartPoint>>("strategies/" + Id + "/chart");
            // A failed or refused fetch gives null, which leaves the points already held in place.
            if (points != null)
                SfChartData = points;
        }

        public static string FormatPercent(double percent)
        {
            // The three sections format positive, negative and zero values: 3.456 gives "+3.46 %",
            // -0.5 gives "-0.50 %". A value that rounds to zero, such as 0.001, takes the third
            // section and gives "0.00 %".
            return string.Format("{0:+0.00;-0.00;0.00} %", percent);
        }

        public ObservableCollection<ChartPoint> SfBuyOrderData => OrderPoints(TxType.Buy);

        public ObservableCollection<ChartPoint> SfSellOrderData => OrderPoints(TxType.Sell);

        ObservableCollection<ChartPoint> OrderPoints(TxType type)
        {
            // A new collection is built on every read, so each get of SfBuyOrderData or
            // SfSellOrderData reflects Orders as it is at that moment.
            return new ObservableCollection<ChartPoint>(Orders.Where(o => o.Type == type).Select(o => new ChartPoint { date = o.Date, value = o.Value }));
        }

        public string CapitalizedTitle => WalletPageModel.FirstCharToUpper(Title);

        public string ModeCapitalized => WalletPageModel.FirstCharToUpper(Mode);

        public string PairLine => Traded + "/" + Base;

        public string ModeLine => ModeCapitalized + " on " + PairLine;

        /// <summary>
        /// Scalping and swing each have their own colour; every other mode shares a third.
        /// </summary>
        public Color ModeColor => Color.FromHex(Mode == "scalping" ? "#3E6080" : Mode == "swing" ? "#742980" : "#4B4B4B");

        public string StatusIcon => "status_" + Status;

        public string StatusLine
        {
            get
            {
                switch (Status)
                {
                    case "running": return "Running";
                    case "error": return "Halted on an error";
                    case "error_recovered": return "Ended on an error";
                    case "stopped": return "Stopped";
                    default: return Status;
                }
            }
        }

        /// <summary>
        /// Running is green. Any status beginning with "error", including error_recovered, is red.
        /// Every other status, stopped among them, is orange.
        /// </summary>
        public Color StatusLineColor => Status == "running" ? Utils.DalsariaGreen : Status.StartsWith("error") ? Utils.DalsariaRed : Utils.DalsariaOrange;

        public string CoinStatus => "Holding " + Holding;

        public string Profit => Performance.HasValue ? FormatPercent(Performance.Value) : "";

        /// <summary>
        /// This is a lifted comparison: with no Performance, null &lt; 0 is false, so the colour is
        /// green.
        /// </summary>
        public Color CurrentProfitColor => Performance < 0 ? Utils.DalsariaRed : Utils.DalsariaGreen;

        public string KRLString => string.Format("{0:0.00} KRL", KRLs);

        public string StartedLine => "Started " + LaunchDate.ToLocalTime().ToString("g");

        public string LaunchedSinceLine
        {
            get
            {
                // Both times are taken in UTC and only the TimeSpan's Days and Hours are shown, so
                // 2 days, 5 hours and 40 minutes reads "2 days 5 hours".
                var since = DateTime.UtcNow - LaunchDate.ToUniversalTime();
                return string.Format("{0} days {1} hours", since.Days, since.Hours);
            }
        }

        /// <summary>
        /// Without an EndDate the part after the dash is empty, because the null-conditional gives
        /// null and concatenation treats it as an empty string.
        /// </summary>
        public string FromToSummaryLine => LaunchDate.ToLocalTime().ToString("d") + " - " + EndDate?.ToLocalTime().ToString("d");

        public string HistoPairLine => PairLine + " - " + StatusLine;

        public FormattedString WalletClosingValue
        {
            get
            {
                // A single bold span of Profit in the profit colour; with no Performance its text
                // is empty.
                var text = new FormattedString();
                text.Spans.Add(new Span { Text = Profit, ForegroundColor = CurrentProfitColor, FontAttributes = FontAttributes.Bold });
                return text;
            }
        }
    }

    public class ChartPoint
    {
        public DateTime date { get; set; }
        public double value { get; set; }
    }

    public class Order
    {
        public DateTime Date { get; set; }
        public double Value { get; set; }
        public TxType Type { get; set; }
    }

    /// <summary>
    /// A strategy's wallets at its key moments, each in the traded and the base coin.
    /// </summary>
    public class Analysis
    {
        public AnalysisWallet Starting { get; set; }
        public AnalysisWallet ClosingStart { get; set; }
        public AnalysisWallet ClosingEnd { get; set; }
        public AnalysisWallet Current { get; set; }
        public AnalysisWallet Hodl { get; set; }
    }

    public class AnalysisWallet
    {
        public CoinAmount Traded { get; set; }
        public CoinAmount Base { get; set; }
    }

    public class CoinAmount
    {
        public double Amount { get; set; }
        public string Ticker { get; set; }
    }
}
