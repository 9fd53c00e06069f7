/*
 * Reads XML element attributes, either converting their text to a type or returning it as a
 * string. Overloads that take a default return it when the attribute is absent; the others throw
 * ArgumentException naming the element and attribute.
 */
using System;

namespace DortaTor.Common.Xml {
	using System.Xml.Linq;

	public static class XAttributeReader {
		/// <summary>
		/// The converter runs only when the attribute exists, so the default is returned
		/// unconverted and unchecked.
		/// </summary>
		public static T ReadAttribute<T>(XElement element, XName name, Converter<string, T> converter, T defaultValue) {
			XAttribute a = element.Attribute(name);

			// If element doesn't exist, use the default value.
			if (a == null) {
				return defaultValue;
			}

			// Read otherwise.
			return converter(a.Value);
		}

		public static T ReadAttribute<T>(XElement element, XName name, Converter<string, T> converter) {
			XAttribute a = element.Attribute(name);

			if (a != null) {
				return converter(a.Value);
			}

			throw new ArgumentException(
				string.Format(
				"\"{0}\" element does not contain attribute \"{1}\".",
				element,
				name));
		}

		public static string ReadString(XElement element, XName name, string defaultValue) {
			XAttribute a = element.Attribute(name);

			if (a == null) {
				return defaultValue;
			}

			return a.Value;
		}

		public static string ReadString(XElement element, XName name) {
			XAttribute a = element.Attribute(name);

			if (a != null) {
				return a.Value;
			}

			throw new ArgumentException(
				string.Format(
				"\"{0}\" element does not contain attribute \"{1}\".",
				element,
				name));
		}
	}
}
