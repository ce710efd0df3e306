/*
 * Loads the running or past strategies into one collection that is never replaced, so bound lists
 * update in place. In running mode it then asks for profits, which fill each strategy's
 * Performance later and announce "gotProfits".
 */
using System.Collections.ObjectModel;
using MelreRio.Models;
using MelreRio.Services;
using Xamarin.Forms;

namespace MelreRio.ViewModels
{
    /// <summary>
    /// The running strategies, or the past ones when isRunningMode is false, reloaded in place.
    /// </summary>
    public class StrategiesViewModel
    {
        public ObservableCollection<Strategy> Strategies { get; } = new ObservableCollection<Strategy>();

        public bool isRunningMode { get; set; } = true;

        public Command LoadStrategiesCommand { get; }

        public StrategiesViewModel()
        {
            LoadStrategiesCommand = new Command(async () =>
            {
                var strategies = await DalsariaAPI.Instance.getStrategies(isRunningMode);
                // A failed load keeps the previous list and sends no message.
                if (strategies == null)
                    return;
                Strategies.Clear();
                foreach (var strategy in strategies)
                    Strategies.Add(strategy);
                MessagingCenter.Send(this, isRunningMode ? "gotStrategies" : "gotPastStrategies");
                if (isRunningMode)
                    DalsariaAPI.Instance.getProfits(Strategies);
            });
        }
    }
}
