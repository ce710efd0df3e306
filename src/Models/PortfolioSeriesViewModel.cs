/*
 * Rebuilds the wallet chart's slices each time DalsariaAPI sends "gotWallet", then sends
 * "gotPortfolio", or "gotEmptyPortfolio" when there are no slices. Coins with a positive amount
 * are grouped by ticker across every exchange. Each slice is the group's summed USD value, rounded
 * to two decimals.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using MelreRio.Services;
using Xamarin.Forms;

namespace MelreRio.Models
{
    /// <summary>
    /// The wallet chart's slices: the USD value held of each coin over all exchanges.
    /// </summary>
    public class PortfolioSeriesViewModel
    {
        public ObservableCollection<PortfolioSlice> DoughnutSeriesData { get; } = new ObservableCollection<PortfolioSlice>();

        public PortfolioSeriesViewModel()
        {
            MessagingCenter.Subscribe<DalsariaAPI>(this, "gotWallet", (sender) =>
            {
                DoughnutSeriesData.Clear();
                // Example: 0.5 BTC at 20000 on one exchange and 0.25 BTC at 20000 on another give
                // one BTC slice worth 15000.
                var coins = DalsariaAPI.Instance.currentPortfolio.Holdings.SelectMany(h => h.Values)
                    .Where(c => c.Amount > 0).GroupBy(c => c.Ticker);
                foreach (var coin in coins)
                    DoughnutSeriesData.Add(new PortfolioSlice { Name = coin.Key, Value = Math.Round(coin.Sum(c => c.Amount * c.UnitUSDValue), 2) });
                MessagingCenter.Send(this, DoughnutSeriesData.Count == 0 ? "gotEmptyPortfolio" : "gotPortfolio");
            });
        }
    }

    public class PortfolioSlice
    {
        public string Name { get; set; }
        public double Value { get; set; }
    }
}
