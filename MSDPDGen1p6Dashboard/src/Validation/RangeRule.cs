/*
 * Generic inclusive range validation for WPF bindings that can also be stored in XML as Min and
 * Max attributes. A subclass supplies only Parse, which turns input into T. Validate compares the
 * parsed value against both bounds, and ReadXml reuses Parse to read the bounds back.
 */
using System;
using System.Windows.Controls;
using System.Globalization;
using System.Xml.Serialization;
using System.Xml.Schema;
using System.Xml;

namespace MSDPDGen1p6Dashboard.Validation
{
    public abstract class RangeRule<T> : ValidationRule, IXmlSerializable where T : IComparable<T>
    {
        #region Private member data

        private T _min;
        private T _max;

        #endregion

        #region Constructors and Interface

        /// <summary>
        /// Without arguments both bounds are default(T), so for numeric types only zero passes
        /// until Min and Max are set.
        /// </summary>
        protected RangeRule()
            : this(default(T), default(T))
        { }

        protected RangeRule(T min, T max)
        {
            _min = min;
            _max = max;
        }

        public abstract T Parse(object value, CultureInfo cultureInfo);

        #endregion

        #region Properties

        public T Min { get { return _min; } set { _min = value; } }
        public T Max { get { return _max; } set { _max = value; } }
        #endregion

        #region IXmlSerializable Members

        /// <summary>
        /// Sealed, so subclasses can change the parsing but not the check. Both ends are inclusive:
        /// with [1, 10], the values 1 and 10 pass and 10.5 fails with the range message. Any
        /// exception from Parse yields the format message instead.
        /// </summary>
        public sealed override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            try
            {
                T parsedValue = this.Parse(value, cultureInfo);
                if (parsedValue.CompareTo(_min) >= 0
                    && parsedValue.CompareTo(_max) <= 0)
                {
                    return ValidationResult.ValidResult;
                }
                else
                {
                    return new ValidationResult(false, string.Format(@"Value ""{0}"" is not in correct range [{1}, {2}].", value, _min, _max));
                }
            }
            catch
            {
                return new ValidationResult(false, string.Format(@"Value ""{0}"" is in an incorrect format.", value));
            }
        }

        XmlSchema IXmlSerializable.GetSchema()
        {
            return null;
        }

        /// <summary>
        /// Expects Min and Max as the element's first two attributes, in that order, and parses
        /// them with a null culture. Skip then moves past the whole element, which XmlSerializer
        /// needs so that reading continues after it.
        /// </summary>
        void IXmlSerializable.ReadXml(XmlReader reader)
        {
            if (reader.MoveToFirstAttribute())
            {
                _min = Parse(reader.ReadContentAsString(), null);
                reader.MoveToNextAttribute();
                _max = Parse(reader.ReadContentAsString(), null);
            }
            reader.Skip();
        }

        /// <summary>
        /// Bounds are written with T's own ToString, which formats doubles in the current culture.
        /// </summary>
        void IXmlSerializable.WriteXml(XmlWriter writer)
        {
            writer.WriteAttributeString("Min", _min.ToString());
            writer.WriteAttributeString("Max", _max.ToString());
        }

        #endregion
    }
}
