/*
 * Opens the detail screen for a past strategy: when HistoryPage sends a selection message, chart
 * data for the API's current strategy loads, then after a short pause the detail page model is
 * pushed.
 */
using System.Threading.Tasks;
using MelreRio.Models;
using MelreRio.Pages;
using MelreRio.Services;
using Xamarin.Forms;

namespace MelreRio.PageModels
{
	public class HistoryPageModel : TabTemplatePageModel
	{
		public HistoryPageModel()
		{
			MessagingCenter.Subscribe<HistoryPage> (this, "didSelectHistoricalStrategy", async (sender) => {
				await DalsariaAPI.Instance.currentStrategy.getRunCharData();
				await Task.Delay(500);
				// The strategy object becomes the initData that StrategyDetailPageModel.Init
				// receives.
				await CoreMethods.PushPageModel<StrategyDetailPageModel>(DalsariaAPI.Instance.currentStrategy);
			});
		}
	}
}
