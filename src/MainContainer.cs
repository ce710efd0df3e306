using FreshMvvm;
using MelreRio.PageModels;

namespace MelreRio
{
    /// <summary>
    /// The root shown after sign-in: one tab per section, each in its own navigation page.
    /// </summary>
    public class MainContainer : FreshTabbedNavigationContainer
    {
        public MainContainer() : base(nameof(MainContainer))
        {
            AddTab<MainPageModel>("Strategies", "tab_strats");
            AddTab<HistoryPageModel>("History", "tab_history");
            AddTab<WalletPageModel>("Wallet", "tab_wallet");
            AddTab<SettingsPageModel>("Settings", "tab_settings");
            AddTab<EmptyPageModel>("More", "tab_empty");
        }
    }
}
