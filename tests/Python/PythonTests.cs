/*
 * Tests the Python hosting layer against each Python build registered on the machine: listing
 * interpreters, importing, calling and reloading modules, converting values and collections,
 * passing NumPy arrays both ways, and turning Python errors into exceptions. The static
 * constructor writes registry keys that point the 2.4 and 2.6 install paths and the
 * DortaTor\Common path at the test output folder, before any test reads them. Every test starts
 * its interpreter through Start, which requires NumPy to initialise, and closes it at the end. All
 * cases run in one non-parallel collection, in the order that AdithonLastOrderer sets.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using Microsoft.Win32;
using RALDAREN.Scripting.Python;
using Xunit;
using Xunit.Abstractions;
using Xunit.Sdk;

namespace RALDAREN.Scripting.Tests
{
    /// <summary>
    /// Tests in this collection do not run in parallel with other collections, so no other test
    /// runs while an interpreter is in use.
    /// </summary>
    [CollectionDefinition("Python", DisableParallelization = true)]
    public class PythonCollection
    {
    }

    /// <summary>
    /// Runs the cases in the order of their names, ADIthon's last, so that the array cases of the
    /// other builds come first. Listing the interpreters loads ADIthon's array helper first, and
    /// once ADIthon has imported NumPy it would hide a call of another build's helper that lands in
    /// ADIthon's copy.
    /// </summary>
    public class AdithonLastOrderer : ITestCaseOrderer
    {
        public IEnumerable<TTestCase> OrderTestCases<TTestCase>(IEnumerable<TTestCase> testCases) where TTestCase : ITestCase
        {
            // false sorts before true, so cases whose display name contains that build name go
            // last; the rest follow ordinal display-name order, for example the Python 2.4 array
            // case before the Python 2.6 one.
            return testCases.OrderBy(c => c.DisplayName.Contains("ADIthon")).ThenBy(c => c.DisplayName, StringComparer.Ordinal);
        }
    }

    /// <summary>
    /// A C# value that travels to Python as two floats.
    /// </summary>
    public class Point : IPyConvertible
    {
        #region IPyConvertible Members
        public double X { get; set; }
        public double Y { get; set; }

        /// <summary>
        /// The number of tuple items this value takes up, X then Y.
        /// </summary>
        public int TupleLength { get { return 2; } }

        public PyTuple ToPyTuple(PythonInterpreter interpreter)
        {
            return interpreter.CreatePyTuple(interpreter.CreatePyFloat(X), interpreter.CreatePyFloat(Y));
        }

        public void FromPyTuple(PythonInterpreter interpreter, PyTuple py_tuple)
        {
            // Fills X and Y from the first two items of the returned tuple; in
            // ModulesImportCallAndReload these are shift's x + d and y + d.
            X = ((PyFloat)py_tuple[0]).ToDouble();
            Y = ((PyFloat)py_tuple[1]).ToDouble();
        }
        #endregion
    }

    /// <summary>
    /// Runs the Python builds on the stand-ins in stubs/Python, which the registry values written
    /// here point the interpreters at.
    /// </summary>
    [Collection("Python")]
    [TestCaseOrderer("RALDAREN.Scripting.Tests.AdithonLastOrderer", "Tests")]
    public class PythonTests
    {
        #region Helpers
        private static readonly string _dir = Path.GetDirectoryName(typeof(PythonTests).Assembly.Location);

        static PythonTests()
        {
            // Both version keys get the test folder as their default InstallPath value, so each of
            // these builds loads from that folder.
            foreach (string version in new[] { "2.4", "2.6" })
            {
                using (RegistryKey key = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\Python\PythonCore\" + version + @"\InstallPath"))
                {
                    key.SetValue("", _dir);
                }
            }
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\DortaTor\Common"))
            {
                key.SetValue("Path", _dir);
            }
        }

        private static PythonInterpreter Start(string name)
        {
            // Single throws if no interpreter, or more than one, has that name; Initialize must
            // succeed with NumPy, which the array cases and the numpy imports need.
            PythonInterpreter interpreter = PythonManager.Interpreters.Single(i => i.Name == name);
            Assert.True(interpreter.Initialize(PythonInterpreter.PackageOptions.NumPy));
            return interpreter;
        }

        private static string WriteModule(string name, string source)
        {
            // A new folder for each module keeps the files of different tests and builds apart;
            // the module name is the file name without .py.
            string folder = Path.Combine(Path.GetTempPath(), "pymod-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            string file = Path.Combine(folder, name + ".py");
            File.WriteAllText(file, source);
            return file;
        }
        #endregion

        [Fact]
        public void InterpretersListEachInstalledBuild()
        {
            // Builds are listed in this order, and the third is expected to report the ADIthon
            // build type.
            Assert.Equal(new[] { "Python 2.4", "Python 2.6", "ADIthon 2.6" }, PythonManager.Interpreters.Select(i => i.Name));
            Assert.All(PythonManager.Interpreters, i => Assert.StartsWith("3.11", i.Version));
            Assert.Equal(PythonInterpreter.InterpreterBuildType.ADIthon, PythonManager.Interpreters[2].BuildType);
        }

        [Theory]
        [InlineData("Python 2.4")]
        [InlineData("Python 2.6")]
        [InlineData("ADIthon 2.6")]
        public void ModulesImportCallAndReload(string build)
        {
            PythonInterpreter python = Start(build);
            // PyRun_SimpleString returns 0 when the code ran without error; importing numpy first
            // confirms that NumPy is available in this build.
            Assert.Equal(0, python.PyRun_SimpleString("import numpy\nscale_base = 3"));

            // The module name carries the build, for example "shapesPython24", so each build
            // imports a file with a name of its own.
            string name = "shapes" + build.Replace(" ", "").Replace(".", "");
            string file = WriteModule(name, "import math\n\ndef scale(x, factor):\n    \"Multiplies.\"\n    return x * factor\n\ndef shift(x, y, d):\n    return (x + d, y + d)\n");
            PyModule module = python.ImportPyModule(file);
            Assert.True(module.Imported);
            Assert.Equal(name, module.Name);
            // Only functions defined in the module are listed; the imported math module is not a
            // method, and GetMethod returns null for it.
            Assert.Equal(new[] { "scale", "shift" }, module.Methods.Cast<PyMethod>().Select(m => m.Name).OrderBy(n => n));

            PyMethod scale = module.GetMethod("scale");
            Assert.Equal("scale", scale.Name);
            Assert.Equal("Multiplies.", scale.Doc);
            Assert.Equal("scale ( x, factor )", scale.Declaration);
            Assert.Null(module.GetMethod("math"));
            // Arguments go in as one tuple and results come back as a tuple; 6 * 7 gives 42 in
            // item 0.
            PyTuple result = scale.Invoke(python.CreatePyTuple(python.CreatePyInt(6), python.CreatePyInt(7)));
            Assert.Equal(42, ((PyInt)result[0]).ToInt32());

            Point point = new Point { X = 1.5, Y = -2 };
            Point moved = new Point();
            // Each IPyConvertible spreads into arguments: Point gives x = 1.5 and y = -2,
            // PyFloatValue gives d = 0.5, so shift returns (2.0, -1.5), which FromPyTuple writes
            // into moved.
            module.GetMethod("shift").Invoke(new ArrayList { point, new PyFloatValue(0.5) }, new ArrayList { moved });
            Assert.Equal(2.0, moved.X);
            Assert.Equal(-1.5, moved.Y);

            File.WriteAllText(file, "def scale(x, factor):\n    return x * factor + 1000\n");
            // Reload reruns the rewritten file, and GetMethod then returns the new scale, so the
            // result is 6 * 7 + 1000 = 1042.
            Assert.True(module.Reload());
            Assert.Equal(1042, ((PyInt)module.GetMethod("scale").Invoke(python.CreatePyTuple(python.CreatePyInt(6), python.CreatePyInt(7)))[0]).ToInt32());
            Assert.Contains("scale", module.Methods.Cast<PyMethod>().Select(m => m.Name));

            python.Close();
        }

        [Fact]
        public void ValuesAndCollectionsKeepTheirContents()
        {
            PythonInterpreter python = Start("Python 2.6");
            Assert.Equal(-7, python.CreatePyInt(-7).ToInt32());
            Assert.Equal(2.25, python.CreatePyFloat(2.25).ToDouble());
            Assert.Equal("volts", python.CreatePyString("volts").ToString());

            PyTuple tuple = python.CreatePyTuple(python.CreatePyInt(1), python.CreatePyString("two"), python.CreatePyFloat(3.5));
            Assert.Equal(3, tuple.Count);
            Assert.Equal("two", tuple[1].ToString());
            // The slice takes items 1 up to but not including 3, which is ("two", 3.5); tuples
            // cannot be changed, so assigning to a slice throws PyException.
            PySequence tail = tuple[1, 3];
            Assert.Equal(2, tail.Count);
            Assert.Equal(3.5, ((PyFloat)tail[1]).ToDouble());
            Assert.Throws<PyException>(() => tuple[0, 1] = tail);
            // A borrowed item placed in another tuple gets references of its own.
            PyObject two = (PyObject)tuple[1];
            // Reads the object's reference count, the first field of a CPython object header.
            long refs = Marshal.ReadIntPtr(two.Ptr).ToInt64();
            PyTuple pair = python.CreatePyTuple(two, two);
            Assert.Equal(refs + 2, Marshal.ReadIntPtr(two.Ptr).ToInt64());
            pair.Dispose();

            // Traced: [3, 1, 2]; Insert gives [9, 3, 1, 2]; Add returns the new item's index, 4,
            // for [9, 3, 1, 2, 5]. Contains compares values, so a freshly created 1 matches.
            PyList list = python.CreatePyList(python.CreatePyInt(3), python.CreatePyInt(1), python.CreatePyInt(2));
            Assert.Equal(3, ((PyInt)list[0]).ToInt32());
            Assert.Equal(new[] { 1, 2 }, Ints(list[1, 3]));
            list.Insert(0, python.CreatePyInt(9));
            Assert.Equal(4, list.Add(python.CreatePyInt(5)));
            Assert.True(list.Contains(python.CreatePyInt(1)));
            Assert.False(list.Contains(python.CreatePyInt(7)));
            // Removing an absent item leaves no Python error pending.
            list.Remove(python.CreatePyInt(7));
            Assert.Equal(0, python.PyRun_SimpleString("pass"));
            // Removing 3 leaves [9, 1, 2, 5]; Sort gives [1, 2, 5, 9], Reverse [9, 5, 2, 1], and
            // RemoveAt(1) [9, 2, 1], so the next Add returns index 3.
            list.Remove(python.CreatePyInt(3));
            Assert.Equal(new[] { 9, 1, 2, 5 }, Ints(list));
            list.Sort();
            Assert.Equal(new[] { 1, 2, 5, 9 }, Ints(list));
            list.Reverse();
            list.RemoveAt(1);
            Assert.Equal(new[] { 9, 2, 1 }, Ints(list.ToTuple()));
            Assert.Equal(3, list.Add(python.CreatePyInt(9)));
            // A failed set still takes the value's reference.
            PyString spare = python.CreatePyString("spare");
            Assert.Throws<PyAPIException>(() => list[10] = spare);
            Assert.False(spare.IsNewRef);
            // Clear empties the list that other holders see too.
            PyTuple holder = python.CreatePyTuple(list);
            list.Clear();
            Assert.Equal(0, list.Count);
            Assert.Equal(0, ((PyList)holder[0]).Count);

            PyDict dict = python.CreatePyDict();
            // String keys and PyString keys reach the same entries, and a missing key reads as
            // null rather than throwing.
            dict["a"] = python.CreatePyInt(1);
            dict.Add("b", python.CreatePyInt(2));
            dict[python.CreatePyString("c")] = python.CreatePyFloat(0.5);
            Assert.Equal(3, dict.Count);
            Assert.Equal(2, ((PyInt)dict["b"]).ToInt32());
            Assert.Null(dict["z"]);
            Assert.True(dict.Contains(python.CreatePyString("a")));
            // Keys comes back as a PyList, and enumerating the dict yields DictionaryEntry items;
            // key order is not relied on, hence the sorting.
            Assert.Equal(new[] { "a", "b", "c" }, ((PyList)dict.Keys).Cast<object>().Select(k => k.ToString()).OrderBy(k => k));
            Assert.Equal(3, dict.Values.Count);
            Assert.Equal(new[] { "a", "b", "c" }, dict.Cast<DictionaryEntry>().Select(e => e.Key.ToString()).OrderBy(k => k));
            dict.Remove("a");
            dict.Remove((object)python.CreatePyString("c"));
            Assert.False(dict.Contains(python.CreatePyString("a")));
            Assert.Equal(1, dict.Count);
            dict.Clear();
            Assert.Equal(0, dict.Count);

            python.Close();
        }

        [Theory]
        [InlineData("Python 2.4")]
        [InlineData("Python 2.6")]
        [InlineData("ADIthon 2.6")]
        public void ArraysRoundTripThroughNumPy(string build)
        {
            PythonInterpreter python = Start(build);
            // Each CheckArray confirms element type, length and contents; the extreme values check
            // that each element type keeps its full range on the round trip.
            CheckArray(python.CreatePyArray('a', 'b', 'Z'), new[] { 'a', 'b', 'Z' });
            CheckArray(python.CreatePyArray(0.5, -1e300), new[] { 0.5, -1e300 });
            CheckArray(python.CreatePyArray(1.5f, -2f), new[] { 1.5f, -2f });
            CheckArray(python.CreatePyArray(int.MinValue, 0, int.MaxValue), new[] { int.MinValue, 0, int.MaxValue });
            CheckArray(python.CreatePyArray((short)-3, short.MaxValue), new[] { (short)-3, short.MaxValue });
            CheckArray(python.CreatePyArray((byte)0, (byte)255), new[] { (byte)0, (byte)255 });
            CheckArray(python.CreatePyArray(uint.MaxValue, 1u), new[] { uint.MaxValue, 1u });
            CheckArray(python.CreatePyArray((ushort)65535, (ushort)2), new[] { (ushort)65535, (ushort)2 });

            PyModule module = python.ImportPyModule(WriteModule("signals" + build.Replace(" ", "").Replace(".", ""), "import numpy\n\ndef ramp(n):\n    return numpy.arange(n) * 0.5\n\ndef counts():\n    return numpy.array([4, -2], dtype=numpy.int32)\n\ndef total(a):\n    return float(a.sum())\n"));
            // ramp(3) is arange(3) * 0.5 = [0.0, 0.5, 1.0] and comes back as a double array;
            // counts returns int32, which maps to int.
            CheckArray((PyArray)module.GetMethod("ramp").Invoke(python.CreatePyTuple(python.CreatePyInt(3)))[0], new[] { 0.0, 0.5, 1.0 });
            CheckArray((PyArray)module.GetMethod("counts").Invoke()[0], new[] { 4, -2 });
            // NumPy code accepts a ushort array: 1 + 2 + 3 sums to 6.0.
            PyTuple sum = module.GetMethod("total").Invoke(python.CreatePyTuple(python.CreatePyArray((ushort)1, (ushort)2, (ushort)3)));
            Assert.Equal(6.0, ((PyFloat)sum[0]).ToDouble());

            python.Close();
        }

        [Fact]
        public void PythonErrorsArriveAsPyAPIException()
        {
            PythonInterpreter python = Start("Python 2.4");
            string file = WriteModule("faults", "def inner(x):\n    return 1 // x\n\ndef outer(x):\n    return inner(x) + 1\n");
            PyModule module = python.ImportPyModule(file);

            // Floor division by zero raises ZeroDivisionError inside inner, which surfaces from
            // Invoke as PyAPIException, with both Python frames in PyStackTrace.
            PyAPIException error = Assert.Throws<PyAPIException>(() => module.GetMethod("outer").Invoke(python.CreatePyTuple(python.CreatePyInt(0))));
            Assert.Contains("ZeroDivisionError", error.Message);
            Assert.Contains("\"outer\" at line #5", error.Message);
            Assert.Contains("Function \"inner\" in " + file + ", line #2", error.PyStackTrace);
            Assert.Contains("Function \"outer\" in " + file + ", line #5", error.PyStackTrace);
            // The interpreter stays usable after the error: outer(1) is 1 // 1 + 1 = 2.
            Assert.Equal(2, ((PyInt)module.GetMethod("outer").Invoke(python.CreatePyTuple(python.CreatePyInt(1)))[0]).ToInt32());

            // A file that does not compile fails at import, with SyntaxError in the message.
            PyAPIException syntax = Assert.Throws<PyAPIException>(() => python.ImportPyModule(WriteModule("broken", "def f(:\n")));
            Assert.Contains("SyntaxError", syntax.Message);

            python.Close();
        }

        #region Checks
        /// <summary>
        /// Turns a sequence of Python ints into a C# array for comparison; Cast throws if an item
        /// is not a PyInt.
        /// </summary>
        private static int[] Ints(IEnumerable sequence)
        {
            return sequence.Cast<PyInt>().Select(i => i.ToInt32()).ToArray();
        }

        private static void CheckArray<T>(PyArray array, T[] values)
        {
            // The element type must match T exactly, so the result of ToArray can be cast to T[].
            Assert.Equal(typeof(T), array.ElementType);
            Assert.Equal(values.Length, array.Length);
            Assert.Equal(values, (T[])array.ToArray());
        }
        #endregion
    }

    /// <summary>
    /// A single float argument.
    /// </summary>
    public class PyFloatValue : IPyConvertible
    {
        #region IPyConvertible Members
        private double _value;

        public PyFloatValue(double value)
        {
            _value = value;
        }

        /// <summary>
        /// One float, so it fills a single argument, such as d in the shift call.
        /// </summary>
        public int TupleLength { get { return 1; } }

        public PyTuple ToPyTuple(PythonInterpreter interpreter)
        {
            return interpreter.CreatePyTuple(interpreter.CreatePyFloat(_value));
        }

        public void FromPyTuple(PythonInterpreter interpreter, PyTuple py_tuple)
        {
            // Overwrites the stored value with the first returned item.
            _value = ((PyFloat)py_tuple[0]).ToDouble();
        }
        #endregion
    }
}
