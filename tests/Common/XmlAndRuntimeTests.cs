/*
 * Covers building objects from XML elements, reading and writing attributes with defaults, listing
 * an assembly's types that implement an interface, and looking up installed runtime versions in
 * the registry. XActivator builds the type that the element's name, Assembly file and Namespace
 * attributes identify. The attribute helpers omit a value that equals its default and fall back to
 * the default when the attribute is absent.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using DortaTor.Common;
using DortaTor.Common.BitFields;
using DortaTor.Common.Xml;
using Microsoft.Win32;
using Xunit;

namespace DortaTor.Common.Tests
{
    /// <summary>
    /// A type that XActivator builds from its element.
    /// </summary>
    public class Widget
    {
        /// <summary>
        /// Size falls back to 1 when the element has no Size attribute.
        /// </summary>
        public Widget(XElement element)
        {
            Size = XAttributeReader.ReadAttribute(element, "Size", int.Parse, 1);
        }

        public int Size { get; private set; }
    }

    public class XmlAndRuntimeTests
    {
        #region Helpers
        private static XElement WidgetElement(string size)
        {
            XElement element = new XElement("Widget");
            XAttributeWriter.WriteString(element, "Assembly", typeof(Widget).Assembly.Location);
            XAttributeWriter.WriteString(element, "Namespace", typeof(Widget).Namespace);
            // Size is written only when it differs from the default 1, so WidgetElement("1")
            // produces no Size attribute.
            XAttributeWriter.WriteAttribute(element, "Size", int.Parse(size), 1, v => v.ToString());
            return element;
        }
        #endregion

        [Fact]
        public void ActivatorLoadsTypesFromTheirAssemblyFile()
        {
            Widget widget = XActivator.CreateInstance<Widget>(WidgetElement("3"), WidgetElement("3"));
            Assert.Equal(3, widget.Size);

            // The second widget has size 1, so its element lacks Size and Widget's own default has
            // to supply the value; the results keep element order, 5 then 1.
            XElement list = new XElement("Widgets", WidgetElement("5"), WidgetElement("1"));
            Assert.Null(list.Elements().Last().Attribute("Size"));
            Assert.Equal(new[] { 5, 1 }, XActivator.CreateInstanceList<Widget>(list).Select(w => w.Size));

            XElement noAssembly = new XElement("Widget", new XAttribute("Namespace", "DortaTor.Common.Tests"));
            XElement noNamespace = new XElement("Widget", new XAttribute("Assembly", typeof(Widget).Assembly.Location));
            XElement unknown = WidgetElement("2");
            // Renaming the element makes it name a type the namespace does not hold, reported as
            // InvalidOperationException, whereas a missing Assembly or Namespace attribute gives
            // ArgumentNullException.
            unknown.Name = "Gadget";
            Assert.Throws<ArgumentNullException>(() => XActivator.CreateInstance<Widget>(noAssembly));
            Assert.Throws<ArgumentNullException>(() => XActivator.CreateInstance<Widget>(noNamespace));
            Assert.Throws<InvalidOperationException>(() => XActivator.CreateInstance<Widget>(unknown));
        }

        [Fact]
        public void AttributeReaderAndWriterHonourDefaults()
        {
            XElement element = new XElement("Item");
            // The value equals the given default, so no Label attribute is written; Count has no
            // default and is always written.
            XAttributeWriter.WriteString(element, "Label", "none", "none");
            XAttributeWriter.WriteAttribute(element, "Count", 4, v => v.ToString());
            Assert.Null(element.Attribute("Label"));

            Assert.Equal(4, XAttributeReader.ReadAttribute(element, "Count", int.Parse));
            Assert.Equal("4", XAttributeReader.ReadString(element, "Count"));
            // A missing attribute returns the default when one is passed and throws
            // ArgumentException when none is, for both plain string reads and parsed reads.
            Assert.Equal("none", XAttributeReader.ReadString(element, "Label", "none"));
            Assert.Throws<ArgumentException>(() => XAttributeReader.ReadString(element, "Label"));
            Assert.Throws<ArgumentException>(() => XAttributeReader.ReadAttribute(element, "Label", int.Parse));
        }

        [Fact]
        public void TypeFinderListsConcreteDerivedTypes()
        {
            Type[] types = TypeFinder.GetDerivedTypes(typeof(CompositeBitField).Assembly, typeof(IValueField<BitVector>));

            Assert.Contains(typeof(CompositeBitField), types);
            Assert.Contains(typeof(PhysicalRegister), types);
            Assert.Contains(typeof(LogicalRegister), types);
            Assert.DoesNotContain(typeof(BitVector), types);
        }

        [Fact]
        public void RuntimeVersionsComeFromTheRegistry()
        {
            // Creates the keys that the lookup reads under HKEY_LOCAL_MACHINE, which needs rights
            // to create keys there; they are not removed afterwards. v1.1.4322 has no Version
            // value, while v2.0.50727 has one plus a service-pack DWord.
            using (RegistryKey ndp = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\Microsoft\NET Framework Setup\NDP"))
            {
                ndp.CreateSubKey("v1.1.4322").Close();
                ndp.CreateSubKey("v4").Close();
                ndp.CreateSubKey("CDF").Close();
                using (RegistryKey v2 = ndp.CreateSubKey("v2.0.50727"))
                {
                    v2.SetValue("Version", "2.0.50727.4927");
                    v2.SetValue("SP", 2, RegistryValueKind.DWord);
                }
            }

            Version[] versions = RuntimeInteraction.GetRuntimeVersions();
            // Without a Version value the version is taken from the key name, giving 1.1.4322;
            // with one, the full value 2.0.50727.4927 is reported.
            Assert.Contains(new Version(1, 1, 4322), versions);
            Assert.Contains(new Version(2, 0, 50727, 4927), versions);

            Assert.True(RuntimeInteraction.CheckForRuntime(1, 1));
            // The third argument is compared with the SP value: SP 2 satisfies a minimum of 2 and
            // fails a minimum of 3.
            Assert.True(RuntimeInteraction.CheckForRuntime(2, 0, 2));
            Assert.False(RuntimeInteraction.CheckForRuntime(2, 0, 3));
            Assert.False(RuntimeInteraction.CheckForRuntime(9, 9));
        }
    }
}
