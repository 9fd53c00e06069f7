using System;
using System.Collections;
using System.IO;
using System.Runtime.InteropServices;
using Microsoft.Win32;
using RALDAREN.Scripting.Python._ApiInterfaces;

using API = RALDAREN.Scripting.Python.Adithon2p6.AdithonApi2p6;

namespace RALDAREN.Scripting.Python.Adithon2p6
{
    #region class AdithonInterpreter2p6
    
    /// <summary>
    /// AdithonInterpreter2p6 manages and uses Adithon 2.6 (Python 2.6.5+).
    /// </summary>
    internal class AdithonInterpreter2p6 : PythonInterpreter,
        IPyImportApi, IPyObjectApi, IPySequenceApi, IPyIntApi, IPyFloatApi,
        IPyStringApi, IPyTupleApi, IPyListApi, IPyDictApi, IPyMethodApi,
        IPyModuleApi, IPyArrayApi
    {
        #region Fields

        private string _version;
        private string _pyArrayVersion;
        private string _home;

        #endregion

        #region Constructors

        /// <summary>
        /// Constructs an ADIthon 2.6 environment.
        /// </summary>
        internal AdithonInterpreter2p6()
            : base("ADIthon 2.6", InterpreterBuildType.ADIthon)
        {
            try
            {
                Object value = Registry.GetValue
                (
                    "HKEY_LOCAL_MACHINE\\SOFTWARE\\DortaTor\\Common",
                    "Path",
                    null
                );

                if (value != null)
                {
                    _home = Path.Combine(value.ToString(), "ADIthon26");
                    Kernel32.LoadLibrary(Path.Combine(_home, "adithon26.dll"));
                    Kernel32.LoadLibrary(Path.Combine(_home, "adipyarray26.dll"));
                    _version = API.Py_GetVersion();
                    _pyArrayVersion = API.PyArray_GetVersion();
                }
                else
                {
                    throw new DllNotFoundException("ADIthon 2.6 path not found.");
                }
            }
            catch (Exception e)
            {
                throw new PyException(e.Message, e);
            }
        }

        #endregion

        #region PythonInterpreter Methods

        #region Public Methods

        /// <summary>
        /// Gets a value that determines if its Python environment is ready to use.
        /// </summary>
        public override bool IsInitialized
        {
            get { return API.Py_IsInitialized() != 0; }
        }

        /// <summary>
        /// Gets a string that that refers to its Python environment's version information.
        /// </summary>
        public override string Version
        {
            get { return _version; }
        }

        /// <summary>
        /// Initializes the Python environment.
        /// </summary>
        /// <returns>If is true, the initialization was successful; otherwise, false.</returns>
        public override bool Initialize()
        {
            return Initialize(PackageOptions.None);
        }

        /// <summary>
        /// Initializes the Python environment with optional packages.
        /// </summary>
        /// <param name="imports">The packages to include.</param>
        /// <returns>If is true, the initialization was successful; otherwise, false.</returns>
        public override bool Initialize(PackageOptions imports)
        {
            _SetPythonHome(_home);
            API.Py_Initialize();

            if ((imports & PackageOptions.NumPy) != 0)
            {
                API.PyArray_Import();
            }

            ThrowLastError();

            return IsInitialized;
        }

        /// <summary>
        /// Closes the python environment and releases all the resources intialized.
        /// </summary>
        public override void Close()
        {
            PyException e = GetLastError();
            API.Py_Finalize();

            if (e != null)
            {
                throw e;
            }
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Sets the Python home directory.
        /// </summary>
        /// <param name="value">The Python home directory.</param>
        private static void _SetPythonHome(string value)
        {
            IntPtr home = Marshal.StringToHGlobalAnsi(value);
            API.Py_SetPythonHome(home);
        }

        #endregion

        #region Internal Methods

        /// <summary>
        /// Executes Python string.
        /// </summary>
        /// <param name="command">Python code</param>
        /// <returns>Returns an Int32 value.</returns>
        public override int PyRun_SimpleString(string command)
        {
            IntPtr pyCmd = Marshal.StringToHGlobalAnsi(command);
            int iRet = API.PyRun_SimpleString(pyCmd);
            Marshal.FreeHGlobal(pyCmd);

            ThrowLastError();

            return iRet;
        }

        /// <summary>
        /// Imports a module and returns a PyModule wrapper.
        /// </summary>
        /// <param name="file_name">Python PY file.</param>
        /// <returns>If successful, a reference to the PyModule wrapper; otherwise, a null reference.</returns>
        public override PyModule ImportPyModule(string file_name)
        {
            return new PyModule(this, file_name);
        }

        /// <summary>
        /// Creates a PyInt wrapper.
        /// </summary>
        /// <param name="value">The Int32 value to wrap.</param>
        /// <returns>If successful, a reference to the new PyInt instance; otherwise, a null reference.</returns>
        public override PyInt CreatePyInt(int value)
        {
            return new PyInt(this, value);
        }

        /// <summary>
        /// Creates a PyFloat wrapper.
        /// </summary>
        /// <param name="value">The Double value to wrap.</param>
        /// <returns>If successful, a reference to the new PyFloat instance; otherwise, a null reference.</returns>
        public override PyFloat CreatePyFloat(Double value)
        {
            return new PyFloat(this, value);
        }

        /// <summary>
        /// Creates a PyString wrapper.
        /// </summary>
        /// <param name="value">The String value to wrap.</param>
        /// <returns>If successful, a reference to the new PyString instance; otherwise, a null reference.</returns>
        public override PyString CreatePyString(string value)
        {
            return new PyString(this, value);
        }

        /// <summary>
        /// Creates a PyTuple wrapper.
        /// </summary>
        /// <param name="count">The number of items to allocate for the tuple.</param>
        /// <returns>If successful, a reference to the new PyTuple instance; otherwise, a null reference.</returns>
        public override PyTuple CreatePyTuple(int count)
        {
            return new PyTuple(this, count);
        }

        /// <summary>
        /// Creates a PyTuple wrapper.
        /// </summary>
        /// <param name="values">Zero or more Python objects for the tuple.</param>
        /// <returns>If successful, a reference to the new PyTuple instance; otherwise, a null reference.</returns>
        public override PyTuple CreatePyTuple(params PyObject[] values)
        {
            return new PyTuple(this, values);
        }

        /// <summary>
        /// Creates a PyList wrapper.
        /// </summary>
        /// <returns>If successful, a reference to the new PyList instance; otherwise, a null reference.</returns>
        public override PyList CreatePyList()
        {
            return new PyList(this);
        }

        /// <summary>
        /// Creates a PyList wrapper.
        /// </summary>
        /// <param name="count">The number of items to allocate for the list.</param>
        /// <returns>If successful, a reference to the new PyList instance; otherwise, a null reference.</returns>
        public override PyList CreatePyList(int count)
        {
            return new PyList(this, count);
        }

        /// <summary>
        /// Creates a PyList wrapper.
        /// </summary>
        /// <param name="values">Zero or more Python objects for the list.</param>
        /// <returns>If successful, a reference to the new PyList instance; otherwise, a null reference.</returns>
        public override PyList CreatePyList(params PyObject[] values)
        {
            return new PyList(this, values);
        }

        /// <summary>
        /// Creates a PyDict wrapper.
        /// </summary>
        /// <returns>If successful, a reference to the new PyDict instance; otherwise, a null reference.</returns>
        public override PyDict CreatePyDict()
        {
            return new PyDict(this);
        }

        /// <summary>
        /// Creates a PyArray wrapper.
        /// </summary>
        /// <param name="values">Zero or more Char values.</param>
        /// <returns>If successful, a reference to the new PyArray instance; otherwise, a null reference.</returns>
        public override PyArray CreatePyArray(params char[] values)
        {
            return new PyArray(this, values);
        }

        /// <summary>
        /// Creates a PyArray wrapper.
        /// </summary>
        /// <param name="values">Zero or more Double values.</param>
        /// <returns>If successful, a reference to the new PyArray instance; otherwise, a null reference.</returns>
        public override PyArray CreatePyArray(params double[] values)
        {
            return new PyArray(this, values);
        }

        /// <summary>
        /// Creates a PyArray wrapper.
        /// </summary>
        /// <param name="values">Zero or more Single values.</param>
        /// <returns>If successful, a reference to the new PyArray instance; otherwise, a null reference.</returns>
        public override PyArray CreatePyArray(params float[] values)
        {
            return new PyArray(this, values);
        }

        /// <summary>
        /// Creates a PyArray wrapper.
        /// </summary>
        /// <param name="values">Zero or more Int32 values.</param>
        /// <returns>If successful, a reference to the new PyArray instance; otherwise, a null reference.</returns>
        public override PyArray CreatePyArray(params int[] values)
        {
            return new PyArray(this, values);
        }

        /// <summary>
        /// Creates a PyArray wrapper.
        /// </summary>
        /// <param name="values">Zero or more Int16 values.</param>
        /// <returns>If successful, a reference to the new PyArray instance; otherwise, a null reference.</returns>
        public override PyArray CreatePyArray(params short[] values)
        {
            return new PyArray(this, values);
        }

        /// <summary>
        /// Creates a PyArray wrapper.
        /// </summary>
        /// <param name="values">Zero or more Byte values.</param>
        /// <returns>If successful, a reference to the new PyArray instance; otherwise, a null reference.</returns>
        public override PyArray CreatePyArray(params byte[] values)
        {
            return new PyArray(this, values);
        }

        /// <summary>
        /// Creates a PyArray wrapper.
        /// </summary>
        /// <param name="values">Zero or more UInt32 values.</param>
        /// <returns>If successful, a reference to the new PyArray instance; otherwise, a null reference.</returns>
        public override PyArray CreatePyArray(params UInt32[] values)
        {
            return new PyArray(this, values);
        }

        /// <summary>
        /// Creates a PyArray wrapper.
        /// </summary>
        /// <param name="values">Zero or more UInt16 values.</param>
        /// <returns>If successful, a reference to the new PyArray instance; otherwise, a null reference.</returns>
        public override PyArray CreatePyArray(params UInt16[] values)
        {
            return new PyArray(this, values);
        }

        /// <summary>
        /// Gets the current Python error status.
        /// </summary>
        /// <returns>PyAPIException object.</returns>
        /// <remarks>HasError is a simple, quick check.  GetLastError is more thorough.
        /// <br />If HasError is true, GetLastError will return a PyAPIException object.</remarks>
        internal override PyAPIException GetLastError()
        {
            string ex;
            string stack;
            IntPtr pyType = IntPtr.Zero;
            IntPtr pyValue = IntPtr.Zero;
            IntPtr pyTraceBack = IntPtr.Zero;

            API.PyErr_Fetch(ref pyType, ref pyValue, ref pyTraceBack);

            // Check to see if there's an error before creating everything
            PyObject pyErrorType = ToPyObject(pyType, true);
            if (pyErrorType == null) // if there is no error
                return null;

            PyObject pyErrorValue = ToPyObject(pyValue, true);
            PyTraceBack tb = ToPyObject(pyTraceBack, true) as PyTraceBack;

            if (tb != null)
            {
                if (pyErrorValue != null)
                {
                    ex = string.Format
                    (
                        "Python error \"{0}\"" +
                            " in function \"{1}\" at line #{2}.\n\n    {3}",
                        pyErrorType, tb.Frame.Code.Name, tb.LineNumber, pyErrorValue
                    );

                    stack = "Stack Trace:\n\n" + tb.GetStackTrace();
                    pyErrorValue.Dispose();
                }
                else
                {
                    ex = string.Format
                    (
                        "Python error \"{0}\"" +
                            " in function \"{1}\" at line #{2}.",
                        pyErrorType, tb.Frame.Code.Name, tb.LineNumber
                    );

                    stack = "Stack Trace:\n\n" + tb.GetStackTrace();
                }

                tb.Dispose();
            }
            else
            {
                if (pyErrorValue != null)
                {
                    ex = string.Format("Python error \"{0}\" - {1}", pyErrorType, pyErrorValue);
                    pyErrorValue.Dispose();
                }
                else
                {
                    ex = string.Format("Python error \"{0}\"", pyErrorType);
                }

                stack = "";
            }

            pyErrorType.Dispose();

            API.PyErr_Clear();

            return new PyAPIException(ex, stack);
        }

        /// <summary>
        /// Converts unmanaged memory to a Python object.
        /// </summary>
        /// <param name="ptr">Pointer to unmanaged memory.</param>
        /// <param name="new_ref">Indication that this reference is new.</param>
        /// <returns>Returns PyObject.</returns>
        internal override PyObject ToPyObject(IntPtr ptr, bool new_ref)
        {
            if (IntPtr.Zero.Equals(ptr))
            {
                return null;
            }

            PyTypeObject typeObj = new PyTypeObject
            (
                this, API.PyObject_Type(ptr), true
            );

            string type = typeObj.ToString().ToUpper();
            typeObj.Dispose();

            switch (type)
            {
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
                default: return new PyUnknown(this, ptr, new_ref);
            }
        }

        /// <summary>
        /// Introduces another strong reference to an object.
        /// </summary>
        /// <param name="o">A reference to a Python object.</param>
        /// <remarks>If a PyObject instance is disposed, its reference count is
        /// automatically decreased.  Call Py_IncRef when passing a PyObject
        /// to another Python API call to ensure its reference count is incased
        /// by one while executing the call.</remarks>
        internal override void Py_IncRef(IntPtr o)
        {
            API.Py_IncRef(o);
        }

        /// <summary>
        /// Releases ownership of a strong reference to an object.
        /// </summary>
        /// <param name="o">A reference to a Python object.</param>
        /// <remarks>If a PyObject instance is disposed, its reference count is
        /// automatically decreased.  Call Py_DecRef when receiving a reference
        /// from another Python API call to ensure its reference count is
        /// present until value is disposed or until all of its referers are
        /// disposed.</remarks>
        internal override void Py_DecRef(IntPtr o)
        {
            API.Py_DecRef(o);
        }

        /// <summary>
        /// Convert environment into an object of a certain API interface.
        /// </summary>
        /// <param name="apiType">An API interface.</param>
        /// <returns>Returns an API interface object.</returns>
        internal override object GetApiInterface(Type apiType)
        {
            return apiType.IsInstanceOfType(this) ? this : Convert.ChangeType(this, apiType);
        } 

        #endregion

        #endregion

        #region IPyImportApi Members

        IntPtr IPyImportApi.PyImport_ImportModule(string name)
        {
            IntPtr _name = Marshal.StringToHGlobalAnsi(name);
            IntPtr module = API.PyImport_ImportModule(_name);
            Marshal.FreeHGlobal(_name);

            return module;
        }

        IntPtr IPyImportApi.PyImport_ImportModuleEx(IntPtr name, IntPtr globals, IntPtr locals, IntPtr fromlist)
        {
            return API.PyImport_ImportModuleEx(name, globals, locals, fromlist);
        }

        IntPtr IPyImportApi.PyImport_Import(IntPtr name)
        {
            return API.PyImport_Import(name);
        }

        IntPtr IPyImportApi.PyImport_ReloadModule(IntPtr m)
        {
            return API.PyImport_ReloadModule(m);
        }

        IntPtr IPyImportApi.PyImport_AddModule(IntPtr name)
        {
            return API.PyImport_AddModule(name);
        }

        IntPtr IPyImportApi.PyImport_GetModuleDict()
        {
            return API.PyImport_GetModuleDict();
        }

        #endregion

        #region IPyObjectApi Members

        int IPyObjectApi.PyObject_HasAttr(IntPtr o, IntPtr attr_name)
        {
            return API.PyObject_HasAttr(o, attr_name);
        }

        int IPyObjectApi.PyObject_HasAttrString(IntPtr o, string attr_name)
        {
            IntPtr _attr_name = Marshal.StringToHGlobalAnsi(attr_name);
            int bReturn = API.PyObject_HasAttrString(o, _attr_name);
            Marshal.FreeHGlobal(_attr_name);
            return bReturn;
        }

        IntPtr IPyObjectApi.PyObject_GetAttr(IntPtr o, IntPtr attr_name)
        {
            return API.PyObject_GetAttr(o, attr_name);
        }

        IntPtr IPyObjectApi.PyObject_GetAttrString(IntPtr o, string attr_name)
        {
            IntPtr _attr_name = Marshal.StringToHGlobalAnsi(attr_name);
            IntPtr obj = API.PyObject_GetAttrString(o, _attr_name);
            Marshal.FreeHGlobal(_attr_name);
            return obj;
        }

        int IPyObjectApi.PyObject_SetAttr(IntPtr o, IntPtr attr_name, IntPtr v)
        {
            return API.PyObject_SetAttr(o, attr_name, v);
        }

        int IPyObjectApi.PyObject_SetAttrString(IntPtr o, string attr_name, IntPtr v)
        {
            IntPtr _attr_name = Marshal.StringToHGlobalAnsi(attr_name);
            int retval = API.PyObject_SetAttrString(o, _attr_name, v);
            Marshal.FreeHGlobal(_attr_name);
            return retval;
        }

        int IPyObjectApi.PyObject_DelAttr(IntPtr o, IntPtr attr_name)
        {
            return API.PyObject_DelAttr(o, attr_name, IntPtr.Zero);
        }

        int IPyObjectApi.PyObject_DelAttrString(IntPtr o, string attr_name)
        {
            IntPtr _attr_name = Marshal.StringToHGlobalAnsi(attr_name);
            int retval = API.PyObject_DelAttrString(o, _attr_name, IntPtr.Zero);
            Marshal.FreeHGlobal(_attr_name);
            return retval;
        }

        IntPtr IPyObjectApi.PyObject_Str(IntPtr o)
        {
            return API.PyObject_Str(o);
        }

        int IPyObjectApi.PyCallable_Check(IntPtr o)
        {
            return API.PyCallable_Check(o);
        }

        IntPtr IPyObjectApi.PyObject_CallObject(IntPtr callable_object, IntPtr args)
        {
            return API.PyObject_CallObject(callable_object, args);
        }

        IntPtr IPyObjectApi.PyObject_Type(IntPtr o)
        {
            return API.PyObject_Type(o);
        }

        IntPtr IPyObjectApi.PyObject_Dir(IntPtr o)
        {
            return API.PyObject_Dir(o);
        }

        #endregion

        #region IPySequenceApi Members

        int IPySequenceApi.PySequence_Size(IntPtr o)
        {
            return API.PySequence_Size(o);
        }

        IntPtr IPySequenceApi.PySequence_GetItem(IntPtr o, int i)
        {
            return API.PySequence_GetItem(o, i);
        }

        int IPySequenceApi.PySequence_SetItem(IntPtr o, int i, IntPtr v)
        {
            return API.PySequence_SetItem(o, i, v);
        }

        int IPySequenceApi.PySequence_DelItem(IntPtr o, int i)
        {
            return API.PySequence_DelItem(o, i);

        }

        int IPySequenceApi.PySequence_Contains(IntPtr o, IntPtr value)
        {
            return API.PySequence_Contains(o, value);
        }

        int IPySequenceApi.PySequence_Index(IntPtr o, IntPtr value)
        {
            return API.PySequence_Index(o, value);
        }

        IntPtr IPySequenceApi.PySequence_GetSlice(IntPtr o, int i1, int i2)
        {
            return API.PySequence_GetSlice(o, i1, i2);
        }

        int IPySequenceApi.PySequence_SetSlice(IntPtr o, int i1, int i2, IntPtr v)
        {
            return API.PySequence_SetSlice(o, i1, i2, v);
        }

        IntPtr IPySequenceApi.PySequence_List(IntPtr o)
        {
            return API.PySequence_List(o);
        }

        IntPtr IPySequenceApi.PySequence_Tuple(IntPtr o)
        {
            return API.PySequence_Tuple(o);
        }

        #endregion

        #region IPyIntApi Members

        IntPtr IPyIntApi.PyInt_FromLong(int ival)
        {
            return API.PyInt_FromLong(ival);
        }

        int IPyIntApi.PyInt_AsLong(IntPtr o)
        {
            return API.PyInt_AsLong(o);
        }

        #endregion

        #region IPyFloatApi Members

        IntPtr IPyFloatApi.PyFloat_FromDouble(double v)
        {
            return API.PyFloat_FromDouble(v);
        }

        double IPyFloatApi.PyFloat_AsDouble(IntPtr pyfloat)
        {
            return API.PyFloat_AsDouble(pyfloat);
        }

        #endregion

        #region IPyStringApi Members

        IntPtr IPyStringApi.PyString_FromString(string v)
        {
            IntPtr _v = Marshal.StringToHGlobalAnsi(v);
            IntPtr str = API.PyString_FromString(_v);
            Marshal.FreeHGlobal(_v);
            return str;
        }

        string IPyStringApi.PyString_AsString(IntPtr str)
        {
            IntPtr _str = API.PyString_AsString(str);

            if (IntPtr.Zero.Equals(_str))
            {
                ThrowLastError();
                return "";
            }
            else
            {
                return Marshal.PtrToStringAnsi(_str);
            }
        }

        #endregion

        #region IPyTupleApi Members

        IntPtr IPyTupleApi.PyTuple_New(int len)
        {
            return API.PyTuple_New(len);
        }

        int IPyTupleApi.PyTuple_Size(IntPtr p)
        {
            return API.PyTuple_Size(p);
        }

        IntPtr IPyTupleApi.PyTuple_GetItem(IntPtr p, int pos)
        {
            return API.PyTuple_GetItem(p, pos);
        }

        int IPyTupleApi.PyTuple_SetItem(IntPtr p, int pos, IntPtr o)
        {
            return API.PyTuple_SetItem(p, pos, o);
        }

        IntPtr IPyTupleApi.PyTuple_GetSlice(IntPtr p, int low, int high)
        {
            return API.PyTuple_GetSlice(p, low, high);
        }

        #endregion

        #region IPyListApi Members

        IntPtr IPyListApi.PyList_New(int len)
        {
            return API.PyList_New(len);
        }

        int IPyListApi.PyList_Size(IntPtr list)
        {
            return API.PyList_Size(list);
        }

        IntPtr IPyListApi.PyList_GetItem(IntPtr list, int pos)
        {
            return API.PyList_GetItem(list, pos);
        }

        int IPyListApi.PyList_SetItem(IntPtr list, int pos, IntPtr o)
        {
            return API.PyList_SetItem(list, pos, o);
        }

        IntPtr IPyListApi.PyList_GetSlice(IntPtr list, int low, int high)
        {
            return API.PyList_GetSlice(list, low, high);
        }

        int IPyListApi.PyList_SetSlice(IntPtr list, int low, int high, IntPtr itemlist)
        {
            return API.PyList_SetSlice(list, low, high, itemlist);
        }

        int IPyListApi.PyList_Insert(IntPtr list, int index, IntPtr item)
        {
            return API.PyList_Insert(list, index, item);
        }

        int IPyListApi.PyList_Append(IntPtr list, IntPtr item)
        {
            return API.PyList_Append(list, item);
        }

        int IPyListApi.PyList_Sort(IntPtr list)
        {
            return API.PyList_Sort(list);
        }

        int IPyListApi.PyList_Reverse(IntPtr list)
        {
            return API.PyList_Reverse(list);
        }

        IntPtr IPyListApi.PyList_AsTuple(IntPtr list)
        {
            return API.PyList_AsTuple(list);
        }

        #endregion

        #region IPyDictApi Members

        IntPtr IPyDictApi.PyDict_New()
        {
            return API.PyDict_New();
        }

        void IPyDictApi.PyDict_Clear(IntPtr p)
        {
            API.PyDict_Clear(p);
        }

        int IPyDictApi.PyDict_Contains(IntPtr p, IntPtr key)
        {
            return API.PyDict_Contains(p, key);
        }

        IntPtr IPyDictApi.PyDict_Copy(IntPtr p)
        {
            return API.PyDict_Copy(p);
        }

        int IPyDictApi.PyDict_SetItem(IntPtr p, IntPtr key, IntPtr val)
        {
            return API.PyDict_SetItem(p, key, val);
        }

        int IPyDictApi.PyDict_SetItemString(IntPtr p, string key, IntPtr val)
        {
            IntPtr _key = Marshal.StringToHGlobalAnsi(key);
            int bReturn = API.PyDict_SetItemString(p, _key, val);
            Marshal.FreeHGlobal(_key);
            return bReturn;
        }

        int IPyDictApi.PyDict_DelItem(IntPtr p, IntPtr key)
        {
            return API.PyDict_DelItem(p, key);
        }

        int IPyDictApi.PyDict_DelItemString(IntPtr p, string key)
        {
            IntPtr _key = Marshal.StringToHGlobalAnsi(key);
            int bReturn = API.PyDict_DelItemString(p, _key);
            Marshal.FreeHGlobal(_key);
            return bReturn;
        }

        IntPtr IPyDictApi.PyDict_GetItem(IntPtr p, IntPtr key)
        {
            return API.PyDict_GetItem(p, key);
        }

        IntPtr IPyDictApi.PyDict_GetItemString(IntPtr p, string key)
        {
            IntPtr _key = Marshal.StringToHGlobalAnsi(key);
            IntPtr item = API.PyDict_GetItemString(p, _key);
            Marshal.FreeHGlobal(_key);
            return item;
        }

        IntPtr IPyDictApi.PyDict_Items(IntPtr p)
        {
            return API.PyDict_Items(p);
        }

        IntPtr IPyDictApi.PyDict_Keys(IntPtr p)
        {
            return API.PyDict_Keys(p);
        }

        IntPtr IPyDictApi.PyDict_Values(IntPtr p)
        {
            return API.PyDict_Values(p);
        }

        int IPyDictApi.PyDict_Size(IntPtr p)
        {
            return API.PyDict_Size(p);
        }

        #endregion

        #region IPyMethodApi Members

        IntPtr IPyMethodApi.PyMethod_New(IntPtr func, IntPtr self, IntPtr cls)
        {
            return API.PyMethod_New(func, self, cls);
        }
        
        IntPtr IPyMethodApi.PyMethod_Class(IntPtr meth)
        {
            return API.PyMethod_Class(meth);
        }
        
        #endregion
        
        #region IPyModuleApi Members

        IntPtr IPyModuleApi.PyModule_New(IntPtr name)
        {
            return API.PyModule_New(name);
        }

        IntPtr IPyModuleApi.PyModule_GetDict(IntPtr module)
        {
            return API.PyModule_GetDict(module);
        }

        string IPyModuleApi.PyModule_GetName(IntPtr module)
        {
            IntPtr _name = API.PyModule_GetName(module);

            if (IntPtr.Zero.Equals(_name))
            {
                ThrowLastError();
                return "";
            }
            else
            {
                return Marshal.PtrToStringAnsi(_name);
            }
        }

        string IPyModuleApi.PyModule_GetFilename(IntPtr module)
        {
            IntPtr _filename = API.PyModule_GetFilename(module);

            if (IntPtr.Zero.Equals(_filename))
            {
                ThrowLastError();
                return "";
            }
            else
            {
                return Marshal.PtrToStringAnsi(_filename);
            }
        }

        int IPyModuleApi.PyModule_AddObject(IntPtr module, string name, IntPtr value)
        {
            IntPtr _name = Marshal.StringToHGlobalAnsi(name);
            int iRet = API.PyModule_AddObject(module, _name, value);
            Marshal.FreeHGlobal(_name);
            return iRet;
        }

        int IPyModuleApi.PyModule_AddIntConstant(IntPtr module, string name, int value)
        {
            IntPtr _name = Marshal.StringToHGlobalAnsi(name);
            int iRet = API.PyModule_AddIntConstant(module, _name, value);
            Marshal.FreeHGlobal(_name);
            return iRet;
        }

        int IPyModuleApi.PyModule_AddStringConstant(IntPtr module, string name, string value)
        {
            IntPtr _name = Marshal.StringToHGlobalAnsi(name);
            IntPtr _value = Marshal.StringToHGlobalAnsi(value);
            int iRet = API.PyModule_AddStringConstant(module, _name, _value);
            Marshal.FreeHGlobal(_name);
            Marshal.FreeHGlobal(_value);
            return iRet;
        }

        #endregion

        #region IPyArrayApi Members

        int IPyArrayApi.PyArray_Size(IntPtr o)
        {
            return API.PyArray_Size(o);
        }

        int IPyArrayApi.PyArray_GetType(IntPtr o)
        {
            return API.PyArray_GetType(o);
        }

        IntPtr IPyArrayApi.PyArray_FromArray(Array values, int type)
        {
            GCHandle _values = GCHandle.Alloc(values, GCHandleType.Pinned);

            IntPtr pyArray = API.PyArray_FromArray
                (Marshal.UnsafeAddrOfPinnedArrayElement(values, 0), values.Length, type);

            _values.Free();

            return pyArray;
        }

        int IPyArrayApi.PyArray_ToArray(IntPtr o, Array values)
        {
            GCHandle _values = GCHandle.Alloc(values, GCHandleType.Pinned);

            int iReturn = API.PyArray_ToArray
                (o, Marshal.UnsafeAddrOfPinnedArrayElement(values, 0), values.Length);

            _values.Free();

            return iReturn;
        }

        #endregion
    }

    #endregion
}
