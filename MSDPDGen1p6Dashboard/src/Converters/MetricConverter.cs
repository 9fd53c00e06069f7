/*
 * Scales a number by a power of ten given as the converter parameter and undoes the scaling on the
 * way back. Both the value and the parameter are parsed with the invariant culture.
 */
using System;
using System.Windows.Data;
using System.Globalization;

namespace MSDPDGen1p6Dashboard.Converters
{
    public class MetricConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            try
            {
                double valueToFormat = System.Convert.ToDouble(value, CultureInfo.InvariantCulture);
                // The exponent is truncated toward zero, so 3.7 acts as 3 and -2.5 as -2. For
                // example, value 1.5 with parameter 3 gives 1500.
                double power = Math.Truncate(System.Convert.ToDouble(parameter, CultureInfo.InvariantCulture));
                return valueToFormat * Math.Pow(10, power);
            }
            catch
            {
                // Any conversion failure displays 0, boxed as an int rather than a double.
                return 0;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            try
            {
                double formattedValue = System.Convert.ToDouble(value, CultureInfo.InvariantCulture);
                double power = Math.Truncate(System.Convert.ToDouble(parameter, CultureInfo.InvariantCulture));
                return formattedValue / Math.Pow(10, power);
            }
            catch
            {
                // On a parse failure the binding gets UnsetValue rather than an invented number.
                return System.Windows.DependencyProperty.UnsetValue;
            }
        }
    }
}
