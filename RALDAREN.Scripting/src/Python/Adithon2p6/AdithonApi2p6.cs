#region no PrettyPrint
// ReSharper disable InconsistentNaming
#endregion
using System;
using System.Runtime.InteropServices;


namespace RALDAREN.Scripting.Python.Adithon2p6 {
    /// <summary>
    /// Static P/Invoke surface over two native libraries: entry points named after the Python 2 C
    /// API, plus a separate set of array helpers. Every C string parameter here is an IntPtr, so
    /// callers pass a pointer to a null-terminated byte buffer they allocate and free themselves.
    /// </summary>
    static internal class AdithonApi2p6
    {
        /// <summary>
        /// Resolved by the runtime's native library search when a method bound to it is first
        /// called; the name has no path, so the DLL must be found next to the application or on the
        /// search path.
        /// </summary>
        private const string AdithonDll = "adithon26.dll";
        /// <summary>
        /// A second native library that holds only the Raldaren-prefixed array entry points at the
        /// end of this class.
        /// </summary>
        private const string AdithonArrayApi = "adipyarray26.dll";

        /// <summary>
        /// Runs the text in the __main__ module and returns 0 on success or -1 if Python raised;
        /// the error is printed and cleared, so PyErr_Fetch cannot retrieve it afterwards. Winapi
        /// selects the platform default convention, stdcall on Windows.
        /// </summary>
        [DllImport(AdithonDll, EntryPoint = "PyRun_SimpleString", CallingConvention = CallingConvention.Winapi)]
        public static extern int PyRun_SimpleString(IntPtr command);

        /// <summary>
        /// Function forms of the reference-count macros: a borrowed PyObject* kept across calls
        /// needs an IncRef, and every owned reference needs a matching DecRef when released.
        /// </summary>
        [DllImport(AdithonDll, EntryPoint = "Py_IncRef", CallingConvention = CallingConvention.Winapi)]
        public static extern void Py_IncRef(IntPtr o);

        [DllImport(AdithonDll, EntryPoint = "Py_DecRef", CallingConvention = CallingConvention.Winapi)]
        public static extern void Py_DecRef(IntPtr o);
        
        /// <summary>
        /// Returns a borrowed pointer to the pending exception type, or zero when none is set; it
        /// does not clear the error.
        /// </summary>
        [DllImport(AdithonDll, EntryPoint = "PyErr_Occurred", CallingConvention = CallingConvention.Winapi)]
        public static extern IntPtr PyErr_Occurred();

        [DllImport(AdithonDll, EntryPoint = "PyErr_Clear", CallingConvention = CallingConvention.Winapi)]
        public static extern void PyErr_Clear();
        
        /// <summary>
        /// On return the three refs hold new references to the exception type, value and traceback,
        /// any of which may be zero, and the error indicator is cleared; the caller must DecRef the
        /// non-zero ones.
        /// </summary>
        [DllImport(AdithonDll, EntryPoint = "PyErr_Fetch", CallingConvention = CallingConvention.Winapi)]
        public static extern void PyErr_Fetch(ref IntPtr ptype, ref IntPtr pvalue, ref IntPtr ptraceback);
        
        /// <summary>
        /// Returns a new reference to the module, or zero with an exception set on failure.
        /// </summary>
        [DllImport(AdithonDll, EntryPoint = "PyImport_ImportModule", CallingConvention = CallingConvention.Winapi)]
        public static extern IntPtr PyImport_ImportModule(IntPtr name);
        
        [DllImport(AdithonDll, EntryPoint = "PyImport_ImportModuleEx", CallingConvention = CallingConvention.Winapi)]
        public static extern IntPtr PyImport_ImportModuleEx(IntPtr name, IntPtr globals, IntPtr locals, IntPtr fromlist);
        
        [DllImport(AdithonDll, EntryPoint = "PyImport_Import", CallingConvention = CallingConvention.Winapi)]
        public static extern IntPtr PyImport_Import(IntPtr name);

        [DllImport(AdithonDll, EntryPoint = "PyImport_ReloadModule", CallingConvention = CallingConvention.Winapi)]
        public static extern IntPtr PyImport_ReloadModule(IntPtr m);

        /// <summary>
        /// Returns a borrowed reference and creates an empty module if the name is not already
        /// registered; it runs no import code and must not be DecRef'd.
        /// </summary>
        [DllImport(AdithonDll, EntryPoint = "PyImport_AddModule", CallingConvention = CallingConvention.Winapi)]
        public static extern IntPtr PyImport_AddModule(IntPtr name);
        
        /// <summary>
        /// Borrowed reference to the interpreter's sys.modules dictionary.
        /// </summary>
        [DllImport(AdithonDll, EntryPoint="PyImport_GetModuleDict", CallingConvention = CallingConvention.Winapi)]
        public static extern IntPtr PyImport_GetModuleDict();
        
        /// <summary>
        /// Returns 1 or 0 and never raises; here attr_name is a Python string object, while the
        /// ...String variants take a C string pointer.
        /// </summary>
        [DllImport(AdithonDll, EntryPoint = "PyObject_HasAttr", CallingConvention = CallingConvention.Winapi)]
        public static extern int PyObject_HasAttr(IntPtr o, IntPtr attr_name);
        
        [DllImport(AdithonDll, EntryPoint = "PyObject_HasAttrString", CallingConvention = CallingConvention.Winapi)]
        public static extern int PyObject_HasAttrString(IntPtr o, IntPtr attr_name);
        
        /// <summary>
        /// New reference to the attribute value, or zero with AttributeError set.
        /// </summary>
        [DllImport(AdithonDll, EntryPoint = "PyObject_GetAttr", CallingConvention = CallingConvention.Winapi)]
        public static extern IntPtr PyObject_GetAttr(IntPtr o, IntPtr attr_name);
        
        [DllImport(AdithonDll, EntryPoint = "PyObject_GetAttrString", CallingConvention = CallingConvention.Winapi)]
        public static extern IntPtr PyObject_GetAttrString(IntPtr o, IntPtr attr_name);
        
        [DllImport(AdithonDll, EntryPoint = "PyObject_SetAttr", CallingConvention = CallingConvention.Winapi)]
        public static extern int PyObject_SetAttr(IntPtr o, IntPtr attr_name, IntPtr v);

        [DllImport(AdithonDll, EntryPoint = "PyObject_SetAttrString", CallingConvention = CallingConvention.Winapi)]
        public static extern int PyObject_SetAttrString(IntPtr o, IntPtr attr_name, IntPtr v);
        
        // The delete calls are macros that set no value, so they bind to the set calls.
        [DllImport(AdithonDll, EntryPoint = "PyObject_SetAttr", CallingConvention =CallingConvention.Winapi)]
        public static extern int PyObject_DelAttr(IntPtr o, IntPtr attr_name, IntPtr v);
        
        /// <summary>
        /// Bound to PyObject_SetAttrString, so it deletes only when v is IntPtr.Zero; any other v
        /// sets the attribute instead.
        /// </summary>
        [DllImport(AdithonDll, EntryPoint = "PyObject_SetAttrString", CallingConvention =CallingConvention.Winapi)]
        public static extern int PyObject_DelAttrString(IntPtr o, IntPtr attr_name, IntPtr v);
        
        /// <summary>
        /// New reference to str(o); read its text with PyString_AsString before releasing it.
        /// </summary>
        [DllImport(AdithonDll, EntryPoint = "PyObject_Str", CallingConvention=CallingConvention.Winapi)]
        public static extern IntPtr PyObject_Str(IntPtr o);

        [DllImport(AdithonDll, EntryPoint = "PyCallable_Check", CallingConvention=CallingConvention.Winapi)]
        public static extern int PyCallable_Check(IntPtr o);

        /// <summary>
        /// args must be a tuple, or IntPtr.Zero for a call without arguments; the result is a new
        /// reference, or zero if the call raised.
        /// </summary>
        [DllImport(AdithonDll, EntryPoint = "PyObject_CallObject", CallingConvention = CallingConvention.Winapi)]
        public static extern IntPtr PyObject_CallObject(IntPtr callable_object, IntPtr args);

        [DllImport(AdithonDll, EntryPoint = "PyObject_Type", CallingConvention = CallingConvention.Winapi)]
        public static extern IntPtr PyObject_Type(IntPtr o);

        [DllImport(AdithonDll, EntryPoint = "PyObject_Dir", CallingConvention = CallingConvention.Winapi)]
        public static extern IntPtr PyObject_Dir(IntPtr o);

        [DllImport(AdithonDll, EntryPoint = "PySequence_Size", CallingConvention = CallingConvention.Winapi)]
        public static extern int PySequence_Size(IntPtr o);
                
        /// <summary>
        /// Unlike PyTuple_GetItem and PyList_GetItem, this returns a new reference that the caller
        /// must release.
        /// </summary>
        [DllImport(AdithonDll, EntryPoint = "PySequence_GetItem", CallingConvention = CallingConvention.Winapi)]
        public static extern IntPtr PySequence_GetItem(IntPtr o, int i);
        
        /// <summary>
        /// Does not steal v; the sequence takes its own reference.
        /// </summary>
        [DllImport(AdithonDll, EntryPoint = "PySequence_SetItem", CallingConvention = CallingConvention.Winapi)]
        public static extern int PySequence_SetItem(IntPtr o, int i, IntPtr v);
        
        [DllImport(AdithonDll, EntryPoint = "PySequence_DelItem", CallingConvention = CallingConvention.Winapi)]
        public static extern int PySequence_DelItem(IntPtr o, int i);
        
        [DllImport(AdithonDll, EntryPoint = "PySequence_Contains", CallingConvention = CallingConvention.Winapi)]
        public static extern int PySequence_Contains(IntPtr o, IntPtr value);
        
        [DllImport(AdithonDll, EntryPoint = "PySequence_Index", CallingConvention = CallingConvention.Winapi)]
        public static extern int PySequence_Index(IntPtr o, IntPtr value);

        [DllImport(AdithonDll, EntryPoint = "PySequence_GetSlice", CallingConvention = CallingConvention.Winapi)]
        public static extern IntPtr PySequence_GetSlice(IntPtr o, int i1, int i2);
        
        [DllImport(AdithonDll, EntryPoint = "PySequence_SetSlice", CallingConvention = CallingConvention.Winapi)]
        public static extern int PySequence_SetSlice(IntPtr o, int i1, int i2, IntPtr v);
        
        [DllImport(AdithonDll, EntryPoint = "PySequence_List", CallingConvention = CallingConvention.Winapi)]
        public static extern IntPtr PySequence_List(IntPtr o);
        
        [DllImport(AdithonDll, EntryPoint = "PySequence_Tuple", CallingConvention = CallingConvention.Winapi)]
        public static extern IntPtr PySequence_Tuple(IntPtr o);
        
        /// <summary>
        /// The C long parameter is marshalled as a 32-bit int; the result is a new reference to an
        /// integer object.
        /// </summary>
        [DllImport(AdithonDll, EntryPoint = "PyInt_FromLong", CallingConvention = CallingConvention.Winapi)]
        public static extern IntPtr PyInt_FromLong(int ival);
        
        /// <summary>
        /// Returns -1 both for a real -1 and on failure, so PyErr_Occurred must be checked to tell
        /// the two apart.
        /// </summary>
        [DllImport(AdithonDll, EntryPoint = "PyInt_AsLong", CallingConvention = CallingConvention.Winapi)]
        public static extern int PyInt_AsLong(IntPtr o);
        
        [DllImport(AdithonDll, EntryPoint = "PyFloat_FromDouble", CallingConvention = CallingConvention.Winapi)]
        public static extern IntPtr PyFloat_FromDouble(double v);
        
        /// <summary>
        /// Returns -1.0 on failure as well, with the same PyErr_Occurred check needed.
        /// </summary>
        [DllImport(AdithonDll, EntryPoint = "PyFloat_AsDouble", CallingConvention = CallingConvention.Winapi)]
        public static extern double PyFloat_AsDouble(IntPtr pyfloat);
        
        /// <summary>
        /// Copies the null-terminated bytes at v into a new string object, so the caller's buffer
        /// can be freed right after the call.
        /// </summary>
        [DllImport(AdithonDll, EntryPoint = "PyString_FromString", CallingConvention = CallingConvention.Winapi)]
        public static extern IntPtr PyString_FromString(IntPtr v);
        
        /// <summary>
        /// Returns a pointer into the string object's own buffer; it is valid only while str is
        /// alive and must not be freed or written.
        /// </summary>
        [DllImport(AdithonDll, EntryPoint = "PyString_AsString", CallingConvention = CallingConvention.Winapi)]
        public static extern IntPtr PyString_AsString(IntPtr str);
        
        /// <summary>
        /// Creates a tuple with len empty slots; fill each slot with PyTuple_SetItem before passing
        /// the tuple to Python code.
        /// </summary>
        [DllImport(AdithonDll, EntryPoint = "PyTuple_New", CallingConvention = CallingConvention.Winapi)]
        public static extern IntPtr PyTuple_New(int len);
        
        [DllImport(AdithonDll, EntryPoint = "PyTuple_Size", CallingConvention = CallingConvention.Winapi)]
        public static extern int PyTuple_Size(IntPtr p);
        
        /// <summary>
        /// Borrowed reference; do not DecRef it.
        /// </summary>
        [DllImport(AdithonDll, EntryPoint = "PyTuple_GetItem", CallingConvention = CallingConvention.Winapi)]
        public static extern IntPtr PyTuple_GetItem(IntPtr p, int pos);
        
        /// <summary>
        /// Steals the reference to o even when the call fails, so the caller must not DecRef o
        /// afterwards.
        /// </summary>
        [DllImport(AdithonDll, EntryPoint = "PyTuple_SetItem", CallingConvention = CallingConvention.Winapi)]
        public static extern int PyTuple_SetItem(IntPtr p, int pos, IntPtr o);

        [DllImport(AdithonDll, EntryPoint = "PyTuple_GetSlice", CallingConvention = CallingConvention.Winapi)]
        public static extern IntPtr PyTuple_GetSlice(IntPtr p, int low, int high);

        [DllImport(AdithonDll, EntryPoint = "PyList_New", CallingConvention = CallingConvention.Winapi)]
        public static extern IntPtr PyList_New(int len);
        
        [DllImport(AdithonDll, EntryPoint = "PyList_Size", CallingConvention = CallingConvention.Winapi)]
        public static extern int PyList_Size(IntPtr list);
        
        /// <summary>
        /// Borrowed reference, valid while the list still holds the item.
        /// </summary>
        [DllImport(AdithonDll, EntryPoint = "PyList_GetItem", CallingConvention = CallingConvention.Winapi)]
        public static extern IntPtr PyList_GetItem(IntPtr list, int pos);
                
        /// <summary>
        /// Steals o like PyTuple_SetItem, and drops whatever reference the slot held before.
        /// </summary>
        [DllImport(AdithonDll, EntryPoint = "PyList_SetItem", CallingConvention = CallingConvention.Winapi)]
        public static extern int PyList_SetItem(IntPtr list, int pos, IntPtr o);

        [DllImport(AdithonDll, EntryPoint = "PyList_GetSlice", CallingConvention = CallingConvention.Winapi)]
        public static extern IntPtr PyList_GetSlice(IntPtr list, int low, int high);
        
        [DllImport(AdithonDll, EntryPoint = "PyList_SetSlice", CallingConvention = CallingConvention.Winapi)]
        public static extern int PyList_SetSlice(IntPtr list, int low, int high, IntPtr itemlist);
        
        [DllImport(AdithonDll, EntryPoint = "PyList_Insert", CallingConvention = CallingConvention.Winapi)]
        public static extern int PyList_Insert(IntPtr list, int index, IntPtr item);
        
        [DllImport(AdithonDll, EntryPoint = "PyList_Append", CallingConvention = CallingConvention.Winapi)]
        public static extern int PyList_Append(IntPtr list, IntPtr item);
        
        /// <summary>
        /// Sort and Reverse change the list in place and return 0, or -1 on error.
        /// </summary>
        [DllImport(AdithonDll, EntryPoint = "PyList_Sort", CallingConvention = CallingConvention.Winapi)]
        public static extern int PyList_Sort(IntPtr list);
        
        [DllImport(AdithonDll, EntryPoint = "PyList_Reverse", CallingConvention = CallingConvention.Winapi)]
        public static extern int PyList_Reverse(IntPtr list);
        
        [DllImport(AdithonDll, EntryPoint = "PyList_AsTuple", CallingConvention = CallingConvention.Winapi)]
        public static extern IntPtr PyList_AsTuple(IntPtr list);
        
        [DllImport(AdithonDll, EntryPoint = "PyDict_New", CallingConvention = CallingConvention.Winapi)]
        public static extern IntPtr PyDict_New();
        
        [DllImport(AdithonDll, EntryPoint = "PyDict_Clear", CallingConvention = CallingConvention.Winapi)]
        public static extern void PyDict_Clear(IntPtr p);

        [DllImport(AdithonDll, EntryPoint = "PyDict_Contains", CallingConvention = CallingConvention.Winapi)]
        public static extern int PyDict_Contains(IntPtr p, IntPtr key);

        [DllImport(AdithonDll, EntryPoint = "PyDict_Copy", CallingConvention = CallingConvention.Winapi)]
        public static extern IntPtr PyDict_Copy(IntPtr p);

        [DllImport(AdithonDll, EntryPoint = "PyDict_SetItem", CallingConvention = CallingConvention.Winapi)]
        public static extern int PyDict_SetItem(IntPtr p, IntPtr key, IntPtr val);

        /// <summary>
        /// key is a C string pointer; val is not stolen, because the dictionary takes its own
        /// reference.
        /// </summary>
        [DllImport(AdithonDll, EntryPoint = "PyDict_SetItemString", CallingConvention = CallingConvention.Winapi)]
        public static extern int PyDict_SetItemString(IntPtr p, IntPtr key, IntPtr val);

        [DllImport(AdithonDll, EntryPoint = "PyDict_DelItem", CallingConvention = CallingConvention.Winapi)]
        public static extern int PyDict_DelItem(IntPtr p, IntPtr key);

        [DllImport(AdithonDll, EntryPoint = "PyDict_DelItemString", CallingConvention = CallingConvention.Winapi)]
        public static extern int PyDict_DelItemString(IntPtr p, IntPtr key);
        
        /// <summary>
        /// Returns a borrowed reference, or zero when the key is missing; a missing key sets no
        /// exception.
        /// </summary>
        [DllImport(AdithonDll, EntryPoint = "PyDict_GetItem", CallingConvention = CallingConvention.Winapi)]
        public static extern IntPtr PyDict_GetItem(IntPtr p, IntPtr key);

        [DllImport(AdithonDll, EntryPoint = "PyDict_GetItemString", CallingConvention = CallingConvention.Winapi)]
        public static extern IntPtr PyDict_GetItemString(IntPtr p, IntPtr key);

        /// <summary>
        /// Items, Keys and Values each return a new list reference holding a snapshot of the
        /// dictionary.
        /// </summary>
        [DllImport(AdithonDll, EntryPoint = "PyDict_Items", CallingConvention = CallingConvention.Winapi)]
        public static extern IntPtr PyDict_Items(IntPtr p);

        [DllImport(AdithonDll, EntryPoint = "PyDict_Keys", CallingConvention = CallingConvention.Winapi)]
        public static extern IntPtr PyDict_Keys(IntPtr p);

        [DllImport(AdithonDll, EntryPoint = "PyDict_Values", CallingConvention = CallingConvention.Winapi)]
        public static extern IntPtr PyDict_Values(IntPtr p);

        [DllImport(AdithonDll, EntryPoint = "PyDict_Size", CallingConvention = CallingConvention.Winapi)]
        public static extern int PyDict_Size(IntPtr p);
        
        [DllImport(AdithonDll, EntryPoint = "PyMethod_New", CallingConvention = CallingConvention.Winapi)]
        public static extern IntPtr PyMethod_New(IntPtr func, IntPtr self, IntPtr cls);

        [DllImport(AdithonDll, EntryPoint = "PyMethod_Class", CallingConvention = CallingConvention.Winapi)]
        public static extern IntPtr PyMethod_Class(IntPtr meth);

        [DllImport(AdithonDll, EntryPoint = "PyModule_New", CallingConvention = CallingConvention.Winapi)]
        public static extern IntPtr PyModule_New(IntPtr name);
         
        /// <summary>
        /// Borrowed reference to the module's namespace dictionary.
        /// </summary>
        [DllImport(AdithonDll, EntryPoint = "PyModule_GetDict", CallingConvention = CallingConvention.Winapi)]
        public static extern IntPtr PyModule_GetDict(IntPtr module);
        
        /// <summary>
        /// Returns a char pointer owned by the module; copy it with Marshal.PtrToStringAnsi and do
        /// not free it.
        /// </summary>
        [DllImport(AdithonDll, EntryPoint = "PyModule_GetName", CallingConvention = CallingConvention.Winapi)]
        public static extern IntPtr PyModule_GetName(IntPtr module);
        
        [DllImport(AdithonDll, EntryPoint = "PyModule_GetFilename", CallingConvention = CallingConvention.Winapi)]
        public static extern IntPtr PyModule_GetFilename(IntPtr module);
        
        /// <summary>
        /// Steals the reference to value when it succeeds.
        /// </summary>
        [DllImport(AdithonDll, EntryPoint = "PyModule_AddObject", CallingConvention = CallingConvention.Winapi)]
        public static extern int PyModule_AddObject(IntPtr module, IntPtr name, IntPtr value);

        [DllImport(AdithonDll, EntryPoint = "PyModule_AddIntConstant", CallingConvention=CallingConvention.Winapi)]
        public static extern int PyModule_AddIntConstant(IntPtr module, IntPtr name, int value);
        
        [DllImport(AdithonDll, EntryPoint = "PyModule_AddStringConstant", CallingConvention = CallingConvention.Winapi)]
        public static extern int PyModule_AddStringConstant (IntPtr module, IntPtr name, IntPtr value);
                
        /// <summary>
        /// Object, import and run calls in this class need the interpreter to have been initialized
        /// first.
        /// </summary>
        [DllImport(AdithonDll, EntryPoint = "Py_Initialize", CallingConvention = CallingConvention.Winapi)]
        public static extern void Py_Initialize();

        /// <summary>
        /// initsigs 0 skips installing Python's signal handlers; 1 behaves like Py_Initialize.
        /// </summary>
        [DllImport(AdithonDll, EntryPoint = "Py_InitializeEx", CallingConvention = CallingConvention.Winapi)]
        public static extern void Py_InitializeEx(int initsigs);
        
        [DllImport(AdithonDll, EntryPoint = "Py_IsInitialized", CallingConvention = CallingConvention.Winapi)]
        public static extern int Py_IsInitialized();
                        
        /// <summary>
        /// After this call, every object pointer obtained from the interpreter is invalid.
        /// </summary>
        [DllImport(AdithonDll, EntryPoint = "Py_Finalize", CallingConvention = CallingConvention.Winapi)]
        public static extern void Py_Finalize();

        /// <summary>
        /// Kept private; the public Py_GetVersion wraps it and converts the pointer to a managed
        /// string.
        /// </summary>
        [DllImport(AdithonDll, EntryPoint = "Py_GetVersion", CallingConvention = CallingConvention.Winapi)]
        private static extern IntPtr _Py_GetVersion();
        public static string Py_GetVersion()
        {
            var ptr = _Py_GetVersion();
            // A null pointer yields an empty string; otherwise the text is copied as ANSI, and the
            // native buffer is left to the runtime and not freed.
            return !IntPtr.Zero.Equals(ptr) ? Marshal.PtrToStringAnsi(ptr) : "";
        }

        [DllImport(AdithonDll, EntryPoint="Py_GetPrefix", CallingConvention = CallingConvention.Winapi)]
        public static extern IntPtr Py_GetPrefix();

        [DllImport(AdithonDll, EntryPoint = "Py_SetPrefix", CallingConvention = CallingConvention.Winapi)]
        public static extern void Py_SetPrefix(IntPtr value);

        /// <summary>
        /// Has effect only before initialization; the runtime keeps the pointer instead of copying
        /// the text, so the buffer behind value must stay allocated while the interpreter runs.
        /// </summary>
        [DllImport(AdithonDll, EntryPoint = "Py_SetPythonHome", CallingConvention = CallingConvention.Winapi)]
        public static extern void Py_SetPythonHome(IntPtr value);
     

        /// <summary>
        /// Bound to the array library instead of the interpreter DLL, and wrapped the same way as
        /// Py_GetVersion.
        /// </summary>
        [DllImport(AdithonArrayApi, EntryPoint = "RaldarenPy_GetVersion", CallingConvention = CallingConvention.Winapi)]
        private static extern IntPtr _PyArray_GetVersion();
        public static string PyArray_GetVersion() {
            var ptr = _PyArray_GetVersion();
            return !IntPtr.Zero.Equals(ptr) ? Marshal.PtrToStringAnsi(ptr) : "";
        }

        [DllImport(AdithonArrayApi, EntryPoint = "RaldarenPyArray_Import", CallingConvention = CallingConvention.Winapi)]
        public static extern int PyArray_Import();

        [DllImport(AdithonArrayApi, EntryPoint = "RaldarenPyArray_Size", CallingConvention = CallingConvention.Winapi)]
        public static extern int PyArray_Size(IntPtr o);

        [DllImport(AdithonArrayApi, EntryPoint = "RaldarenPyArray_GetType", CallingConvention = CallingConvention.Winapi)]
        public static extern int PyArray_GetType(IntPtr o);

        /// <summary>
        /// values is unmanaged memory and length its element count; the meaning of the type code is
        /// set by the native library, not here.
        /// </summary>
        [DllImport(AdithonArrayApi, EntryPoint = "RaldarenPyArray_FromArray", CallingConvention = CallingConvention.Winapi)]
        public static extern IntPtr PyArray_FromArray(IntPtr values, int length, int type);

        /// <summary>
        /// values must be caller-allocated unmanaged memory sized for length elements; the int
        /// result is passed back unchanged.
        /// </summary>
        [DllImport(AdithonArrayApi, EntryPoint = "RaldarenPyArray_ToArray", CallingConvention = CallingConvention.Winapi)]
        public static extern int PyArray_ToArray(IntPtr o, IntPtr values, int length);
       
    }
}
