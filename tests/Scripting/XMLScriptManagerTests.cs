/*
 * Defines a small scriptable object tree and checks XMLScriptManager's XML command protocol
 * against it. Calculator is registered under the name Calc and exposes its Memory through
 * ScriptItems, so the nested methods are addressed as Calc.Memory.Store and Calc.Memory.Recall.
 * Helpers build command documents, run them through ProcessCommand and parse the response. The
 * tests check the ID? and CONFIG? replies, successful calls with scalar, array and void results,
 * and the status code each kind of bad command produces.
 */
using System;
using System.Xml;
using RALDAREN.Scripting;
using Xunit;

namespace RALDAREN.Scripting.Tests
{
    /// <summary>
    /// A scriptable object with a nested one, as an application would register it.
    /// </summary>
    public class Calculator : IScriptable, IScriptableProvider
    {
        #region Scriptable Members
        private Memory _memory = new Memory();

        public string Name { get; set; } = "Calc";
        public string Description { get; set; } = "Adds numbers.";
        /// <summary>
        /// A new array is built on each call, but it always holds the same Memory instance, so text
        /// stored through one call is seen by a later Recall.
        /// </summary>
        public IScriptable[] ScriptItems { get { return new IScriptable[] { _memory }; } }

        [Scriptable(Description = "Adds two integers.")]
        public int Add(int a, int b) { return a + b; }

        /// <summary>
        /// The attribute's Name replaces the method name, so this method is called as Calc.Double.
        /// </summary>
        [Scriptable(Name = "Double")]
        public int[] DoubleAll(int[] values) { return Array.ConvertAll(values, v => v * 2); }

        /// <summary>
        /// Always throws, to show how an exception from the called method is reported.
        /// </summary>
        [Scriptable]
        public void Fail() { throw new InvalidOperationException("broken"); }

        /// <summary>
        /// Takes unsigned values so that a value above int.MaxValue, such as 4294967295, can be
        /// passed through.
        /// </summary>
        [Scriptable]
        public uint[] Unsigned(uint[] values) { return values; }
        #endregion
    }

    public class Memory : IScriptable
    {
        #region Scriptable Members
        /// <summary>
        /// Starts empty, so Recall before any Store returns just the prefix.
        /// </summary>
        private string _text = "";

        public string Name { get; set; } = "Memory";
        public string Description { get; set; } = "Keeps a string.";

        [Scriptable]
        public string Recall(string prefix) { return prefix + _text; }

        [Scriptable]
        public void Store(string text) { _text = text; }
        #endregion
    }

    public class XMLScriptManagerTests
    {
        #region Helpers
        /// <summary>
        /// Also used by the TCP tests; the Bench name and the 1.2 version are what ID? reports.
        /// </summary>
        internal static XMLScriptManager CreateManager()
        {
            ScriptConfig config = new ScriptConfig("Bench", "Test bench", "1.2");
            config.AddObject(new Calculator());
            return new XMLScriptManager(config);
        }

        /// <summary>
        /// Each argument becomes an arg element, in order: Call("Calc.Add", "2", "40") gives
        /// &lt;command
        /// name="Calc.Add"&gt;&lt;args&gt;&lt;arg&gt;2&lt;/arg&gt;&lt;arg&gt;40&lt;/arg&gt;&lt;/args&gt;&lt;/command&gt;.
        /// </summary>
        internal static string Call(string name, params string[] args)
        {
            string xml = "<command name=\"" + name + "\"><args>";
            foreach (string arg in args)
            {
                xml += "<arg>" + arg + "</arg>";
            }
            return xml + "</args></command>";
        }

        private static XmlElement Run(XMLScriptManager manager, string command)
        {
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(manager.ProcessCommand(command));
            return doc.DocumentElement;
        }

        /// <summary>
        /// Reads the code attribute of the status element, which is 0 on success.
        /// </summary>
        private static string Code(XmlElement response)
        {
            return response["status"].GetAttribute("code");
        }
        #endregion

        [Fact]
        public void IdAndConfigDescribeTheRegisteredObjects()
        {
            XMLScriptManager manager = CreateManager();

            XmlElement id = Run(manager, "ID?");
            Assert.Equal("Bench", id["id"].GetAttribute("name"));
            Assert.Equal("1.2", id["id"].GetAttribute("version"));

            XmlElement config = Run(manager, "CONFIG?")["config"];
            XmlElement calc = (XmlElement)config.SelectSingleNode("objects/object[@name='Calc']");
            // Memory appears nested under Calc's own objects element because it comes from
            // ScriptItems.
            Assert.NotNull(calc.SelectSingleNode("objects/object[@name='Memory']"));
            XmlElement add = (XmlElement)calc.SelectSingleNode("methods/method[@name='Add']");
            Assert.Equal("Adds two integers.", add.GetAttribute("description"));
            // Argument names come from the C# parameter names.
            Assert.Equal("int", ((XmlElement)add.SelectSingleNode("args/arg[@name='b']")).GetAttribute("type"));
            Assert.Equal("int[]", ((XmlElement)calc.SelectSingleNode("methods/method[@name='Double']/retvals/retval")).GetAttribute("type"));
        }

        [Fact]
        public void CallsScalarArrayAndNestedMethods()
        {
            XMLScriptManager manager = CreateManager();

            XmlElement sum = Run(manager, Call("Calc.Add", "2", "40"));
            Assert.Equal("0", Code(sum));
            Assert.Equal("Calc.Add", sum.GetAttribute("name"));
            Assert.Equal("42", sum["retvals"]["retval"].InnerText);

            // Array arguments are comma-separated text; spaces after commas are accepted, and the
            // result is joined without spaces.
            Assert.Equal("2,-4,6", Run(manager, Call("Calc.Double", "1, -2,3"))["retvals"]["retval"].InnerText);
            Assert.Equal("1,4294967295", Run(manager, Call("Calc.Unsigned", "1,4294967295"))["retvals"]["retval"].InnerText);

            XmlElement stored = Run(manager, Call("Calc.Memory.Store", "kept"));
            Assert.Equal("0", Code(stored));
            // A void method answers with an empty retvals element.
            Assert.Empty(stored["retvals"].ChildNodes);
            Assert.Equal("I kept", Run(manager, Call("Calc.Memory.Recall", "I "))["retvals"]["retval"].InnerText);
        }

        /// <summary>
        /// Cases in order: unclosed XML, wrong root element, missing name, missing args, unknown
        /// object, unknown method, one argument for two, text where an int is expected, a value
        /// past the int limit of 2147483647, an exception from the method, and an unknown plain
        /// command.
        /// </summary>
        [Theory]
        [InlineData("<command name=\"Calc.Add\"><args>", ScriptExceptionCode.Format)]
        [InlineData("<request name=\"Calc.Add\"><args/></request>", ScriptExceptionCode.Format)]
        [InlineData("<command><args/></command>", ScriptExceptionCode.Format)]
        [InlineData("<command name=\"Calc.Add\"/>", ScriptExceptionCode.Format)]
        [InlineData("<command name=\"Nope.Add\"><args/></command>", ScriptExceptionCode.Object)]
        [InlineData("<command name=\"Calc.Subtract\"><args/></command>", ScriptExceptionCode.Method)]
        [InlineData("<command name=\"Calc.Add\"><args><arg>1</arg></args></command>", ScriptExceptionCode.ParameterCount)]
        [InlineData("<command name=\"Calc.Add\"><args><arg>1</arg><arg>two</arg></args></command>", ScriptExceptionCode.Format)]
        [InlineData("<command name=\"Calc.Add\"><args><arg>1</arg><arg>99999999999</arg></args></command>", ScriptExceptionCode.Overflow)]
        [InlineData("<command name=\"Calc.Fail\"><args/></command>", ScriptExceptionCode.Inner)]
        [InlineData("ID", ScriptExceptionCode.Unknown)]
        public void FailuresAnswerWithTheirStatusCode(string command, ScriptExceptionCode code)
        {
            XmlElement response = Run(CreateManager(), command);

            // Compares against the enum's integer value, as text, which is how the code attribute
            // is expected to be written.
            Assert.Equal(((int)code).ToString(), Code(response));
            Assert.NotEqual("", response["status"].GetAttribute("description"));
            // Even failures carry an empty retvals element.
            Assert.Empty(response["retvals"].ChildNodes);
        }
    }
}
