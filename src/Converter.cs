using System;
using System.Collections;
using System.Globalization;
using System.Linq;
using MelreRio.Models;
using Xamarin.Forms;

namespace MelreRio
{
    /// <summary>
    /// Turns a strategy group's items into its header's average performance: "visible" tells
    /// whether any item has one, "text" gives the average, "color" its colour.
    /// </summary>
    public class Converter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var performances = (value as IEnumerable)?.OfType<Strategy>()
                .Where(s => s.Performance.HasValue).Select(s => s.Performance.Value).ToList();
            bool any = performances != null && performances.Count > 0;
            double average = any ? performances.Average() : 0;
            switch (parameter as string)
            {
                case "visible":
                    return any;
                case "text":
                    return Strategy.FormatPercent(average);
                default:
                    return average < 0 ? Utils.DalsariaRed : Utils.DalsariaGreen;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
