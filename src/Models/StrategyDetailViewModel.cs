/*
 * Exposes the current strategy's chart, buy and sell points to the detail chart. The strategy is
 * read from DalsariaAPI when this view model is made and again on each "GotInfos". A
 * PropertyChanged event with a null name then tells bindings that every property changed.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using MelreRio.Services;
using Xamarin.Forms;

namespace MelreRio.Models
{
    /// <summary>
    /// The detail chart's series, taken from the current strategy and renewed when its details arrive.
    /// </summary>
    public class StrategyDetailViewModel : INotifyPropertyChanged
    {
        Strategy strategy = DalsariaAPI.Instance.currentStrategy;

        public event PropertyChangedEventHandler PropertyChanged;

        public StrategyDetailViewModel()
        {
            MessagingCenter.Subscribe<DalsariaAPI>(this, "GotInfos", (sender) =>
            {
                strategy = DalsariaAPI.Instance.currentStrategy;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(null));
            });
        }

        /// <summary>
        /// All three give null while there is no current strategy.
        /// </summary>
        public ObservableCollection<ChartPoint> SfChartData => strategy?.SfChartData;

        public ObservableCollection<ChartPoint> SfBuyOrderData => strategy?.SfBuyOrderData;

        public ObservableCollection<ChartPoint> SfSellOrderData => strategy?.SfSellOrderData;
    }
}
