using System.Collections.Generic;
using Newtonsoft.Json.Linq;

namespace MelreRio.Models
{
    /// <summary>
    /// The account's holdings per exchange, the USD rates to each base (Rates["USD"]["BTC"]) and
    /// the KRL amounts offered for a refill.
    /// </summary>
    public class Portfolio
    {
        public List<Holding> Holdings { get; set; } = new List<Holding>();
        public JObject Rates { get; set; }
        public List<double> Refills { get; set; } = new List<double>();
    }

    public class Holding
    {
        public string Exchange { get; set; }
        public List<CoinValue> Values { get; set; } = new List<CoinValue>();
    }

    public class CoinValue
    {
        public string Ticker { get; set; }
        public double Amount { get; set; }
        public double UnitUSDValue { get; set; }
    }
}
