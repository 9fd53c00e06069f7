/*
 * Binding converter that inverts a boolean, given any value whose string form parses as true or
 * false.
 */
using System;
using System.Windows.Data;
using System.Globalization;

namespace MSDPDGen1p6Dashboard.Converters
{
    public class BoolToBoolBar : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            Boolean selection = false;

            try
            {
                // Parsing ignores case, so "True" gives false and "false" gives true. A null value
                // or any other text throws here, the exception is swallowed, and the result stays
                // false.
                selection = !Boolean.Parse(value.ToString());
            }
            catch (Exception)
            {
            }
            
            return selection;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return null;
        }
    }
}
