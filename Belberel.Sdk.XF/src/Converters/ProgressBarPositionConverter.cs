using System;
using System.Globalization;
using Xamarin.Forms;

namespace Belberel.Sdk.XF.Converters
{
    /// <summary>
    /// Turns a playback progress fraction (0..1, clamped) into a position along the bar, whose width
    /// comes in as the converter parameter: 0.25 of a 200-wide bar is 50.
    /// </summary>
    public class ProgressBarPositionConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            double fraction = Math.Clamp(System.Convert.ToDouble(value, culture), 0, 1);
            return fraction * System.Convert.ToDouble(parameter, culture);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            double width = System.Convert.ToDouble(parameter, culture);
            return width > 0 ? Math.Clamp(System.Convert.ToDouble(value, culture) / width, 0, 1) : 0.0;
        }
    }
}
