// Stand-in for Syncfusion's SfChart (not served on NuGet): only the chart, axis, series and legend members MelreRio sets, plus NumericalAxis.CreateLabels for the stand-in phone.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Xamarin.Forms;

namespace Syncfusion.SfChart.XForms
{
    /// <summary>
    /// This stub renders nothing and only keeps the settings, passing its BindingContext on to the
    /// axes and series, unlike Syncfusion's SfChart, which draws the chart.
    /// </summary>
    public class SfChart : View
    {
        ChartAxis primaryAxis, secondaryAxis;

        public SfChart()
        {
            Series.CollectionChanged += (s, e) =>
            {
                if (e.NewItems != null)
                    foreach (ChartSeries series in e.NewItems)
                        Adopt(series);
            };
        }

        public ChartAxis PrimaryAxis { get => primaryAxis; set => Adopt(primaryAxis = value); }
        public ChartAxis SecondaryAxis { get => secondaryAxis; set => Adopt(secondaryAxis = value); }
        public ChartSeriesCollection Series { get; } = new ChartSeriesCollection();
        public ChartLegend Legend { get; set; }
        public ChartBehaviorCollection ChartBehaviors { get; } = new ChartBehaviorCollection();

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            Adopt(primaryAxis);
            Adopt(secondaryAxis);
            foreach (var series in Series)
                Adopt(series);
        }

        void Adopt(BindableObject child)
        {
            if (child != null)
                SetInheritedBindingContext(child, BindingContext);
        }
    }

    public enum EdgeLabelsDrawingMode { Center, Shift }

    public class ChartAxis : BindableObject
    {
        public bool IsVisible { get; set; } = true;
        public bool ShowMajorGridLines { get; set; }
        public bool ShowMinorGridLines { get; set; }
        public ChartAxisLabelStyle LabelStyle { get; set; }
        public ChartLineStyle AxisLineStyle { get; set; } = new ChartLineStyle();
        public ChartAxisTitle Title { get; set; } = new ChartAxisTitle();
    }

    public class DateTimeAxis : ChartAxis
    {
        public EdgeLabelsDrawingMode EdgeLabelsDrawingMode { get; set; }
    }

    public class NumericalAxis : ChartAxis
    {
        public static readonly BindableProperty MaximumProperty = BindableProperty.Create(nameof(Maximum), typeof(double), typeof(NumericalAxis), double.NaN);
        public static readonly BindableProperty MinimumProperty = BindableProperty.Create(nameof(Minimum), typeof(double), typeof(NumericalAxis), double.NaN);

        public double Maximum { get => (double)GetValue(MaximumProperty); set => SetValue(MaximumProperty, value); }
        public double Minimum { get => (double)GetValue(MinimumProperty); set => SetValue(MinimumProperty, value); }
        public double Interval { get; set; } = double.NaN;

        public event EventHandler<ChartAxisLabelEventArgs> LabelCreated;

        /// <summary>
        /// Syncfusion raises LabelCreated as it lays out the axis, but this stub raises it only
        /// when CreateLabels is called. It fires once per step from Minimum to Maximum by Interval,
        /// so 0 to 10 by 2.5 gives 0, 2.5, 5, 7.5 and 10. It returns no labels while any of the
        /// three is NaN.
        /// </summary>
        public IList<string> CreateLabels()
        {
            var labels = new List<string>();
            if (double.IsNaN(Minimum) || double.IsNaN(Maximum) || double.IsNaN(Interval) || Interval <= 0)
                return labels;
            var steps = (int)Math.Floor((Maximum - Minimum) / Interval + 1e-9);
            for (int i = 0; i <= steps; i++)
            {
                var value = Minimum + i * Interval;
                var args = new ChartAxisLabelEventArgs { LabelContent = value.ToString(LabelStyle?.LabelFormat), LabelStyle = LabelStyle };
                LabelCreated?.Invoke(this, args);
                labels.Add(args.LabelContent);
            }
            return labels;
        }
    }

    public class ChartAxisLabelEventArgs : EventArgs
    {
        public string LabelContent { get; set; }
        public ChartAxisLabelStyle LabelStyle { get; set; }
    }

    public class ChartAxisLabelStyle
    {
        public Color TextColor { get; set; }
        public string LabelFormat { get; set; }
        public double MaxWidth { get; set; }
    }

    public class ChartLineStyle
    {
        public Color StrokeColor { get; set; }
    }

    public class ChartAxisTitle
    {
        public string Text { get; set; }
        public Color TextColor { get; set; }
        public double FontSize { get; set; }
    }

    public class ChartSeries : BindableObject
    {
        public static readonly BindableProperty ItemsSourceProperty = BindableProperty.Create(nameof(ItemsSource), typeof(IEnumerable), typeof(ChartSeries));

        public IEnumerable ItemsSource { get => (IEnumerable)GetValue(ItemsSourceProperty); set => SetValue(ItemsSourceProperty, value); }
        public string XBindingPath { get; set; }
        public string YBindingPath { get; set; }
        public Color Color { get; set; }
        public Color StrokeColor { get; set; }
        public double StrokeWidth { get; set; }
        public bool EnableTooltip { get; set; }
        public bool EnableAnimation { get; set; }
    }

    public class AreaSeries : ChartSeries
    {
    }

    public enum ChartScatterShapeType { Ellipse, Triangle }

    public class ScatterSeries : ChartSeries
    {
        public double ScatterHeight { get; set; }
        public double ScatterWidth { get; set; }
        public ChartScatterShapeType ShapeType { get; set; }
    }

    public enum ChartLegendIcon { Circle, Pentagon }

    public class DoughnutSeries : ChartSeries
    {
        public double DoughnutCoefficient { get; set; }
        public ChartLegendIcon LegendIcon { get; set; }
        public bool ExplodeOnTouch { get; set; }
        public bool EnableDataPointSelection { get; set; }
        public ChartDataMarker DataMarker { get; set; }
        public ChartColorModel ColorModel { get; set; }
        public View CenterView { get; set; }
    }

    public class ChartDataMarker
    {
        public bool ShowLabel { get; set; }
    }

    public enum ChartColorPalette { Metro, Custom }

    public class ChartColorModel
    {
        public ChartColorPalette Palette { get; set; }
        public ChartColorCollection CustomBrushes { get; set; }
    }

    public class ChartColorCollection : List<Color>
    {
    }

    public class ChartSeriesCollection : ObservableCollection<ChartSeries>
    {
    }

    public enum ChartLegendOverflowMode { Wrap, Scroll }
    public enum LegendPlacement { Bottom, Right }

    public class ChartLegend
    {
        public double IconHeight { get; set; }
        public double IconWidth { get; set; }
        public ChartLegendOverflowMode OverflowMode { get; set; }
        public LegendPlacement DockPosition { get; set; }
        public ChartLegendLabelStyle LabelStyle { get; set; }
    }

    public class ChartLegendLabelStyle
    {
        public Color TextColor { get; set; }
        public Thickness Margin { get; set; }
        public Font Font { get; set; }
    }

    public class ChartBehavior
    {
    }

    /// <summary>
    /// Adding this behavior enables no zooming or panning here, unlike Syncfusion's
    /// ChartZoomPanBehavior.
    /// </summary>
    public class ChartZoomPanBehavior : ChartBehavior
    {
    }

    public class ChartBehaviorCollection : ObservableCollection<ChartBehavior>
    {
    }
}
