/*
 * Shows the user's strategies in a grouped pull-to-refresh list and sends a "didSelectStrategy"
 * message when a row is tapped. Loading runs through StrategiesViewModel.LoadStrategiesCommand,
 * which is started on first appearance, on a forced or timed refresh, and on pull-to-refresh. The
 * page never reads the load result directly: it waits for the "gotStrategies" message, then stops
 * the refresh spinner, removes the shared activity indicator and switches between the list and the
 * placeholder. DalsariaAPI.Instance carries state between pages: currentStrategy, forceRefresh and
 * the activity indicator.
 */
using System;
using System.Threading.Tasks;
using FreshMvvm;
using MelreRio.Models;
using MelreRio.Pages;
using MelreRio.ViewModels;
using Newtonsoft.Json;
using Syncfusion.ListView.XForms;
using Syncfusion.SfPullToRefresh.XForms;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Syncfusion.DataSource;
using Xamarin.Essentials;
using MelreRio.Services;
using Plugin.PushNotification;

namespace MelreRio.Pages
{
    public partial class MainPage : ContentPage
    {
        private StrategiesViewModel stratViewModel;
        /// <summary>
        /// Time of the last forced or timed reload; it starts at construction, so the timed reload
        /// cannot fire during the page's first minute.
        /// </summary>
        DateTime lastupdate = DateTime.UtcNow;

        public MainPage()
        {
            InitializeComponent();

            NavigationPage.SetHasNavigationBar(this, false);

            stratViewModel = new StrategiesViewModel();

            // The list and both placeholders stay hidden until the first "gotStrategies" message
            // decides which one to show.
            DataView.IsVisible = false;
            PlaceHolderText.IsVisible = false;
            PlaceHolderView.IsVisible = false;

            stratsListView.ItemsSource = stratViewModel.Strategies;

            pullToRefreshStrats.Pulling += PullToRefreshStrats_Pulling;
            pullToRefreshStrats.Refreshing += PullToRefreshStrats_Refreshing;

            if (Device.RuntimePlatform == "iOS")
            {
                pullToRefreshStrats.TransitionMode = TransitionType.SlideOnTop;
            }
            else
            {
                pullToRefreshStrats.TransitionMode = TransitionType.Push;
            }

            stratsListView.ItemTapped += StratsListView_ItemTapped;

            // Rows are grouped by each strategy's ModeCapitalized value, and the groups are
            // ordered by CustomGroupComparer.
            stratsListView.DataSource.GroupDescriptors.Add(new GroupDescriptor()
            {
                PropertyName = "LaunchDate",
                KeySelector = (object obj1) =>
                {
                    var item = (obj1 as Strategy);
                    return item.ModeCapitalized;
                },
                Comparer = new CustomGroupComparer()
            });

      

            // The handler reads the stratViewModel field when the message arrives, so after a
            // logout it checks the new, empty view model.
            MessagingCenter.Subscribe<StrategiesViewModel>(this, "gotStrategies", (sender) =>
            {
                pullToRefreshStrats.IsRefreshing = false;

                DalsariaAPI.Instance.removeActivityIndicator();

                if (stratViewModel.Strategies.Count == 0)
                {
                    DataView.IsVisible = false;
                    PlaceHolderView.IsVisible = true;
                    PlaceHolderText.IsVisible = true;
                }
                else
                {
                    DataView.IsVisible = true;
                    PlaceHolderView.IsVisible = false;
                    stratsListView.ItemsSource = stratViewModel.Strategies;
                }
            });


            MessagingCenter.Subscribe<DalsariaAPI>(this, "gotProfits", (sender) =>
            {
                stratsListView.RefreshView();
            });


            // On logout the view model is replaced with an empty one and every view is hidden
            // again, so the next appearance reloads because the count is zero.
            MessagingCenter.Subscribe<DalsariaAPI>(this, "Logout", (msgSender) =>
            {
                stratViewModel = new StrategiesViewModel();

                DataView.IsVisible = false;
                PlaceHolderText.IsVisible = false;
                PlaceHolderView.IsVisible = false;

                stratsListView.ItemsSource = stratViewModel.Strategies;


            });
        }

        void StratsListView_ItemTapped(object sender, Syncfusion.ListView.XForms.ItemTappedEventArgs e)
        {
            // Selection is cleared before any check, so even ignored taps leave no row
            // highlighted.
            stratsListView.SelectedItem = null;

            if (e.ItemType == ItemType.GroupHeader || e.ItemData == null)
            {
                return;
            }

            // Strategies whose Status is an empty string cannot be opened.
            if ((e.ItemData as Strategy).Status.Length == 0)
            {
                return;
            }

            // The strategy is stored on DalsariaAPI.Instance before the message is sent, so the
            // "didSelectStrategy" receiver can read it there.
            DalsariaAPI.Instance.currentStrategy = e.ItemData as Strategy;
            // The indicator shown here is left for the receiving page to remove.
            DalsariaAPI.Instance.showActivityIndicator();

            MessagingCenter.Send<MainPage>(this, "didSelectStrategy");
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            if (stratViewModel.Strategies.Count == 0)
            {
                stratViewModel.LoadStrategiesCommand.Execute(null);
            }

            if (Preferences.Get("device_id", "").Length > 0)
            {
                CrossPushNotification.Current.RegisterForPushNotifications();
            }

            DateTime d = DateTime.UtcNow;

            // A forced refresh shows the activity indicator, which the "gotStrategies" handler
            // removes, and then clears the flag.
            if (DalsariaAPI.Instance.forceRefresh)
            {
                DalsariaAPI.Instance.showActivityIndicator();
                lastupdate = d;
                stratViewModel.LoadStrategiesCommand.Execute(null);
                DalsariaAPI.Instance.forceRefresh = false;
            }
            else
            {

                // For example, with lastupdate at 10:00:00, appearing at 10:00:50 gives 0.83
                // minutes and no reload, while appearing at 10:01:10 gives about 1.17 minutes and
                // a reload.
                if (d.Subtract(lastupdate).TotalMinutes > 1.0)
                {
                    lastupdate = d;
                    stratViewModel.LoadStrategiesCommand.Execute(null);
                    DalsariaAPI.Instance.forceRefresh = false;
                }
            }
        }

        private void PullToRefreshStrats_Pulling(object sender, PullingEventArgs args)
        {
            args.Cancel = false;
        }


        private async void PullToRefreshStrats_Refreshing(object sender, EventArgs args)
        {

            stratViewModel.LoadStrategiesCommand.Execute(null);

            if (Device.RuntimePlatform == "iOS")
            {
                // On iOS the spinner stays up for another 150 ms before it is cleared. The
                // "gotStrategies" handler also sets IsRefreshing to false when the load finishes.
                await Task.Delay(150);
            }

            pullToRefreshStrats.IsRefreshing = false;
        }

    }
}
