/*
 * Hosts the Python 2.4 runtime behind the library's interpreter abstraction and forwards every C
 * API interface member to the native bindings in PythonApi2p4. The constructor finds the install
 * folder in the registry, preloads python24.dll from it and reads the runtime version; Initialize
 * and Close then bracket the embedded interpreter's lifetime. The factory methods build managed
 * wrappers that keep this instance for their later native calls, while ToPyObject and GetLastError
 * turn raw pointers and pending Python errors back into wrappers and exceptions. Members that take
 * .NET strings copy them into temporary ANSI buffers that are freed right after the native call,
 * and array transfers pin the managed array for the length of the call.
 */
using System;
using System.Runtime.InteropServices;
using System.IO;

using Microsoft.Win32;

namespace RALDAREN.Scripting.Python.Python2p4
{
    /// <summary>
    /// The C API members are implemented explicitly, so they are reachable only through an
    /// interface reference; GetApiInterface hands out this instance for that purpose.
    /// </summary>
    class PythonInterpreter2p4 : PythonInterpreter,
        _ApiInterfaces.IPyImportApi,
        _ApiInterfaces.IPyObjectApi,
        _ApiInterfaces.IPySequenceApi,
        _ApiInterfaces.IPyIntApi,
        _ApiInterfaces.IPyFloatApi,
        _ApiInterfaces.IPyStringApi,
        _ApiInterfaces.IPyTupleApi,
        _ApiInterfaces.IPyListApi,
        _ApiInterfaces.IPyDictApi,
        _ApiInterfaces.IPyMethodApi,
        _ApiInterfaces.IPyModuleApi,
        _ApiInterfaces.IPyArrayApi
    {
        /// <summary>
        /// Assigned only in the constructor; if no install path is found the constructor throws, so
        /// a constructed instance always has a version string set.
        /// </summary>
        private string _version;

        /// <summary>
        /// Every failure during lookup or loading, including the DllNotFoundException raised below
        /// and any failure in the native version call, is rethrown as a PyException that keeps the
        /// original message and inner exception.
        /// </summary>
        internal PythonInterpreter2p4() : base("Python 2.4", InterpreterBuildType.Python)
        {
            try
            {
                // The empty value name reads the key's default value, and the null default makes a
                // missing key or value come back as null instead of throwing, which lets the
                // per-user key be tried next.
                object obj = Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Python\PythonCore\2.4\InstallPath", "", null);
                if (obj == null)
                {
                    obj = Registry.GetValue(@"HKEY_CURRENT_USER\SOFTWARE\Python\PythonCore\2.4\InstallPath", "", null);
                }
                if (obj != null)
                {
                    // If python24.dll is not in the install folder, the preload is skipped and the
                    // version call below still runs, relying on the normal DLL search order to
                    // find the library.
                    string file_name = Path.Combine(obj.ToString(), "python24.dll");
                    if (File.Exists(file_name))
                    {
                        _ApiInterfaces.Kernel32.LoadLibrary(file_name);
                    }
                    // This call runs before Py_Initialize, so the version string is available as
                    // soon as the object exists.
                    _version = PythonApi2p4.Py_GetVersion();
                }
                else throw new DllNotFoundException("Python 2.4 path not found.");
            }
            catch (Exception ex)
            {
                throw new PyException(ex.Message, ex);
            }
        }
        #region Base class
        /// <summary>
        /// The native flag is an int, and any nonzero value counts as initialized.
        /// </summary>
        public override bool IsInitialized { get { return PythonApi2p4.Py_IsInitialized() != 0; } }
        public override string Version { get { return _version; } }

        public override bool Initialize()
        {
            return Initialize(PackageOptions.None);
        }
        /// <summary>
        /// imports is a bit set, so NumPy is detected by masking; callers can combine it with other
        /// PackageOptions flags.
        /// </summary>
        public override bool Initialize(PackageOptions imports)
        {
            PythonApi2p4.Py_Initialize();

            if ((imports & PackageOptions.NumPy) != 0)
            {
                // The NumPy import has to come after Py_Initialize because it needs a running
                // interpreter.
                PythonApi2p4.PyArray_Import();
            }
            // This check runs after both steps, so a Python error left by either one, such as a
            // failed NumPy import, is handled before the initialized state is reported.
            ThrowLastError();

            return IsInitialized;
        }
        public override void Close()
        {
            // A pending error is captured before finalizing, because GetLastError turns Python
            // objects into strings and that needs a live interpreter.
            PyException ex = GetLastError();

            PythonApi2p4.Py_Finalize();

            // The exception is thrown only after Py_Finalize, so the runtime is shut down even
            // when an error was pending.
            if (ex != null) throw ex;
        }
        public override int PyRun_SimpleString(string command)
        {
            // The command is converted to the system ANSI code page, so characters outside it do
            // not survive. The buffer only has to live for the duration of the native call.
            IntPtr sptr = Marshal.StringToHGlobalAnsi(command);
            int result = PythonApi2p4.PyRun_SimpleString(sptr);
            Marshal.FreeHGlobal(sptr);
            // In the C API this is 0 on success and -1 when the code raised an exception.
            return result;
        }
        /// <summary>
        /// file_name goes straight to the PyModule constructor, which performs the import.
        /// </summary>
        public override PyModule ImportPyModule(string file_name)
        {
            return new PyModule(this, file_name);
        }

        /// <summary>
        /// Each factory passes this instance, so the new wrapper routes its later native calls and
        /// reference counting through this interpreter.
        /// </summary>
        public override PyInt CreatePyInt(int value) { return new PyInt(this, value); }
        public override PyFloat CreatePyFloat(double value) { return new PyFloat(this, value); }
        public override PyString CreatePyString(string value) { return new PyString(this, value); }
        public override PyTuple CreatePyTuple(int count) { return new PyTuple(this, count); }
        public override PyTuple CreatePyTuple(params PyObject[] values) { return new PyTuple(this, values); }
        public override PyList CreatePyList() { return new PyList(this); }
        public override PyList CreatePyList(int count) { return new PyList(this, count); }
        public override PyList CreatePyList(params PyObject[] values) { return new PyList(this, values); }
        public override PyDict CreatePyDict() { return new PyDict(this); }

        /// <summary>
        /// The element type of the params array picks the matching PyArray constructor overload,
        /// for example an int[] reaches the int overload.
        /// </summary>
        public override PyArray CreatePyArray(params char[] values) { return new PyArray(this, values); }
        public override PyArray CreatePyArray(params double[] values) { return new PyArray(this, values); }
        public override PyArray CreatePyArray(params float[] values) { return new PyArray(this, values); }
        public override PyArray CreatePyArray(params int[] values) { return new PyArray(this, values); }
        public override PyArray CreatePyArray(params short[] values) { return new PyArray(this, values); }
        public override PyArray CreatePyArray(params byte[] values) { return new PyArray(this, values); }
        public override PyArray CreatePyArray(params uint[] values) { return new PyArray(this, values); }
        public override PyArray CreatePyArray(params ushort[] values) { return new PyArray(this, values); }

        /// <summary>
        /// Returns null when no Python error is pending; otherwise it builds a PyAPIException from
        /// the error and leaves the error indicator cleared.
        /// </summary>
        internal override PyAPIException GetLastError()
        {
            IntPtr i_type = IntPtr.Zero, i_value = IntPtr.Zero, i_traceback = IntPtr.Zero;

            // PyErr_Fetch hands over new references to the type, value and traceback and clears
            // the indicator, so each one is wrapped with new_ref true and disposed below.
            PythonApi2p4.PyErr_Fetch(ref i_type, ref i_value, ref i_traceback);

            // A null wrapper for the type means no error was set, which leads to the null return.
            PyObject ex_type = ToPyObject(i_type, true);

            if (ex_type != null)
            {
                PyObject ex_value = ToPyObject(i_value, true);
                // The traceback is used only when ToPyObject recognised it as a traceback; for any
                // other result the as-cast gives null and the message falls back to the type and
                // value alone.
                PyTraceBack ex_tb = ToPyObject(i_traceback, true) as PyTraceBack;

                string ex_message, ex_stack;

                if (ex_tb != null)
                {
                    if (ex_value != null)
                    {
                        // With a traceback, the message names the exception type, the code name of
                        // the innermost traceback frame and its line number, followed by a blank
                        // line and the indented value text.
                        ex_message = string.Format("Python error \"{0}\" in function \"{1}\" at line #{2}.\n\n    {3}", ex_type, ex_tb.Frame.Code.Name, ex_tb.LineNumber, ex_value);
                        ex_stack = "Stack Trace:\n\n" + ex_tb.GetStackTrace();
                        ex_value.Dispose();
                    }
                    else
                    {
                        ex_message = string.Format("Python error \"{0}\" in function \"{1}\" at line #{2}.", ex_type, ex_tb.Frame.Code.Name, ex_tb.LineNumber);
                        ex_stack = "Stack Trace:\n\n" + ex_tb.GetStackTrace();
                    }
                    ex_tb.Dispose();
                }
                else
                {
                    if (ex_value != null)
                    {
                        ex_message = string.Format("Python error \"{0}\" - {1}", ex_type, ex_value);
                        ex_value.Dispose();
                    }
                    else ex_message = string.Format("Python error \"{0}\"", ex_type);
                    // Without a traceback there is no stack text, so the stack part is an empty
                    // string rather than null.
                    ex_stack = "";
                }

                ex_type.Dispose();
                // Clears any error indicator that is set by the time the message is built, so the
                // interpreter is left with no pending error.
                PythonApi2p4.PyErr_Clear();

                return new PyAPIException(ex_message, ex_stack);
            }

            return null;
        }
        /// <summary>
        /// Converts a raw pointer into the matching wrapper, or null for a zero pointer or None;
        /// new_ref tells the wrapper whether it owns a reference to release.
        /// </summary>
        internal override PyObject ToPyObject(IntPtr ptr, bool new_ref)
        {
            if (IntPtr.Zero.Equals(ptr)) return null;

            // PyObject_Type returns a new reference, so the type wrapper is created as its owner
            // and disposed before the dispatch.
            PyTypeObject pt = new PyTypeObject(this, PythonApi2p4.PyObject_Type(ptr), true);
            // Matching works on the uppercased repr of the type, so "<type 'int'>" becomes "<TYPE
            // 'INT'>" and selects PyInt.
            string type = pt.ToString().ToUpper();
            pt.Dispose();

            switch (type)
            {
                // Both the array type and the NumPy ndarray type map to PyArray, and plain
                // functions map to PyMethod.
                case "<TYPE 'ARRAY'>": return new PyArray(this, ptr, new_ref);
                case "<TYPE 'CODE'>": return new PyCode(this, ptr, new_ref);
                case "<TYPE 'DICT'>": return new PyDict(this, ptr, new_ref);
                case "<TYPE 'FLOAT'>": return new PyFloat(this, ptr, new_ref);
                case "<TYPE 'FRAME'>": return new PyFrame(this, ptr, new_ref);
                case "<TYPE 'FUNCTION'>": return new PyMethod(this, ptr, new_ref);
                case "<TYPE 'INT'>": return new PyInt(this, ptr, new_ref);
                case "<TYPE 'LIST'>": return new PyList(this, ptr, new_ref);
                case "<TYPE 'MODULE'>": return new PyModule(this, ptr, new_ref);
                case "<TYPE 'NUMPY.NDARRAY'>": return new PyArray(this, ptr, new_ref);
                case "<TYPE 'NONETYPE'>": return null;
                case "<TYPE 'STR'>": return new PyString(this, ptr, new_ref);
                case "<TYPE 'TRACEBACK'>": return new PyTraceBack(this, ptr, new_ref);
                case "<TYPE 'TUPLE'>": return new PyTuple(this, ptr, new_ref);
                case "<TYPE 'TYPE'>": return new PyTypeObject(this, ptr, new_ref);

                // Any type not listed, for example "<type 'long'>", falls through to PyUnknown
                // rather than failing.
                default: return new PyUnknown(this, ptr, new_ref);
            }
        }
        #endregion
        /// <summary>
        /// The wrappers call these two methods to keep native reference counts in step with their
        /// own ownership.
        /// </summary>
        internal override void Py_IncRef(IntPtr o)
        {
            PythonApi2p4.Py_IncRef(o);
        }
        internal override void Py_DecRef(IntPtr o)
        {
            PythonApi2p4.Py_DecRef(o);
        }
        internal override object GetApiInterface(Type apiType)
        {
            // This class implements all of the C API interfaces itself, so asking for one of them
            // returns this instance; any other type falls back to Convert.ChangeType.
            return apiType.IsInstanceOfType(this) ? this : System.Convert.ChangeType(this, apiType);
        }
        #region Python API interfaces
        /// <summary>
        /// The ANSI copy of the name only has to live for the duration of the call, because the
        /// callee does not keep the pointer. The returned module pointer is passed through
        /// unchanged, and zero signals an error.
        /// </summary>
        IntPtr _ApiInterfaces.IPyImportApi.PyImport_ImportModule(string name)
        {
            IntPtr ptr = Marshal.StringToHGlobalAnsi(name);
            IntPtr retaddr = PythonApi2p4.PyImport_ImportModule(ptr);
            Marshal.FreeHGlobal(ptr);
            return retaddr;
        }
        IntPtr _ApiInterfaces.IPyImportApi.PyImport_ImportModuleEx(IntPtr name, IntPtr globals, IntPtr locals, IntPtr fromlist)
        {
            return PythonApi2p4.PyImport_ImportModuleEx(name, globals, locals, fromlist);
        }
        IntPtr _ApiInterfaces.IPyImportApi.PyImport_Import(IntPtr name)
        {
            return PythonApi2p4.PyImport_Import(name);
        }
        IntPtr _ApiInterfaces.IPyImportApi.PyImport_ReloadModule(IntPtr m)
        {
            return PythonApi2p4.PyImport_ReloadModule(m);
        }
        IntPtr _ApiInterfaces.IPyImportApi.PyImport_AddModule(IntPtr name)
        {
            return PythonApi2p4.PyImport_AddModule(name);
        }
        IntPtr _ApiInterfaces.IPyImportApi.PyImport_GetModuleDict()
        {
            return PythonApi2p4.PyImport_GetModuleDict();
        }

        int _ApiInterfaces.IPyObjectApi.PyObject_HasAttr(IntPtr o, IntPtr attr_name)
        {
            return PythonApi2p4.PyObject_HasAttr(o, attr_name);
        }
        int _ApiInterfaces.IPyObjectApi.PyObject_HasAttrString(IntPtr o, string attr_name)
        {
            IntPtr ptr = Marshal.StringToHGlobalAnsi(attr_name);
            int retval = PythonApi2p4.PyObject_HasAttrString(o, ptr);
            Marshal.FreeHGlobal(ptr);
            return retval;
        }
        IntPtr _ApiInterfaces.IPyObjectApi.PyObject_GetAttr(IntPtr o, IntPtr attr_name)
        {
            return PythonApi2p4.PyObject_GetAttr(o, attr_name);
        }
        IntPtr _ApiInterfaces.IPyObjectApi.PyObject_GetAttrString(IntPtr o, string attr_name)
        {
            IntPtr ptr = Marshal.StringToHGlobalAnsi(attr_name);
            IntPtr retaddr = PythonApi2p4.PyObject_GetAttrString(o, ptr);
            Marshal.FreeHGlobal(ptr);
            return retaddr;
        }
        int _ApiInterfaces.IPyObjectApi.PyObject_SetAttr(IntPtr o, IntPtr attr_name, IntPtr v)
        {
            return PythonApi2p4.PyObject_SetAttr(o, attr_name, v);
        }
        int _ApiInterfaces.IPyObjectApi.PyObject_SetAttrString(IntPtr o, string attr_name, IntPtr v)
        {
            IntPtr ptr = Marshal.StringToHGlobalAnsi(attr_name);
            int retval = PythonApi2p4.PyObject_SetAttrString(o, ptr, v);
            Marshal.FreeHGlobal(ptr);
            return retval;
        }
        int _ApiInterfaces.IPyObjectApi.PyObject_DelAttr(IntPtr o, IntPtr attr_name)
        {
            // In the C API, deleting an attribute means setting it to NULL, which is why a zero
            // value pointer is passed as the third argument.
            return PythonApi2p4.PyObject_DelAttr(o, attr_name, IntPtr.Zero);
        }
        int _ApiInterfaces.IPyObjectApi.PyObject_DelAttrString(IntPtr o, string attr_name)
        {
            IntPtr ptr = Marshal.StringToHGlobalAnsi(attr_name);
            // As with DelAttr, the zero third argument asks for deletion of the named attribute.
            int retval = PythonApi2p4.PyObject_DelAttrString(o, ptr, IntPtr.Zero);
            Marshal.FreeHGlobal(ptr);
            return retval;
        }
        /// <summary>
        /// Returns a new string object, or zero if the object's str conversion raised.
        /// </summary>
        IntPtr _ApiInterfaces.IPyObjectApi.PyObject_Str(IntPtr o)
        {
            return PythonApi2p4.PyObject_Str(o);
        }
        int _ApiInterfaces.IPyObjectApi.PyCallable_Check(IntPtr o)
        {
            return PythonApi2p4.PyCallable_Check(o);
        }
        IntPtr _ApiInterfaces.IPyObjectApi.PyObject_CallObject(IntPtr callable_object, IntPtr args)
        {
            return PythonApi2p4.PyObject_CallObject(callable_object, args);
        }
        IntPtr _ApiInterfaces.IPyObjectApi.PyObject_Type(IntPtr o)
        {
            return PythonApi2p4.PyObject_Type(o);
        }
        IntPtr _ApiInterfaces.IPyObjectApi.PyObject_Dir(IntPtr o)
        {
            return PythonApi2p4.PyObject_Dir(o);
        }

        /// <summary>
        /// Python 2.4 uses C int for sizes and indexes, so int matches the native signatures here
        /// and in the tuple, list and dict members below.
        /// </summary>
        int _ApiInterfaces.IPySequenceApi.PySequence_Size(IntPtr o)
        {
            return PythonApi2p4.PySequence_Size(o);
        }
        IntPtr _ApiInterfaces.IPySequenceApi.PySequence_GetItem(IntPtr o, int i)
        {
            return PythonApi2p4.PySequence_GetItem(o, i);
        }
        int _ApiInterfaces.IPySequenceApi.PySequence_SetItem(IntPtr o, int i, IntPtr v)
        {
            return PythonApi2p4.PySequence_SetItem(o, i, v);
        }
        int _ApiInterfaces.IPySequenceApi.PySequence_DelItem(IntPtr o, int i)
        {
            return PythonApi2p4.PySequence_DelItem(o, i);
        }
        int _ApiInterfaces.IPySequenceApi.PySequence_Contains(IntPtr o, IntPtr value)
        {
            return PythonApi2p4.PySequence_Contains(o, value);
        }
        int _ApiInterfaces.IPySequenceApi.PySequence_Index(IntPtr o, IntPtr value)
        {
            return PythonApi2p4.PySequence_Index(o, value);
        }
        IntPtr _ApiInterfaces.IPySequenceApi.PySequence_GetSlice(IntPtr o, int i1, int i2)
        {
            return PythonApi2p4.PySequence_GetSlice(o, i1, i2);
        }
        int _ApiInterfaces.IPySequenceApi.PySequence_SetSlice(IntPtr o, int i1, int i2, IntPtr v)
        {
            return PythonApi2p4.PySequence_SetSlice(o, i1, i2, v);
        }
        IntPtr _ApiInterfaces.IPySequenceApi.PySequence_List(IntPtr o)
        {
            return PythonApi2p4.PySequence_List(o);
        }
        IntPtr _ApiInterfaces.IPySequenceApi.PySequence_Tuple(IntPtr o)
        {
            return PythonApi2p4.PySequence_Tuple(o);
        }

        /// <summary>
        /// On Windows a C long is 32 bits, so int is the right managed width for both directions.
        /// PyInt_AsLong returns -1 on error.
        /// </summary>
        IntPtr _ApiInterfaces.IPyIntApi.PyInt_FromLong(int ival)
        {
            return PythonApi2p4.PyInt_FromLong(ival);
        }
        int _ApiInterfaces.IPyIntApi.PyInt_AsLong(IntPtr o)
        {
            return PythonApi2p4.PyInt_AsLong(o);
        }

        IntPtr _ApiInterfaces.IPyFloatApi.PyFloat_FromDouble(double v)
        {
            return PythonApi2p4.PyFloat_FromDouble(v);
        }
        double _ApiInterfaces.IPyFloatApi.PyFloat_AsDouble(IntPtr pyfloat)
        {
            return PythonApi2p4.PyFloat_AsDouble(pyfloat);
        }

        IntPtr _ApiInterfaces.IPyStringApi.PyString_FromString(string v)
        {
            IntPtr ptr = Marshal.StringToHGlobalAnsi(v);
            IntPtr retval = PythonApi2p4.PyString_FromString(ptr);
            Marshal.FreeHGlobal(ptr);
            return retval;
        }
        /// <summary>
        /// The native pointer refers to the string object's own buffer, so it is copied into a .NET
        /// string and must not be freed here.
        /// </summary>
        string _ApiInterfaces.IPyStringApi.PyString_AsString(IntPtr str)
        {
            IntPtr ptr = PythonApi2p4.PyString_AsString(str);
            // A zero pointer means the object was not a string. The error is then handed to
            // ThrowLastError, and the empty string is returned only if that call does not throw.
            if (!IntPtr.Zero.Equals(ptr)) return Marshal.PtrToStringAnsi(ptr);
            else ThrowLastError();
            return "";
        }

        /// <summary>
        /// The new tuple's slots start empty and must be filled with PyTuple_SetItem before the
        /// tuple is used from Python.
        /// </summary>
        IntPtr _ApiInterfaces.IPyTupleApi.PyTuple_New(int len)
        {
            return PythonApi2p4.PyTuple_New(len);
        }
        int _ApiInterfaces.IPyTupleApi.PyTuple_Size(IntPtr p)
        {
            return PythonApi2p4.PyTuple_Size(p);
        }
        IntPtr _ApiInterfaces.IPyTupleApi.PyTuple_GetItem(IntPtr p, int pos)
        {
            // Returns a borrowed reference, so a wrapper built from it should not own the
            // reference.
            return PythonApi2p4.PyTuple_GetItem(p, pos);
        }
        int _ApiInterfaces.IPyTupleApi.PyTuple_SetItem(IntPtr p, int pos, IntPtr o)
        {
            // PyTuple_SetItem steals the reference to o, so the caller must not release it
            // afterwards.
            return PythonApi2p4.PyTuple_SetItem(p, pos, o);
        }
        IntPtr _ApiInterfaces.IPyTupleApi.PyTuple_GetSlice(IntPtr p, int low, int high)
        {
            return PythonApi2p4.PyTuple_GetSlice(p, low, high);
        }

        /// <summary>
        /// As with tuples, a list created with a nonzero length holds empty slots until each one is
        /// set.
        /// </summary>
        IntPtr _ApiInterfaces.IPyListApi.PyList_New(int len)
        {
            return PythonApi2p4.PyList_New(len);
        }
        int _ApiInterfaces.IPyListApi.PyList_Size(IntPtr list)
        {
            return PythonApi2p4.PyList_Size(list);
        }
        IntPtr _ApiInterfaces.IPyListApi.PyList_GetItem(IntPtr list, int pos)
        {
            // Like the tuple version, this returns a borrowed reference, and PyList_SetItem below
            // steals the reference it is given.
            return PythonApi2p4.PyList_GetItem(list, pos);
        }
        int _ApiInterfaces.IPyListApi.PyList_SetItem(IntPtr list, int pos, IntPtr o)
        {
            return PythonApi2p4.PyList_SetItem(list, pos, o);
        }
        IntPtr _ApiInterfaces.IPyListApi.PyList_GetSlice(IntPtr list, int low, int high)
        {
            return PythonApi2p4.PyList_GetSlice(list, low, high);
        }
        int _ApiInterfaces.IPyListApi.PyList_SetSlice(IntPtr list, int low, int high, IntPtr itemlist)
        {
            return PythonApi2p4.PyList_SetSlice(list, low, high, itemlist);
        }
        int _ApiInterfaces.IPyListApi.PyList_Insert(IntPtr list, int index, IntPtr item)
        {
            return PythonApi2p4.PyList_Insert(list, index, item);
        }
        int _ApiInterfaces.IPyListApi.PyList_Append(IntPtr list, IntPtr item)
        {
            return PythonApi2p4.PyList_Append(list, item);
        }
        /// <summary>
        /// Sort and Reverse work in place and return 0 on success or -1 on error.
        /// </summary>
        int _ApiInterfaces.IPyListApi.PyList_Sort(IntPtr list)
        {
            return PythonApi2p4.PyList_Sort(list);
        }
        int _ApiInterfaces.IPyListApi.PyList_Reverse(IntPtr list)
        {
            return PythonApi2p4.PyList_Reverse(list);
        }
        /// <summary>
        /// Builds a new tuple from the list's current items; later changes to the list do not
        /// affect it.
        /// </summary>
        IntPtr _ApiInterfaces.IPyListApi.PyList_AsTuple(IntPtr list)
        {
            return PythonApi2p4.PyList_AsTuple(list);
        }

        IntPtr _ApiInterfaces.IPyDictApi.PyDict_New()
        {
            return PythonApi2p4.PyDict_New();
        }
        void _ApiInterfaces.IPyDictApi.PyDict_Clear(IntPtr p)
        {
            PythonApi2p4.PyDict_Clear(p);
        }
        int _ApiInterfaces.IPyDictApi.PyDict_Contains(IntPtr p, IntPtr key)
        {
            return PythonApi2p4.PyDict_Contains(p, key);
        }
        IntPtr _ApiInterfaces.IPyDictApi.PyDict_Copy(IntPtr p)
        {
            return PythonApi2p4.PyDict_Copy(p);
        }
        int _ApiInterfaces.IPyDictApi.PyDict_SetItem(IntPtr p, IntPtr key, IntPtr val)
        {
            return PythonApi2p4.PyDict_SetItem(p, key, val);
        }
        int _ApiInterfaces.IPyDictApi.PyDict_SetItemString(IntPtr p, string key, IntPtr val)
        {
            // The key text is turned into a Python string inside the call, so the ANSI buffer can
            // be freed as soon as the call returns.
            IntPtr ptr = Marshal.StringToHGlobalAnsi(key);
            int retval = PythonApi2p4.PyDict_SetItemString(p, ptr, val);
            Marshal.FreeHGlobal(ptr);
            return retval;
        }
        int _ApiInterfaces.IPyDictApi.PyDict_DelItem(IntPtr p, IntPtr key)
        {
            return PythonApi2p4.PyDict_DelItem(p, key);
        }
        int _ApiInterfaces.IPyDictApi.PyDict_DelItemString(IntPtr p, string key)
        {
            IntPtr ptr = Marshal.StringToHGlobalAnsi(key);
            int retval = PythonApi2p4.PyDict_DelItemString(p, ptr);
            Marshal.FreeHGlobal(ptr);
            return retval;
        }
        IntPtr _ApiInterfaces.IPyDictApi.PyDict_GetItem(IntPtr p, IntPtr key)
        {
            // Returns a borrowed reference, and zero for a missing key without setting a Python
            // error.
            return PythonApi2p4.PyDict_GetItem(p, key);
        }
        IntPtr _ApiInterfaces.IPyDictApi.PyDict_GetItemString(IntPtr p, string key)
        {
            IntPtr ptr = Marshal.StringToHGlobalAnsi(key);
            IntPtr retval = PythonApi2p4.PyDict_GetItemString(p, ptr);
            Marshal.FreeHGlobal(ptr);
            return retval;
        }
        IntPtr _ApiInterfaces.IPyDictApi.PyDict_Items(IntPtr p)
        {
            return PythonApi2p4.PyDict_Items(p);
        }
        IntPtr _ApiInterfaces.IPyDictApi.PyDict_Keys(IntPtr p)
        {
            return PythonApi2p4.PyDict_Keys(p);
        }
        IntPtr _ApiInterfaces.IPyDictApi.PyDict_Values(IntPtr p)
        {
            return PythonApi2p4.PyDict_Values(p);
        }
        int _ApiInterfaces.IPyDictApi.PyDict_Size(IntPtr p)
        {
            return PythonApi2p4.PyDict_Size(p);
        }

        IntPtr _ApiInterfaces.IPyMethodApi.PyMethod_New(IntPtr func, IntPtr self, IntPtr cls)
        {
            return PythonApi2p4.PyMethod_New(func, self, cls);
        }
        IntPtr _ApiInterfaces.IPyMethodApi.PyMethod_Class(IntPtr meth)
        {
            return PythonApi2p4.PyMethod_Class(meth);
        }

        IntPtr _ApiInterfaces.IPyModuleApi.PyModule_New(IntPtr name)
        {
            return PythonApi2p4.PyModule_New(name);
        }
        /// <summary>
        /// Returns a borrowed reference to the module's namespace dictionary.
        /// </summary>
        IntPtr _ApiInterfaces.IPyModuleApi.PyModule_GetDict(IntPtr module)
        {
            return PythonApi2p4.PyModule_GetDict(module);
        }
        /// <summary>
        /// A zero pointer from the native call signals a Python error and is handed to
        /// ThrowLastError; otherwise the name is copied out of the module's own buffer.
        /// </summary>
        string _ApiInterfaces.IPyModuleApi.PyModule_GetName(IntPtr module)
        {
            IntPtr ptr = PythonApi2p4.PyModule_GetName(module);
            if (!IntPtr.Zero.Equals(ptr))
            {
                return Marshal.PtrToStringAnsi(ptr);
            }
            else ThrowLastError();
            return "";
        }
        /// <summary>
        /// Follows the same pattern as PyModule_GetName, returning the empty string only if
        /// ThrowLastError does not throw.
        /// </summary>
        string _ApiInterfaces.IPyModuleApi.PyModule_GetFilename(IntPtr module)
        {
            IntPtr ptr = PythonApi2p4.PyModule_GetFilename(module);
            if (!IntPtr.Zero.Equals(ptr))
            {
                return Marshal.PtrToStringAnsi(ptr);
            }
            else ThrowLastError();
            return "";
        }
        int _ApiInterfaces.IPyModuleApi.PyModule_AddObject(IntPtr module, string name, IntPtr value)
        {
            IntPtr ptr = Marshal.StringToHGlobalAnsi(name);
            // On success the C API steals the reference to value, so the caller must not release
            // it afterwards.
            int retval = PythonApi2p4.PyModule_AddObject(module, ptr, value);
            Marshal.FreeHGlobal(ptr);
            return retval;
        }
        int _ApiInterfaces.IPyModuleApi.PyModule_AddIntConstant(IntPtr module, string name, int value)
        {
            IntPtr ptr = Marshal.StringToHGlobalAnsi(name);
            int retval = PythonApi2p4.PyModule_AddIntConstant(module, ptr, value);
            Marshal.FreeHGlobal(ptr);
            return retval;
        }
        int _ApiInterfaces.IPyModuleApi.PyModule_AddStringConstant(IntPtr module, string name, string value)
        {
            IntPtr _name = Marshal.StringToHGlobalAnsi(name);
            IntPtr _value = Marshal.StringToHGlobalAnsi(value);
            // The value text is turned into a new Python string during the call, so both ANSI
            // buffers can be freed right after it returns.
            int retval = PythonApi2p4.PyModule_AddStringConstant(module, _name, _value);
            Marshal.FreeHGlobal(_name);
            Marshal.FreeHGlobal(_value);
            return retval;
        }

        int _ApiInterfaces.IPyArrayApi.PyArray_Size(IntPtr o)
        {
            return PythonApi2p4.PyArray_Size(o);
        }
        int _ApiInterfaces.IPyArrayApi.PyArray_GetType(IntPtr o)
        {
            return PythonApi2p4.PyArray_GetType(o);
        }
        IntPtr _ApiInterfaces.IPyArrayApi.PyArray_FromArray(Array values, int type)
        {
            // Pinning keeps the garbage collector from moving the array while native code reads it
            // through the first element's address; values.Length is an element count, and type
            // tells the native side how to read each element.
            GCHandle gch = GCHandle.Alloc(values, GCHandleType.Pinned);
            IntPtr retaddr = PythonApi2p4.PyArray_FromArray(Marshal.UnsafeAddrOfPinnedArrayElement(values, 0), values.Length, type);
            // The pin is released as soon as the call returns, so the native side cannot keep the
            // address; the data it needs must already have been copied.
            gch.Free();
            return retaddr;
        }
        int _ApiInterfaces.IPyArrayApi.PyArray_ToArray(IntPtr o, Array values)
        {
            // values must already be allocated with the right element type. The native side writes
            // through the pinned address and is told the length as an element count.
            GCHandle gch = GCHandle.Alloc(values, GCHandleType.Pinned);
            int retval = PythonApi2p4.PyArray_ToArray(o, Marshal.UnsafeAddrOfPinnedArrayElement(values, 0), values.Length);
            gch.Free();
            return retval;
        }
        #endregion
    }
}
