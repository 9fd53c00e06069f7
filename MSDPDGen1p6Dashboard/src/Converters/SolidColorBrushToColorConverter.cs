/*
 * Extracts the Color from a SolidColorBrush for bindings that need a Color rather than a brush.
 * The conversion is one-way.
 */
using System;
using System.Windows.Data;
using System.Windows.Media;

namespace MSDPDGen1p6Dashboard.Converters
{
    public class SolidColorBrushToColorConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            SolidColorBrush brush = value as SolidColorBrush;
            // Null, or any brush that is not a SolidColorBrush, falls back to gray instead of
            // failing.
            if (brush != null)
            {
                return brush.Color;
            }
            else
            {
                return Colors.Gray;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return null;
        }
    }
}
