using MelreRio.Pages;
using MelreRio.Services;
using Xamarin.Forms;

namespace MelreRio.PageModels
{
    public class MainPageModel : TabTemplatePageModel
    {
        public MainPageModel()
        {
            // MainPage stores the tapped strategy on DalsariaAPI before it sends the message.
            MessagingCenter.Subscribe<MainPage>(this, "didSelectStrategy", async (sender) =>
            {
                await CoreMethods.PushPageModel<StrategyDetailPageModel>(DalsariaAPI.Instance.currentStrategy);
            });
        }
    }
}
