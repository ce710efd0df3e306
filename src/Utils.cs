using System;
using Xamarin.Forms;

namespace MelreRio
{
    public static class Utils
    {
        public static readonly Color DalsariaGreen = Color.FromHex("#3BC68C");
        public static readonly Color DalsariaRed = Color.FromHex("#E5455B");
        public static readonly Color DalsariaOrange = Color.FromHex("#F5A623");

        /// <summary>
        /// Rounds to the given number of significant digits and writes the result without an
        /// exponent, e.g. 0.000123456 with 4 digits gives "0.0001235" and 123456 gives "123500".
        /// </summary>
        public static string ToSignificantDigits(this double value, int digits)
        {
            if (value == 0 || double.IsNaN(value) || double.IsInfinity(value))
                return value.ToString();
            int decimals = digits - (int)Math.Floor(Math.Log10(Math.Abs(value))) - 1;
            if (decimals < 0)
            {
                double scale = Math.Pow(10, -decimals);
                return (Math.Round(value / scale) * scale).ToString("0");
            }
            decimals = Math.Min(decimals, 15);
            return Math.Round(value, decimals).ToString("0." + new string('#', decimals));
        }
    }
}
