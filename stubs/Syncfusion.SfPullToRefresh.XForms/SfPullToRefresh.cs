// Stand-in for Syncfusion's SfPullToRefresh (not served on NuGet): only the members MelreRio calls, plus StartRefreshing for the stand-in phone.
using System;
using Xamarin.Forms;

namespace Syncfusion.SfPullToRefresh.XForms
{
    public enum TransitionType { Push, SlideOnTop }

    public class PullingEventArgs : EventArgs
    {
        public bool Cancel { get; set; }
        public double Progress { get; set; }
    }

    /// <summary>
    /// This stub handles no pull gesture, unlike Syncfusion's control; refreshing starts only
    /// through StartRefreshing.
    /// </summary>
    public class SfPullToRefresh : ContentView
    {
        public static readonly BindableProperty IsRefreshingProperty = BindableProperty.Create(nameof(IsRefreshing), typeof(bool), typeof(SfPullToRefresh), false, BindingMode.TwoWay);

        public bool IsRefreshing { get => (bool)GetValue(IsRefreshingProperty); set => SetValue(IsRefreshingProperty, value); }
        public View PullableContent { get => Content; set => Content = value; }
        public TransitionType TransitionMode { get; set; }
        public Color ProgressBackgroundColor { get; set; }
        public Color ProgressStrokeColor { get; set; }
        public double RefreshContentHeight { get; set; }
        public double RefreshContentWidth { get; set; }

        public event EventHandler<PullingEventArgs> Pulling;
        public event EventHandler Refreshing;

        public void StartRefreshing()
        {
            var args = new PullingEventArgs { Progress = 100 };
            Pulling?.Invoke(this, args);
            if (args.Cancel)
                return;
            IsRefreshing = true;
            Refreshing?.Invoke(this, EventArgs.Empty);
        }
    }
}
