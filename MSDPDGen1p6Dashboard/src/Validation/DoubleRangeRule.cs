/*
 * Range rule for double values that parses input with whatever culture it is given.
 */
using System;
using System.Windows.Controls;
using System.Globalization;

namespace MSDPDGen1p6Dashboard.Validation
{
    public class DoubleRangeRule : RangeRule<Double>
    {
        #region Constructors and Interface

        public DoubleRangeRule()
            : base()
        { }

        public DoubleRangeRule(Double min, Double max)
            : base(min, max)
        { }

        public override double Parse(object value, CultureInfo cultureInfo)
        {
            return Convert.ToDouble(value, cultureInfo);
        }

        #endregion
    }
}
