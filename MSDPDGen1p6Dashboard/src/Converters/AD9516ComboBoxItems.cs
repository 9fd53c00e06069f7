/*
 * Binding converter that turns a selection index into the list of option strings shown by a combo
 * box.
 */
using System;
using System.Collections.Generic;
using System.Windows.Data;

namespace MSDPDGen1p6Dashboard.Converters
{
    public class AD9516ComboBoxItems : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            List<String> valueList = new List<String>();

            try
            {
                // Only index 0 yields options. Any other number, or a value that cannot be
                // converted to an integer, returns an empty list because the exception is
                // swallowed, so the binding does not fail.
                Int32 sel = System.Convert.ToInt32(value);

                if (sel == 0)
                {
                    valueList.Add("737.28");
                    valueList.Add("491.52");
                    valueList.Add("368.64");
                    valueList.Add("245.76");
                    valueList.Add("184.32");
                    valueList.Add("122.88");
                    valueList.Add("92.16");
                    valueList.Add("61.44");
                    valueList.Add("30.72");
                }
            }
            catch (Exception)
            {
            }
            return valueList;
        }

        /// <summary>
        /// One-way only: nothing is mapped back to the source.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return null;
        }
    }
}
