// Stand-in for the strategy-trading platform's API (not served anywhere): the data it keeps and serves.
using System;
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace Server
{
    public class Asset { public double Amount { get; set; } public string Ticker { get; set; } }

    public class AnalysisPart { public Asset Traded { get; set; } public Asset Base { get; set; } }

    public class Analysis
    {
        public AnalysisPart Starting { get; set; }
        public AnalysisPart ClosingStart { get; set; }
        public AnalysisPart ClosingEnd { get; set; }
        public AnalysisPart Current { get; set; }
        public AnalysisPart Hodl { get; set; }
    }

    public class ChartPoint { public DateTime Date { get; set; } public double Value { get; set; } }

    /// <summary>An order; Type 0 = Buy, 1 = Sell.</summary>
    public class Order { public DateTime Date { get; set; } public double Value { get; set; } public int Type { get; set; } }

    public class Strategy
    {
        public string Id { get; set; }
        public string Title { get; set; }
        public string Mode { get; set; }
        public string Status { get; set; }
        public string Pair { get; set; }
        public string Traded { get; set; }
        public string Base { get; set; }
        public string Holding { get; set; }
        public double Krl { get; set; }
        public double KrlCostPerDay { get; set; }
        public double? Performance { get; set; }
        public DateTime LaunchDate { get; set; }
        public DateTime? EndDate { get; set; }
        public double Multiplier { get; set; }
        public double MaxValue { get; set; }
        public double MinValue { get; set; }
        [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)] public List<ChartPoint> Chart { get; set; }
        [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)] public List<Order> Orders { get; set; }
        [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)] public Analysis Analysis { get; set; }
        [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)] public List<string> Logs { get; set; }

        [JsonIgnore] public bool IsRunning => EndDate == null;

        /// <summary>Profit in percent, from the first to the last chart point.</summary>
        public double Profit()
        {
            if (Chart == null || Chart.Count < 2 || Chart[0].Value == 0) return 0;
            return Math.Round((Chart[Chart.Count - 1].Value / Chart[0].Value - 1) * 100, 2);
        }

        /// <summary>The copy sent to clients: a summary, or the details (with orders).</summary>
        public Strategy View(bool details)
        {
            var s = (Strategy)MemberwiseClone();
            s.Logs = null;
            s.Orders = details ? Orders : null;
            s.Analysis = details && !IsRunning ? Analysis : null;
            if (IsRunning) s.Performance = null; else s.Chart = null;
            return s;
        }
    }

    public class HoldingValue { public string Ticker { get; set; } public double Amount { get; set; } public double UnitUSDValue { get; set; } }

    public class Holding { public string Exchange { get; set; } public List<HoldingValue> Values { get; set; } = new List<HoldingValue>(); }

    public class Wallet
    {
        public List<Holding> Holdings { get; set; } = new List<Holding>();
        public Dictionary<string, Dictionary<string, double>> Rates { get; set; } = new Dictionary<string, Dictionary<string, double>>();
        public List<double> Refills { get; set; } = new List<double> { 10, 50, 100 };
    }

    public class Account
    {
        public string Email { get; set; }
        public string Password { get; set; }
        public string Code { get; set; }
        public string Username { get; set; }
        public string AvatarURL { get; set; }
        public double KrlTotal { get; set; }
        public string RefLink { get; set; }
        public List<Strategy> Strategies { get; set; } = new List<Strategy>();
        public Wallet Wallet { get; set; } = new Wallet();
    }

    public class PlatformData { public List<Account> Accounts { get; set; } = new List<Account>(); }
}
