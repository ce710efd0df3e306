/*
 * Shows strategies in a pull-to-refresh list, grouped by mode, and switches between the list and a
 * placeholder whenever the view model sends "gotPastStrategies". The constructor connects the view
 * model, the list source, the grouping and the event handlers. OnAppearing and the refresh gesture
 * both reload through LoadStrategiesCommand. Tapping an entry stores it on the shared DalsariaAPI
 * instance and sends "didSelectHistoricalStrategy".
 */
using FreshMvvm;
using MelreRio.Models;
using MelreRio.PageModels;
using MelreRio.Services;
using MelreRio.ViewModels;
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Syncfusion.ListView.XForms;
using Syncfusion.SfPullToRefresh.XForms;
using Syncfusion.DataSource;
using Syncfusion.DataSource.Extensions;

namespace MelreRio.Pages
{
    public partial class HistoryPage : ContentPage
    {
        private StrategiesViewModel stratViewModel;
        /// <summary>
        /// Starts at construction time, so the timed reload in OnAppearing only fires after more
        /// than a minute has passed since construction or since the last timed reload.
        /// </summary>
        private DateTime lastupdate = DateTime.UtcNow;

        public HistoryPage()
        {
            InitializeComponent();

            NavigationPage.SetHasNavigationBar(this, false);

            stratViewModel = new StrategiesViewModel();

            DataView.IsVisible = false;
            PlaceHolderText.IsVisible = false;
            PlaceHolderView.IsVisible = false;

            this.stratViewModel.isRunningMode = false;

			MessagingCenter.Subscribe<StrategiesViewModel>(this, "gotPastStrategies", (sender) =>
            {    
                // An empty result hides the list and shows both placeholder parts; otherwise the
                // list is shown and only PlaceHolderView is hidden.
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
                }
            });

            historyListView.ItemsSource = stratViewModel.Strategies;

            if (Device.RuntimePlatform == Device.iOS)
            {
                this.pullToRefreshHistory.TransitionMode = TransitionType.Push;
            }
            else
            {
                this.pullToRefreshHistory.TransitionMode = TransitionType.SlideOnTop;
            }
            
            this.pullToRefreshHistory.Pulling += this.PullToRefreshStrats_Pulling;
            this.pullToRefreshHistory.Refreshing += this.PullToRefreshStrats_Refreshing;

            this.historyListView.ItemTapped += StratsListView_ItemTapped;

            this.historyListView.DataSource.GroupDescriptors.Add(new GroupDescriptor()
            {
                PropertyName = "LaunchDate",
                KeySelector = (object obj1) =>
                {
                    var item = (obj1 as Strategy);
                    // Group keys come from ModeCapitalized, not from LaunchDate, and
                    // CustomGroupComparer orders the groups.
                    return item.ModeCapitalized;
                },
                Comparer = new CustomGroupComparer()
            });

            MessagingCenter.Subscribe<DalsariaAPI>(this, "BadToken", async (msgSender) => {
                await DalsariaAPI.Instance.removeActivityIndicator();
            });
        }

        private void StratsListView_ItemTapped(object sender, Syncfusion.ListView.XForms.ItemTappedEventArgs e)
        {
            // Clearing the selection first means a tapped row never stays selected, even when the
            // tap is ignored below.
            this.historyListView.SelectedItem = null;

            if (e.ItemType == Syncfusion.ListView.XForms.ItemType.GroupHeader || e.ItemData == null)
            {
                return;
            }

            // Strategies whose status is "error_recovered" cannot be opened.
            if ((e.ItemData as Strategy).Status == "error_recovered")
            {
                return;
            }

            // The indicator shown here is removed by the "BadToken" handler set up in the
            // constructor.
            DalsariaAPI.Instance.showActivityIndicator();
            DalsariaAPI.Instance.currentStrategy = e.ItemData as Strategy;
            MessagingCenter.Send(this, "didSelectHistoricalStrategy");
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            if (stratViewModel.Strategies.Count == 0)
            {
               stratViewModel.LoadStrategiesCommand.Execute(null);
            }

            DateTime currdate = DateTime.UtcNow;
            // Example: built at 10:00 and appearing at 10:02 reloads and moves lastupdate to
            // 10:02, while appearing at 10:02:30 does not reload. An empty list can trigger both
            // loads in one call.
            if (currdate.Subtract(lastupdate).TotalMinutes > 1)
            {
                lastupdate = currdate;
                stratViewModel.LoadStrategiesCommand.Execute(null);
            }
        }

        private void PullToRefreshStrats_Pulling(object sender, PullingEventArgs args)
        {
            // Leaving Cancel false lets every pull go on to a refresh.
            args.Cancel = false;
        }

        private async void PullToRefreshStrats_Refreshing(object sender, System.EventArgs args)
        {
            this.stratViewModel.LoadStrategiesCommand.Execute(null);

            if (Device.RuntimePlatform == Device.iOS)
            {
                // Execute is not awaited, so the indicator closes after this delay without waiting
                // for the load to finish.
                await System.Threading.Tasks.Task.Delay(150);
            }
            
            this.pullToRefreshHistory.IsRefreshing = false;
        }
    }
}
