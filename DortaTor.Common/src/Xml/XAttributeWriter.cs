/*
 * Sets XML element attributes from converted values or strings. Overloads that take a default skip
 * writing when the value equals it, leaving any existing attribute as it was.
 */
using System;

namespace DortaTor.Common.Xml {
	using System.Xml.Linq;

	public static class XAttributeWriter {
		public static void WriteAttribute<T>(XElement element, XName name, T value, T defaultValue, Converter<T, string> converter) {
			// If value is non-default
			// Write value.
			if (! object.Equals(value, defaultValue) ) {
				element.SetAttributeValue(name, converter(value));
			}
		}

		public static void WriteAttribute<T>(XElement element, XName name, T value, Converter<T, string> converter) {
			element.SetAttributeValue(name, converter(value));
		}

		public static void WriteString(XElement element, XName name, string value, string defaultValue) {
			// If value is non-default
			// Write value.
			if (! string.Equals(value, defaultValue) ) {
				element.SetAttributeValue(name, value);
			}
		}

		public static void WriteString(XElement element, XName name, string value) {
			element.SetAttributeValue(name, value);
		}
	}
}
