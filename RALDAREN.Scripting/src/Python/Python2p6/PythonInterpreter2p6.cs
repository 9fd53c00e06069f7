/*
 * Implements the Python 2.6 back end of the interpreter abstraction. The constructor locates the
 * 2.6 install path in the registry and loads its DLL by full path, and each API interface method
 * then forwards to the static bindings, converting managed strings to temporary ANSI memory and
 * copying returned C strings. Callers construct the instance, call Initialize before any object
 * call, and call Close last; Close captures any pending error before Py_Finalize and throws it
 * afterwards. GetLastError and ToPyObject turn raw pointers back into typed wrapper objects,
 * choosing the wrapper from the printed name of the object's type. GetApiInterface hands out this
 * same instance for every API interface the class implements.
 */
using RALDAREN.Scripting.Python._ApiInterfaces;
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace RALDAREN.Scripting.Python.Python2p6
{
    #region PythonInterpreter2p6
    /// <summary>
    /// Each API interface is implemented explicitly, so those methods can be reached only through
    /// an interface reference, such as the one GetApiInterface returns.
    /// </summary>
    internal class PythonInterpreter2p6 : PythonInterpreter,
        IPyImportApi, IPyObjectApi, IPySequenceApi,
        IPyIntApi, IPyFloatApi, IPyStringApi, IPyTupleApi, IPyListApi, IPyDictApi, IPyMethodApi,
        IPyModuleApi, IPyArrayApi
    {
        /// <summary>
        /// Set once in the constructor and returned unchanged by Version.
        /// </summary>
        private string _version;

        #region Internal Constructor for the Python Interpretter.
        /// <summary>
        /// Fails with a PyException wrapping the cause when no install path is registered, when
        /// reading the registry fails, or when the runtime cannot be bound for Py_GetVersion.
        /// </summary>
        internal PythonInterpreter2p6():
            base("Python 2.6", InterpreterBuildType.Python)
        {
            try
            {
                // Checks the machine-wide registration first and falls back to the per-user one.
                // The empty value name reads the key's default value, and the null default makes a
                // missing key or value come back as null, which sends the fallback chain on or
                // ends it.
                object python26_path =
                    Microsoft.Win32.Registry.GetValue("HKEY_LOCAL_MACHINE\\SOFTWARE\\Python\\PythonCore\\2.6\\InstallPath", "", null) ??
                    Microsoft.Win32.Registry.GetValue("HKEY_CURRENT_USER\\SOFTWARE\\Python\\PythonCore\\2.6\\InstallPath", "", null);
            
                if (python26_path != null)
                {
                    string dll_name = System.IO.Path.Combine(python26_path.ToString(), "python26.dll");

                    // Loading by full path makes the bindings that name python26.dll bind to this
                    // copy. When the file is absent, nothing is loaded here, and the next call
                    // falls back to the normal DLL search, which can throw DllNotFoundException.
                    if (System.IO.File.Exists(dll_name))
                    {
                        RALDAREN.Scripting.Python._ApiInterfaces.Kernel32.LoadLibrary(dll_name);
                    }

                    // This is the first call through the bindings, so a runtime that cannot be
                    // found or bound fails here rather than later.
                    _version = PythonApi2p6.Py_GetVersion();
                }
                else
                {
                    // Thrown inside the try block, so it also reaches the caller wrapped in a
                    // PyException, with this exception as the inner exception.
                    throw new DllNotFoundException("Python 2.6 not found.");
                }
            }
            catch (Exception ex)
            {
                throw new PyException(ex.Message, ex);
            }
        }
        #endregion


        public override bool IsInitialized
        {
            get
            {
                // Nonzero from the native call means the runtime is running.
                return (PythonApi2p6.Py_IsInitialized() != 0);
            }
        }

        public override string Version
        {
            get
            {
                return _version;
            }
        }

        public override bool Initialize()
        {
            // Requests no optional packages, so PyArray_Import is skipped.
            return this.Initialize(PackageOptions.None);
        }

        #region INITIALIZATION API
        public override bool Initialize(PackageOptions imports)
        {
            // The runtime must be up before PyArray_Import runs. ThrowLastError runs after both
            // steps, so an error left by either one is handled before the state is reported.
            PythonApi2p6.Py_Initialize();
            // Only the NumPy bit is tested, so other bits in imports have no effect here.
            if ((imports & PackageOptions.NumPy) != 0)
            {
                PythonApi2p6.PyArray_Import();
            }
            ThrowLastError();
            return this.IsInitialized;
        }

        public override void Close()
        {
            // The pending error is fetched before Py_Finalize because building its message needs
            // live objects and type queries, and those pointers are invalid once the runtime shuts
            // down. The captured exception is thrown only afterwards, so shutdown still happens
            // when an error is pending.
            PyException ex = GetLastError();
            PythonApi2p6.Py_Finalize();
            if (ex != null) { throw ex; }
        }


        public override int PyRun_SimpleString(string command)
        {
            // The command is copied into unmanaged ANSI memory for the duration of the call, so
            // characters outside the system code page may not survive the conversion. The native
            // result is 0 on success, or -1 when the code raised; in that case the exception is
            // printed and not left pending.
            IntPtr pCommand = Marshal.StringToHGlobalAnsi(command);
            int n = PythonApi2p6.PyRun_SimpleString(pCommand);
            Marshal.FreeHGlobal(pCommand);
            return n;
        }
        #endregion

        #region IMPORT MODULE.
        /// <summary>
        /// Passes this interpreter and the file name unchanged to the PyModule constructor.
        /// </summary>
        public override PyModule ImportPyModule(string file_name)
        {
            return new PyModule(this, file_name);
        }

        #region OBJECT CREATION.
        /// <summary>
        /// Each factory passes this interpreter to the wrapper's constructor, so the new object is
        /// tied to this interpreter instance.
        /// </summary>
        public override PyInt CreatePyInt(int value)
        {
            return new PyInt(this, value);
        }

        public override PyFloat CreatePyFloat(double value)
        {
            return new PyFloat(this, value);
        }

        public override PyString CreatePyString(string value)
        {
            return new PyString(this, value);
        }

        public override PyTuple CreatePyTuple(int count)
        {
            return new PyTuple(this, count);
        }

        public override PyTuple CreatePyTuple(params PyObject[] values)
        {
            return new PyTuple(this, values);
        }

        public override PyList CreatePyList()
        {
            return new PyList(this);
        }

        public override PyList CreatePyList(int count)
        {
            return new PyList(this, count);
        }

        public override PyList CreatePyList(params PyObject[] values)
        {
            return new PyList(this, values);
        }

        public override PyDict CreatePyDict()
        {
            return new PyDict(this);
        }

        /// <summary>
        /// One overload per element type lets each typed array reach the matching PyArray
        /// constructor, and the params form also accepts values listed inline.
        /// </summary>
        public override PyArray CreatePyArray(params char[] values)
        {
            return new PyArray(this, values);
        }

        public override PyArray CreatePyArray(params double[] values)
        {
            return new PyArray(this, values);
        }

        public override PyArray CreatePyArray(params float[] values)
        {
            return new PyArray(this, values);
        }

        public override PyArray CreatePyArray(params int[] values)
        {
            return new PyArray(this, values);
        }

        public override PyArray CreatePyArray(params short[] values)
        {
            return new PyArray(this, values);
        }

        public override PyArray CreatePyArray(params byte[] values)
        {
            return new PyArray(this, values);
        }

        public override PyArray CreatePyArray(params uint[] values)
        {
            return new PyArray(this, values);
        }

        public override PyArray CreatePyArray(params ushort[] values)
        {
            return new PyArray(this, values);
        }
        #endregion
        //==========================================================
        IntPtr IPyImportApi.PyImport_ImportModule(string name)
        {
            // The name buffer is needed only during the call, so freeing it right after leaves the
            // returned module pointer unaffected. A zero result means the import failed and an
            // error is pending.
            IntPtr pName = Marshal.StringToHGlobalAnsi(name);
            IntPtr pModule = PythonApi2p6.PyImport_ImportModule(pName);
            Marshal.FreeHGlobal(pName);
            return pModule;
        }

        /// <summary>
        /// These pointer overloads pass their arguments through untouched; marshalling strings is
        /// left to the caller.
        /// </summary>
        IntPtr IPyImportApi.PyImport_ImportModuleEx(IntPtr name, IntPtr globals, IntPtr locals, IntPtr fromlist)
        {
            return PythonApi2p6.PyImport_ImportModuleEx(
                name,
                globals,
                locals,
                fromlist);
        }

        IntPtr IPyImportApi.PyImport_Import(IntPtr name)
        {
            return PythonApi2p6.PyImport_Import(name);
        }

        IntPtr IPyImportApi.PyImport_ReloadModule(IntPtr m)
        {
            return PythonApi2p6.PyImport_ReloadModule(m);
        }

        IntPtr IPyImportApi.PyImport_AddModule(IntPtr name)
        {
            return PythonApi2p6.PyImport_AddModule(name);
        }

        IntPtr IPyImportApi.PyImport_GetModuleDict()
        {
            return PythonApi2p6.PyImport_GetModuleDict();
        }
        #endregion

        #region OBJECT TYPE API.
        int IPyObjectApi.PyObject_HasAttr(IntPtr o, IntPtr attr_name)
        {
            return PythonApi2p6.PyObject_HasAttr(o, attr_name);
        }

        int IPyObjectApi.PyObject_HasAttrString(IntPtr o, string attr_name)
        {
            // The String methods in this class share one pattern: allocate an ANSI copy, make the
            // call, free the copy, then return the native result as it is.
            IntPtr pAttr_name = Marshal.StringToHGlobalAnsi(attr_name);
            int n = PythonApi2p6.PyObject_HasAttrString(o, pAttr_name);
            Marshal.FreeHGlobal(pAttr_name);
            return n;
        }

        IntPtr IPyObjectApi.PyObject_GetAttr(IntPtr o, IntPtr attr_name)
        {
            return PythonApi2p6.PyObject_GetAttr(o, attr_name);
        }

        IntPtr IPyObjectApi.PyObject_GetAttrString(IntPtr o, string attr_name)
        {
            IntPtr pAttr_name = Marshal.StringToHGlobalAnsi(attr_name);
            IntPtr p = PythonApi2p6.PyObject_GetAttrString(o, pAttr_name);
            Marshal.FreeHGlobal(pAttr_name);
            return p;
        }

        int IPyObjectApi.PyObject_SetAttr(IntPtr o, IntPtr attr_name, IntPtr v)
        {
            return PythonApi2p6.PyObject_SetAttr(o, attr_name, v);
        }

        int IPyObjectApi.PyObject_SetAttrString(IntPtr o, string attr_name, IntPtr v)
        {
            IntPtr pAttr_name = Marshal.StringToHGlobalAnsi(attr_name);
            int n = PythonApi2p6.PyObject_SetAttrString(o, pAttr_name, v);
            Marshal.FreeHGlobal(pAttr_name);
            return n;
        }

        int IPyObjectApi.PyObject_DelAttr(IntPtr o, IntPtr attr_name)
        {
            // A zero value pointer is what turns the set call into a delete, which is how the C
            // macro is defined.
            return PythonApi2p6.PyObject_DelAttr(o, attr_name, IntPtr.Zero);
        }

        int IPyObjectApi.PyObject_DelAttrString(IntPtr o, string attr_name)
        {
            IntPtr pAttr_name = Marshal.StringToHGlobalAnsi(attr_name);
            // Same zero-value convention as PyObject_DelAttr, applied to a name given as a managed
            // string.
            int n = PythonApi2p6.PyObject_DelAttrString(o, pAttr_name, IntPtr.Zero);
            Marshal.FreeHGlobal(pAttr_name);
            return n;
        }

        IntPtr IPyObjectApi.PyObject_Str(IntPtr o)
        {
            return PythonApi2p6.PyObject_Str(o);
        }

        int IPyObjectApi.PyCallable_Check(IntPtr o)
        {
            return PythonApi2p6.PyCallable_Check(o);
        }

        IntPtr IPyObjectApi.PyObject_CallObject(IntPtr callable_object, IntPtr args)
        {
            // A zero args pointer calls with no arguments; the result is a new reference, or zero
            // with an error pending.
            return PythonApi2p6.PyObject_CallObject(callable_object, args);
        }

        IntPtr IPyObjectApi.PyObject_Type(IntPtr o)
        {
            return PythonApi2p6.PyObject_Type(o);
        }

        IntPtr IPyObjectApi.PyObject_Dir(IntPtr o)
        {
            return PythonApi2p6.PyObject_Dir(o);
        }
        #endregion

        #region SEQUENCE TYPE API.
        int IPySequenceApi.PySequence_Size(IntPtr o)
        {
            return PythonApi2p6.PySequence_Size(o);
        }

        IntPtr IPySequenceApi.PySequence_GetItem(IntPtr o, int i)
        {
            return PythonApi2p6.PySequence_GetItem(o, i);
        }

        int IPySequenceApi.PySequence_SetItem(IntPtr o, int i, IntPtr v)
        {
            return PythonApi2p6.PySequence_SetItem(o, i, v);
        }

        int IPySequenceApi.PySequence_DelItem(IntPtr o, int i)
        {
            return PythonApi2p6.PySequence_DelItem(o, i);
        }

        int IPySequenceApi.PySequence_Contains(IntPtr o, IntPtr value)
        {
            return PythonApi2p6.PySequence_Contains(o, value);
        }

        int IPySequenceApi.PySequence_Index(IntPtr o, IntPtr value)
        {
            return PythonApi2p6.PySequence_Index(o, value);
        }

        IntPtr IPySequenceApi.PySequence_GetSlice(IntPtr o, int i1, int i2)
        {
            return PythonApi2p6.PySequence_GetSlice(o, i1, i2);
        }

        int IPySequenceApi.PySequence_SetSlice(IntPtr o, int i1, int i2, IntPtr v)
        {
            return PythonApi2p6.PySequence_SetSlice(o, i1, i2, v);
        }

        IntPtr IPySequenceApi.PySequence_List(IntPtr o)
        {
            return PythonApi2p6.PySequence_List(o);
        }

        IntPtr IPySequenceApi.PySequence_Tuple(IntPtr o)
        {
            return PythonApi2p6.PySequence_Tuple(o);
        }
        #endregion

        #region INT TYPE API
        IntPtr IPyIntApi.PyInt_FromLong(int ival)
        {
            return PythonApi2p6.PyInt_FromLong(ival);
        }

        int IPyIntApi.PyInt_AsLong(IntPtr o)
        {
            return PythonApi2p6.PyInt_AsLong(o);
        }
        #endregion

        #region FLOAT TYPE API.
        IntPtr IPyFloatApi.PyFloat_FromDouble(double v)
        {
            return PythonApi2p6.PyFloat_FromDouble(v);
        }

        double IPyFloatApi.PyFloat_AsDouble(IntPtr pyfloat)
        {
            return PythonApi2p6.PyFloat_AsDouble(pyfloat);
        }
        #endregion

        #region STRING TYPE API.
        IntPtr IPyStringApi.PyString_FromString(string v)
        {
            // The runtime copies the bytes into a new string object, so freeing the buffer after
            // the call is fine.
            IntPtr pValue = Marshal.StringToHGlobalAnsi(v);
            IntPtr pString = PythonApi2p6.PyString_FromString(pValue);
            Marshal.FreeHGlobal(pValue);
            return pString;
        }

        string IPyStringApi.PyString_AsString(IntPtr str)
        {
            // The pointer belongs to the string object, and PtrToStringAnsi copies the text so the
            // managed result outlives that object.
            IntPtr pString = PythonApi2p6.PyString_AsString(str);
            if (!IntPtr.Zero.Equals(pString))
            {
                return Marshal.PtrToStringAnsi(pString);
            }
            else
            {
                // Zero means the argument was not a string and an error is pending. The empty
                // string is returned only when ThrowLastError returns instead of throwing.
                ThrowLastError();
                return "";
            }
        }
        #endregion

        #region TUPLE TYPE API.
        IntPtr IPyTupleApi.PyTuple_New(int len)
        {
            return PythonApi2p6.PyTuple_New(len);
        }

        int IPyTupleApi.PyTuple_Size(IntPtr p)
        {
            return PythonApi2p6.PyTuple_Size(p);
        }

        IntPtr IPyTupleApi.PyTuple_GetItem(IntPtr p, int pos)
        {
            return PythonApi2p6.PyTuple_GetItem(p, pos);
        }

        int IPyTupleApi.PyTuple_SetItem(IntPtr p, int pos, IntPtr o)
        {
            return PythonApi2p6.PyTuple_SetItem(p, pos, o);
        }

        IntPtr IPyTupleApi.PyTuple_GetSlice(IntPtr p, int low, int high)
        {
            return PythonApi2p6.PyTuple_GetSlice(p, low, high);
        }
        #endregion

        #region LIST TYPE API.
        IntPtr IPyListApi.PyList_New(int len)
        {
            return PythonApi2p6.PyList_New(len);
        }

        int IPyListApi.PyList_Size(IntPtr list)
        {
            return PythonApi2p6.PyList_Size(list);
        }

        IntPtr IPyListApi.PyList_GetItem(IntPtr list, int pos)
        {
            return PythonApi2p6.PyList_GetItem(list, pos);
        }

        int IPyListApi.PyList_SetItem(IntPtr list, int pos, IntPtr o)
        {
            return PythonApi2p6.PyList_SetItem(list, pos, o);
        }

        IntPtr IPyListApi.PyList_GetSlice(IntPtr list, int low, int high)
        {
            return PythonApi2p6.PyList_GetSlice(list, low, high);
        }

        int IPyListApi.PyList_SetSlice(IntPtr list, int low, int high, IntPtr itemlist)
        {
            return PythonApi2p6.PyList_SetSlice(list, low, high, itemlist);
        }

        int IPyListApi.PyList_Insert(IntPtr list, int index, IntPtr item)
        {
            return PythonApi2p6.PyList_Insert(list, index, item);
        }

        int IPyListApi.PyList_Append(IntPtr list, IntPtr item)
        {
            return PythonApi2p6.PyList_Append(list, item);
        }

        int IPyListApi.PyList_Sort(IntPtr list)
        {
            return PythonApi2p6.PyList_Sort(list);
        }

        int IPyListApi.PyList_Reverse(IntPtr list)
        {
            return PythonApi2p6.PyList_Reverse(list);
        }

        IntPtr IPyListApi.PyList_AsTuple(IntPtr list)
        {
            return PythonApi2p6.PyList_AsTuple(list);
        }
        #endregion

        #region DICT TYPE API.
        IntPtr IPyDictApi.PyDict_New()
        {
            return PythonApi2p6.PyDict_New();
        }

        void IPyDictApi.PyDict_Clear(IntPtr p)
        {
            PythonApi2p6.PyDict_Clear(p);
        }

        int IPyDictApi.PyDict_Contains(IntPtr p, IntPtr key)
        {
            return PythonApi2p6.PyDict_Contains(p, key);
        }

        IntPtr IPyDictApi.PyDict_Copy(IntPtr p)
        {
            return PythonApi2p6.PyDict_Copy(p);
        }

        int IPyDictApi.PyDict_SetItem(IntPtr p, IntPtr key, IntPtr val)
        {
            return PythonApi2p6.PyDict_SetItem(p, key, val);
        }

        int IPyDictApi.PyDict_SetItemString(IntPtr p, string key, IntPtr val)
        {
            // The runtime builds its own key string from the buffer during the call, so the buffer
            // can be freed right after.
            IntPtr pKey = Marshal.StringToHGlobalAnsi(key);
            int n = PythonApi2p6.PyDict_SetItemString(p, pKey, val);
            Marshal.FreeHGlobal(pKey);
            return n;
        }

        int IPyDictApi.PyDict_DelItem(IntPtr p, IntPtr key)
        {
            return PythonApi2p6.PyDict_DelItem(p, key);
        }

        int IPyDictApi.PyDict_DelItemString(IntPtr p, string key)
        {
            IntPtr pKey = Marshal.StringToHGlobalAnsi(key);
            int n = PythonApi2p6.PyDict_DelItemString(p, pKey);
            Marshal.FreeHGlobal(pKey);
            return n;
        }

        IntPtr IPyDictApi.PyDict_GetItem(IntPtr p, IntPtr key)
        {
            return PythonApi2p6.PyDict_GetItem(p, key);
        }

        IntPtr IPyDictApi.PyDict_GetItemString(IntPtr p, string key)
        {
            IntPtr pKey = Marshal.StringToHGlobalAnsi(key);
            // The item pointer is borrowed from the dictionary and does not depend on the key
            // buffer freed next. Zero means the key is missing.
            IntPtr pItem = PythonApi2p6.PyDict_GetItemString(p, pKey);
            Marshal.FreeHGlobal(pKey);
            return pItem;
        }

        IntPtr IPyDictApi.PyDict_Items(IntPtr p)
        {
            return PythonApi2p6.PyDict_Items(p);
        }

        IntPtr IPyDictApi.PyDict_Keys(IntPtr p)
        {
            return PythonApi2p6.PyDict_Keys(p);
        }

        IntPtr IPyDictApi.PyDict_Values(IntPtr p)
        {
            return PythonApi2p6.PyDict_Values(p);
        }

        int IPyDictApi.PyDict_Size(IntPtr p)
        {
            return PythonApi2p6.PyDict_Size(p);
        }
        #endregion
        
        #region METHOD AND CLASS API.
        IntPtr IPyMethodApi.PyMethod_New(IntPtr func, IntPtr self, IntPtr cls)
        {
            return PythonApi2p6.PyMethod_New(func, self, cls);
        }

        IntPtr IPyMethodApi.PyMethod_Class(IntPtr meth)
        {
            return PythonApi2p6.PyMethod_Class(meth);
        }
        #endregion
        
        #region MODULE TYPE API.
        IntPtr IPyModuleApi.PyModule_New(IntPtr name)
        {
            return PythonApi2p6.PyModule_New(name);
        }

        IntPtr IPyModuleApi.PyModule_GetDict(IntPtr module)
        {
            return PythonApi2p6.PyModule_GetDict(module);
        }

        string IPyModuleApi.PyModule_GetName(IntPtr module)
        {
            // The name lives inside the module and is copied here; a zero pointer is handled as in
            // PyString_AsString.
            IntPtr pName = PythonApi2p6.PyModule_GetName(module);
            if (!IntPtr.Zero.Equals(pName))
            {
                return Marshal.PtrToStringAnsi(pName);
            }
            else
            {
                ThrowLastError();
                return "";
            }
        }

        string IPyModuleApi.PyModule_GetFilename(IntPtr module)
        {
            // Same handling as PyModule_GetName: copy the text when the pointer is non-zero,
            // otherwise go through ThrowLastError and fall back to an empty string.
            IntPtr pFileName = PythonApi2p6.PyModule_GetFilename(module);
            if (!IntPtr.Zero.Equals(pFileName))
            {
                return Marshal.PtrToStringAnsi(pFileName);
            }
            else
            {
                ThrowLastError();
                return "";
            }
        }

        int IPyModuleApi.PyModule_AddObject(IntPtr module, string name, IntPtr value)
        {
            // Only the name is marshalled; the value pointer passes through, and the runtime takes
            // ownership of it on success.
            IntPtr pName = Marshal.StringToHGlobalAnsi(name);
            int n = PythonApi2p6.PyModule_AddObject(module, pName, value);
            Marshal.FreeHGlobal(pName);
            return n;
        }

        int IPyModuleApi.PyModule_AddIntConstant(IntPtr module, string name, int value)
        {
            IntPtr pName = Marshal.StringToHGlobalAnsi(name);
            int n = PythonApi2p6.PyModule_AddIntConstant(module, pName, value);
            Marshal.FreeHGlobal(pName);
            return n;
        }

        int IPyModuleApi.PyModule_AddStringConstant(IntPtr module, string name, string value)
        {
            // Both buffers stay allocated until the call returns, and the runtime makes its own
            // string object from the value, so both can then be freed.
            IntPtr pName = Marshal.StringToHGlobalAnsi(name);
            IntPtr pValue = Marshal.StringToHGlobalAnsi(value);
            int n = PythonApi2p6.PyModule_AddStringConstant(module, pName, pValue);
            Marshal.FreeHGlobal(pName);
            Marshal.FreeHGlobal(pValue);
            return n;
        }
        #endregion
        
        #region ARRAY TYPE API.
        int IPyArrayApi.PyArray_Size(IntPtr o)
        {
            return PythonApi2p6.PyArray_Size(o);
        }

        int IPyArrayApi.PyArray_GetType(IntPtr o)
        {
            return PythonApi2p6.PyArray_GetType(o);
        }

        IntPtr IPyArrayApi.PyArray_FromArray(Array values, int type)
        {
            // Pinning stops the garbage collector from moving the array while native code reads it
            // through the address of element zero. values.Length is the total element count, so a
            // 2x3 array passes 6.
            GCHandle pItems = GCHandle.Alloc(values, GCHandleType.Pinned);
            IntPtr o = PythonApi2p6.PyArray_FromArray(Marshal.UnsafeAddrOfPinnedArrayElement(values, 0), values.Length, type);
            // The pin is released as soon as the call returns, so the native side must not keep
            // the address.
            pItems.Free();
            return o;
        }

        int IPyArrayApi.PyArray_ToArray(IntPtr o, Array values)
        {
            // Same pinning as PyArray_FromArray, but here native code writes into the managed
            // array, with its Length passed as the buffer size.
            GCHandle pItems = GCHandle.Alloc(values, GCHandleType.Pinned);
            int n = PythonApi2p6.PyArray_ToArray(o, Marshal.UnsafeAddrOfPinnedArrayElement(values, 0), values.Length);
            pItems.Free();
            return n;
        }
        #endregion


        internal override void Py_IncRef(IntPtr o)
        {
            // Wrapper objects adjust reference counts through these overrides, which use the
            // function forms because the C macros cannot be bound.
            PythonApi2p6.Py_IncRef(o);
        }

        internal override void Py_DecRef(IntPtr o)
        {
            PythonApi2p6.Py_DecRef(o);
        }

        internal override PyAPIException GetLastError()
        {
            // Start at zero because PyErr_Fetch leaves a slot zero when that part of the error is
            // absent.
            IntPtr pType = IntPtr.Zero;
            IntPtr pValue = IntPtr.Zero;
            IntPtr pTraceback = IntPtr.Zero;
            PythonApi2p6.PyErr_Fetch(ref pType, ref pValue, ref pTraceback);
            // The fetched references are owned here, so new_ref is true. A null type means no
            // error was pending, and the method then returns null.
            PyObject type = ToPyObject(pType, true);
            if (type != null)
            {
                // ToPyObject maps None to null, so a None value or traceback takes the same branch
                // as an absent one.
                PyObject value = ToPyObject(pValue, true);
                PyTraceBack tb = ToPyObject(pTraceback, true) as PyTraceBack;
                string message;
                string st_trace;
                if (tb != null)
                {
                    if (value != null)
                    {
                        message = string.Format("Python error \"{0}\" in function \"{1}\" at line #{2}.\n\n    {3}", type, tb.Frame.Code.Name, tb.LineNumber, value);
                        st_trace = "Stack Trace:\n\n" + tb.GetStackTrace();
                        value.Dispose();
                    }
                    else
                    {
                        message = string.Format("Python error \"{0}\" in function \"{1}\" at line #{2}.", type, tb.Frame.Code.Name, tb.LineNumber);
                        st_trace = "Stack Trace:\n\n" + tb.GetStackTrace();
                    }
                    tb.Dispose();
                }
                else
                {
                    // Without a traceback, type T and value v give Python error "T" - v, and
                    // st_trace stays empty.
                    if (value != null)
                    {
                        message = string.Format("Python error \"{0}\" - {1}", type, value);
                        value.Dispose();
                    }
                    else
                    {
                        message = string.Format("Python error \"{0}\"", type);
                    }
                    st_trace = "";
                }
                // Each wrapper is disposed once its text is in the message, because the exception
                // keeps only strings.
                type.Dispose();
                // Leaves the interpreter with no pending error before the exception object is
                // handed back.
                PythonApi2p6.PyErr_Clear();//Clear python error
                // The exception is returned, not thrown, so callers such as Close decide when to
                // throw it.
                return new PyAPIException(message, st_trace);
            }
            else
            {
                return null;
            }
        }

        internal override PyObject ToPyObject(IntPtr ptr, bool new_ref)
        {
            // A zero pointer gets no wrapper, and no reference is taken over.
            if (IntPtr.Zero.Equals(ptr)) { return null; }
            // PyObject_Type returns a new reference, so this wrapper owns it, and the Dispose
            // right after the name is read releases it.
            PyTypeObject t = new PyTypeObject(this, PythonApi2p6.PyObject_Type(ptr), true);
            // Upper-casing makes the match ignore case: a type that prints as <type 'int'> becomes
            // <TYPE 'INT'> and yields a PyInt.
            string type = t.ToString().ToUpper();
            t.Dispose();
            // new_ref is passed on to each wrapper unchanged. A name with no case falls to
            // PyUnknown, so any non-zero pointer except None gets a wrapper.
            switch (type)
            {
                // Both this array type and NumPy's ndarray below map to PyArray.
                case "<TYPE 'ARRAY'>":
                    return new PyArray(this, ptr, new_ref);
                case "<TYPE 'CODE'>":
                    return new PyCode(this, ptr, new_ref);
                case "<TYPE 'DICT'>":
                    return new PyDict(this, ptr, new_ref);
                case "<TYPE 'FLOAT'>":
                    return new PyFloat(this, ptr, new_ref);
                case "<TYPE 'FRAME'>":
                    return new PyFrame(this, ptr, new_ref);
                case "<TYPE 'FUNCTION'>":
                    return new PyMethod(this, ptr, new_ref);
                case "<TYPE 'INT'>":
                    return new PyInt(this, ptr, new_ref);
                case "<TYPE 'LIST'>":
                    return new PyList(this, ptr, new_ref);
                case "<TYPE 'MODULE'>":
                    return new PyModule(this, ptr, new_ref);
                case "<TYPE 'NUMPY.NDARRAY'>":
                    return new PyArray(this, ptr, new_ref);
                // None becomes null, so callers cannot tell a None result from a missing one.
                case "<TYPE 'NONETYPE'>":
                    return null;
                case "<TYPE 'STR'>":
                    return new PyString(this, ptr, new_ref);
                case "<TYPE 'TRACEBACK'>":
                    return new PyTraceBack(this, ptr, new_ref);
                case "<TYPE 'TUPLE'>":
                    return new PyTuple(this, ptr, new_ref);
                case "<TYPE 'TYPE'>":
                    return new PyTypeObject(this, ptr, new_ref);
                default:
                    return new PyUnknown(this, ptr, new_ref);
            }
        }

        internal override object GetApiInterface(Type apiType)
        {
            // Returns this instance whenever it implements the requested type, as it does for each
            // API interface listed on the class; any other type is left to Convert.ChangeType.
            return apiType.IsInstanceOfType(this) ? this : Convert.ChangeType(this, apiType);
        }

    }
    #endregion
}
