/*
 * Wallet screen showing holdings, a detail area and a chart, switched by messages from
 * PortfolioSeriesViewModel: an empty portfolio shows the placeholder, a filled one shows detail
 * and chart. Appearing asks for a portfolio refresh each time, but refetches the wallet at most
 * about once a minute. The switch button only broadcasts a message for others to handle.
 */
using FreshMvvm;
using Syncfusion.SfChart.XForms;
using MelreRio.Models;
using Syncfusion.ListView.XForms;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using MelreRio.PageModels;
using MelreRio.Services;

namespace MelreRio.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class WalletPage : ContentPage
    {
        /// <summary>
        /// Set at construction, so an appearance within the first minute triggers no wallet fetch.
        /// </summary>
        DateTime lastupdate = DateTime.UtcNow;
        public WalletPage()
        {
            InitializeComponent();
            holdingsList.SelectionGesture = TouchGesture.Hold;
            holdingsList.SelectionMode = Syncfusion.ListView.XForms.SelectionMode.None;
            holdingsList.SelectionChanged += ListView_OnSelectionChanged;
            NavigationPage.SetHasNavigationBar(this, false);

            // All three regions start hidden until a portfolio message decides which to show.
            Detail.IsVisible = false;
            Graph.IsVisible = false;
            PlaceHolderView.IsVisible = false;

            holdingsList.QueryItemSize += ListView_QueryItemSize;

            // A null source accepts this message from any PortfolioSeriesViewModel.
            MessagingCenter.Subscribe<PortfolioSeriesViewModel>(this, "gotEmptyPortfolio", (sender) =>
            {
                Detail.IsVisible = false;
                Graph.IsVisible = false;
                PlaceHolderView.IsVisible = true;
                PlaceHolderText.IsVisible = true;

            }, null);

            MessagingCenter.Subscribe<PortfolioSeriesViewModel>(this, "gotPortfolio", (sender) =>
            {
                Detail.IsVisible = true;
                Graph.IsVisible = true;
                PlaceHolderView.IsVisible = false;

            }, null);
        }

        /// <summary>
        /// Clears the selection when the first item of the list gets selected
        /// </summary>
        void ListView_OnSelectionChanged(object sender, ItemSelectionChangedEventArgs e)
        {
            // Only a selection whose first added item is the list's first item is cleared.
            if (e.AddedItems.Count > 0 && e.AddedItems[0] == ((SfListView)sender).DataSource.Items[0])
            {
                holdingsList.SelectedItems.Clear();
            }
        }

        /// <summary>
        /// Gives each list item the height of its holding line
        /// </summary>
        void ListView_QueryItemSize(object sender, QueryItemSizeEventArgs e)
        {
            // Every list item must be a HoldingLine, or this cast throws.
            e.ItemSize = ((WalletPageModel.HoldingLine)((SfListView)sender).DataSource.Items[e.ItemIndex]).Height;
            // Marks the height as set here, so the list uses it.
            e.Handled = true;
        }

        void OnSwitchButtonClicked(object sender, EventArgs e)
        {
            MessagingCenter.Send(this, "switchBasePortfolio");
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            MessagingCenter.Send(this, "refreshPortfolio");
            DateTime now = DateTime.UtcNow;
            // Example: appearing 30 s after the last fetch gives 0.5 minutes, so no fetch; at 90 s
            // it fetches and resets the timer.
            if (now.Subtract(lastupdate).TotalMinutes > 1)
            {
                DalsariaAPI.Instance.getWallet(false);
                lastupdate = now;
            }
        }
    }
}
