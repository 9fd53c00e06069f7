/*
 * Binds the Python 2.6 C runtime and a companion native library as static P/Invoke entry points,
 * so managed code can drive an embedded interpreter through raw pointers. Every string argument is
 * an IntPtr, so callers must first marshal text to null-terminated ANSI memory and free it
 * afterwards. Object handles follow CPython's reference-counting rules, which differ per call
 * between new, borrowed and stolen references. The standard bindings state the Cdecl convention,
 * while the extended bindings state none and so use the platform default. Only Py_GetVersion gets
 * a managed wrapper here, which turns the returned C string into a managed string.
 */
using System;
using System.Runtime.InteropServices;


namespace RALDAREN.Scripting.Python.Python2p6
{
    /// <summary>
    /// Holds no state, so each call goes straight to whichever native module the loader bound the
    /// library name to.
    /// </summary>
    internal static class PythonApi2p6
    {
        /// <summary>
        /// Bound by module name only, so a copy already loaded under this name, such as the one the
        /// interpreter constructor loads by full path, is the one these calls reach.
        /// </summary>
        private const string DLL26 = "python26.dll";
        /// <summary>
        /// Native library holding the array entry points bound in the extended region.
        /// </summary>
        private const string DLL26_RALDAREN = "adipy26.dll";

        #region Standard Python API

	    // operating system API
	    [DllImport(DLL26, EntryPoint="PyRun_SimpleString", CallingConvention=CallingConvention.Cdecl)]
	    public static extern int PyRun_SimpleString(IntPtr command);
	    /// <summary>
	    /// Py_IncRef and Py_DecRef are the function forms of the reference-count macros, which
	    /// cannot be reached over P/Invoke; Py_DecRef does nothing for a zero pointer.
	    /// </summary>
	    [DllImport(DLL26, EntryPoint="Py_IncRef", CallingConvention=CallingConvention.Cdecl)] 
	    public static extern void Py_IncRef(IntPtr o);	    
	    [DllImport(DLL26, EntryPoint="Py_DecRef", CallingConvention=CallingConvention.Cdecl)] 
	    public static extern void Py_DecRef(IntPtr o);	    

	    // error API
	    [DllImport(DLL26, EntryPoint="PyErr_Occurred", CallingConvention=CallingConvention.Cdecl)]
	    public static extern IntPtr PyErr_Occurred();
	    [DllImport(DLL26, EntryPoint="PyErr_Clear", CallingConvention=CallingConvention.Cdecl)]
	    public static extern void PyErr_Clear();
	    /// <summary>
	    /// Moves the pending error's type, value and traceback to the caller as owned references
	    /// and clears the error indicator; a part that is absent comes back as zero, and all three
	    /// are zero when no error is pending.
	    /// </summary>
	    [DllImport(DLL26, EntryPoint="PyErr_Fetch", CallingConvention=CallingConvention.Cdecl)]
	    public static extern void PyErr_Fetch(ref IntPtr ptype, ref IntPtr pvalue, ref IntPtr ptraceback);

	    // import API
	    [DllImport(DLL26, EntryPoint="PyImport_ImportModule", CallingConvention=CallingConvention.Cdecl)]
	    public static extern IntPtr PyImport_ImportModule(IntPtr name);
	    [DllImport(DLL26, EntryPoint="PyImport_ImportModuleEx", CallingConvention=CallingConvention.Cdecl)]
	    public static extern IntPtr PyImport_ImportModuleEx(IntPtr name, IntPtr globals, IntPtr locals, IntPtr fromlist);
	    [DllImport(DLL26, EntryPoint="PyImport_Import", CallingConvention=CallingConvention.Cdecl)]
	    public static extern IntPtr PyImport_Import(IntPtr name);
	    [DllImport(DLL26, EntryPoint="PyImport_ReloadModule", CallingConvention=CallingConvention.Cdecl)]
	    public static extern IntPtr PyImport_ReloadModule(IntPtr m);
	    /// <summary>
	    /// Returns a borrowed reference to the entry in sys.modules, creating an empty module when
	    /// none exists; no file is loaded.
	    /// </summary>
	    [DllImport(DLL26, EntryPoint="PyImport_AddModule", CallingConvention=CallingConvention.Cdecl)]
	    public static extern IntPtr PyImport_AddModule(IntPtr name);
	    /// <summary>
	    /// Returns sys.modules as a borrowed reference.
	    /// </summary>
	    [DllImport(DLL26, EntryPoint="PyImport_GetModuleDict", CallingConvention=CallingConvention.Cdecl)]
	    public static extern IntPtr PyImport_GetModuleDict();

	    // Common Object API
	    [DllImport(DLL26, EntryPoint="PyObject_HasAttr", CallingConvention=CallingConvention.Cdecl)]
	    public static extern int PyObject_HasAttr(IntPtr o, IntPtr attr_name);
	    /// <summary>
	    /// The String variants take a pointer to a null-terminated ANSI name, while the plain
	    /// variants take a Python string object.
	    /// </summary>
	    [DllImport(DLL26, EntryPoint="PyObject_HasAttrString", CallingConvention=CallingConvention.Cdecl)]
	    public static extern int PyObject_HasAttrString(IntPtr o, IntPtr attr_name);
	    [DllImport(DLL26, EntryPoint="PyObject_GetAttr", CallingConvention=CallingConvention.Cdecl)]
	    public static extern IntPtr PyObject_GetAttr(IntPtr o, IntPtr attr_name);
	    [DllImport(DLL26, EntryPoint="PyObject_GetAttrString", CallingConvention=CallingConvention.Cdecl)]
	    public static extern IntPtr PyObject_GetAttrString(IntPtr o, IntPtr attr_name);
	    [DllImport(DLL26, EntryPoint="PyObject_SetAttr", CallingConvention=CallingConvention.Cdecl)]
	    public static extern int PyObject_SetAttr(IntPtr o, IntPtr attr_name, IntPtr v);
	    [DllImport(DLL26, EntryPoint="PyObject_SetAttrString", CallingConvention=CallingConvention.Cdecl)]
	    public static extern int PyObject_SetAttrString(IntPtr o, IntPtr attr_name, IntPtr v);
	    // The delete calls are macros that set no value, so they bind to the set calls.
	    [DllImport(DLL26, EntryPoint="PyObject_SetAttr", CallingConvention=CallingConvention.Cdecl)]
	    public static extern int PyObject_DelAttr(IntPtr o, IntPtr attr_name, IntPtr v);
	    [DllImport(DLL26, EntryPoint="PyObject_SetAttrString", CallingConvention=CallingConvention.Cdecl)]
	    public static extern int PyObject_DelAttrString(IntPtr o, IntPtr attr_name, IntPtr v);
	    /// <summary>
	    /// Returns a new reference that the caller must release.
	    /// </summary>
	    [DllImport(DLL26, EntryPoint="PyObject_Str", CallingConvention=CallingConvention.Cdecl)]
	    public static extern IntPtr PyObject_Str(IntPtr o);
	    [DllImport(DLL26, EntryPoint="PyCallable_Check", CallingConvention=CallingConvention.Cdecl)]
	    public static extern int PyCallable_Check(IntPtr o);
	    /// <summary>
	    /// args is a tuple of positional arguments, and a zero pointer calls with none; the result
	    /// is a new reference, or zero with an error set.
	    /// </summary>
	    [DllImport(DLL26, EntryPoint="PyObject_CallObject", CallingConvention=CallingConvention.Cdecl)]
	    public static extern IntPtr PyObject_CallObject(IntPtr callable_object, IntPtr args);
	    [DllImport(DLL26, EntryPoint="PyObject_Type", CallingConvention=CallingConvention.Cdecl)]
	    public static extern IntPtr PyObject_Type(IntPtr o);
	    [DllImport(DLL26, EntryPoint="PyObject_Dir", CallingConvention=CallingConvention.Cdecl)]
	    public static extern IntPtr PyObject_Dir(IntPtr o);

	    // Protocol Objects API 
	    // Sequence API
	    [DllImport(DLL26, EntryPoint="PySequence_Size", CallingConvention=CallingConvention.Cdecl)]
	    public static extern int PySequence_Size(IntPtr o);
	    /// <summary>
	    /// Returns a new reference, and a negative index counts back from the end, so -1 on a
	    /// sequence of length 4 reads item 3.
	    /// </summary>
	    [DllImport(DLL26, EntryPoint="PySequence_GetItem", CallingConvention=CallingConvention.Cdecl)]
	    public static extern IntPtr PySequence_GetItem(IntPtr o, int i);
	    [DllImport(DLL26, EntryPoint="PySequence_SetItem", CallingConvention=CallingConvention.Cdecl)]
	    public static extern int PySequence_SetItem(IntPtr o, int i, IntPtr v);
	    [DllImport(DLL26, EntryPoint="PySequence_DelItem", CallingConvention=CallingConvention.Cdecl)]
	    public static extern int PySequence_DelItem(IntPtr o, int i);
	    /// <summary>
	    /// Returns 1 when found, 0 when not, and -1 with an error set when the check itself fails.
	    /// </summary>
	    [DllImport(DLL26, EntryPoint="PySequence_Contains", CallingConvention=CallingConvention.Cdecl)]
	    public static extern int PySequence_Contains(IntPtr o, IntPtr value);
	    /// <summary>
	    /// Returns -1 with an error set when the value is not present.
	    /// </summary>
	    [DllImport(DLL26, EntryPoint="PySequence_Index", CallingConvention=CallingConvention.Cdecl)]
	    public static extern int PySequence_Index(IntPtr o, IntPtr value);
	    [DllImport(DLL26, EntryPoint="PySequence_GetSlice", CallingConvention=CallingConvention.Cdecl)]
	    public static extern IntPtr PySequence_GetSlice(IntPtr o, int i1, int i2);
	    [DllImport(DLL26, EntryPoint="PySequence_SetSlice", CallingConvention=CallingConvention.Cdecl)]
	    public static extern int PySequence_SetSlice(IntPtr o, int i1, int i2, IntPtr v);
	    [DllImport(DLL26, EntryPoint="PySequence_List", CallingConvention=CallingConvention.Cdecl)]
	    public static extern IntPtr PySequence_List(IntPtr o);
	    [DllImport(DLL26, EntryPoint="PySequence_Tuple", CallingConvention=CallingConvention.Cdecl)]
	    public static extern IntPtr PySequence_Tuple(IntPtr o);

	    // int API
	    [DllImport(DLL26, EntryPoint="PyInt_FromLong", CallingConvention=CallingConvention.Cdecl)] 
	    public static extern IntPtr PyInt_FromLong(int ival);	    
	    /// <summary>
	    /// C long is 32 bits on Windows, so int matches it; a result of -1 may also mean a failed
	    /// conversion with an error set, so callers must check for a pending error to tell the two
	    /// apart.
	    /// </summary>
	    [DllImport(DLL26, EntryPoint="PyInt_AsLong", CallingConvention=CallingConvention.Cdecl)] 
	    public static extern int PyInt_AsLong(IntPtr o);	    

	    // float API
	    [DllImport(DLL26, EntryPoint="PyFloat_FromDouble", CallingConvention=CallingConvention.Cdecl)] 
	    public static extern IntPtr PyFloat_FromDouble(double v);	    
	    /// <summary>
	    /// As with PyInt_AsLong, -1.0 is also the failure result, so it is ambiguous until the
	    /// error state is checked.
	    /// </summary>
	    [DllImport(DLL26, EntryPoint="PyFloat_AsDouble", CallingConvention=CallingConvention.Cdecl)] 
	    public static extern Double PyFloat_AsDouble(IntPtr pyfloat);	    

	    // string API
	    [DllImport(DLL26, EntryPoint="PyString_FromString", CallingConvention=CallingConvention.Cdecl)] 
	    public static extern IntPtr PyString_FromString(IntPtr v);	    
	    /// <summary>
	    /// Returns a pointer into the string object's own buffer, valid only while that object
	    /// lives; zero means an error was set.
	    /// </summary>
	    [DllImport(DLL26, EntryPoint="PyString_AsString", CallingConvention=CallingConvention.Cdecl)] 
	    public static extern IntPtr PyString_AsString(IntPtr str);	

	    // tuple API
	    [DllImport(DLL26, EntryPoint="PyTuple_New", CallingConvention=CallingConvention.Cdecl)] 
	    public static extern IntPtr PyTuple_New(int len);	    
	    [DllImport(DLL26, EntryPoint="PyTuple_Size", CallingConvention=CallingConvention.Cdecl)] 
	    public static extern int PyTuple_Size(IntPtr p);	    
	    /// <summary>
	    /// Borrowed reference: the tuple keeps ownership of the item.
	    /// </summary>
	    [DllImport(DLL26, EntryPoint="PyTuple_GetItem", CallingConvention=CallingConvention.Cdecl)] 
	    public static extern IntPtr PyTuple_GetItem(IntPtr p, int pos);	    
	    /// <summary>
	    /// Steals the reference to o even when it fails, so the caller must not release o
	    /// afterwards.
	    /// </summary>
	    [DllImport(DLL26, EntryPoint="PyTuple_SetItem", CallingConvention=CallingConvention.Cdecl)] 
	    public static extern int PyTuple_SetItem(IntPtr p, int pos, IntPtr o);	    
	    [DllImport(DLL26, EntryPoint="PyTuple_GetSlice", CallingConvention=CallingConvention.Cdecl)] 
	    public static extern IntPtr PyTuple_GetSlice(IntPtr p, int low, int high);	    

	    // list API
	    [DllImport(DLL26, EntryPoint="PyList_New", CallingConvention=CallingConvention.Cdecl)] 
	    public static extern IntPtr PyList_New(int len);	    
	    [DllImport(DLL26, EntryPoint="PyList_Size", CallingConvention=CallingConvention.Cdecl)] 
	    public static extern int PyList_Size(IntPtr list);	    
	    /// <summary>
	    /// Borrowed reference, as with PyTuple_GetItem.
	    /// </summary>
	    [DllImport(DLL26, EntryPoint="PyList_GetItem", CallingConvention=CallingConvention.Cdecl)] 
	    public static extern IntPtr PyList_GetItem(IntPtr list, int pos);	    
	    /// <summary>
	    /// Steals the reference to o, like PyTuple_SetItem.
	    /// </summary>
	    [DllImport(DLL26, EntryPoint="PyList_SetItem", CallingConvention=CallingConvention.Cdecl)] 
	    public static extern int PyList_SetItem (IntPtr list, int pos, IntPtr o);	    
	    [DllImport(DLL26, EntryPoint="PyList_GetSlice", CallingConvention=CallingConvention.Cdecl)] 
	    public static extern IntPtr PyList_GetSlice(IntPtr list, int low, int high);
        /// <summary>
        /// A zero itemlist deletes the slice from low to high instead of replacing it.
        /// </summary>
        [DllImport(DLL26, EntryPoint="PyList_SetSlice", CallingConvention=CallingConvention.Cdecl)] 
	    public static extern int PyList_SetSlice(IntPtr list, int low, int high, IntPtr itemlist);
        /// <summary>
        /// Insert and Append do not steal the item; the list takes its own reference.
        /// </summary>
        [DllImport(DLL26, EntryPoint="PyList_Insert", CallingConvention=CallingConvention.Cdecl)] 
	    public static extern int PyList_Insert(IntPtr list, int index, IntPtr item);
	    [DllImport(DLL26, EntryPoint="PyList_Append", CallingConvention=CallingConvention.Cdecl)] 
	    public static extern int PyList_Append(IntPtr list, IntPtr item);	    
	    /// <summary>
	    /// Sort and Reverse work in place and return 0 on success or -1 with an error set.
	    /// </summary>
	    [DllImport(DLL26, EntryPoint="PyList_Sort", CallingConvention=CallingConvention.Cdecl)] 
	    public static extern int PyList_Sort(IntPtr list);	    
	    [DllImport(DLL26, EntryPoint="PyList_Reverse", CallingConvention=CallingConvention.Cdecl)] 
	    public static extern int PyList_Reverse(IntPtr list);	    
	    [DllImport(DLL26, EntryPoint="PyList_AsTuple", CallingConvention=CallingConvention.Cdecl)] 
	    public static extern IntPtr PyList_AsTuple(IntPtr list);	    

	    // dictionary API
	    [DllImport(DLL26, EntryPoint="PyDict_New", CallingConvention=CallingConvention.Cdecl)] 
	    public static extern IntPtr PyDict_New();
	    [DllImport(DLL26, EntryPoint="PyDict_Clear", CallingConvention=CallingConvention.Cdecl)] 
	    public static extern void PyDict_Clear(IntPtr p);
	    /// <summary>
	    /// Returns 1, 0, or -1 on error.
	    /// </summary>
	    [DllImport(DLL26, EntryPoint="PyDict_Contains", CallingConvention=CallingConvention.Cdecl)] 
	    public static extern int PyDict_Contains(IntPtr p, IntPtr key);
	    [DllImport(DLL26, EntryPoint="PyDict_Copy", CallingConvention=CallingConvention.Cdecl)] 
	    public static extern IntPtr PyDict_Copy(IntPtr p);
	    /// <summary>
	    /// Neither key nor val is stolen; the dictionary takes its own references.
	    /// </summary>
	    [DllImport(DLL26, EntryPoint="PyDict_SetItem", CallingConvention=CallingConvention.Cdecl)] 
	    public static extern int PyDict_SetItem(IntPtr p, IntPtr key, IntPtr val);
	    [DllImport(DLL26, EntryPoint="PyDict_SetItemString", CallingConvention=CallingConvention.Cdecl)] 
	    public static extern int PyDict_SetItemString(IntPtr p, IntPtr key, IntPtr val);
	    [DllImport(DLL26, EntryPoint="PyDict_DelItem", CallingConvention=CallingConvention.Cdecl)] 
	    public static extern int PyDict_DelItem(IntPtr p, IntPtr key);
	    [DllImport(DLL26, EntryPoint="PyDict_DelItemString", CallingConvention=CallingConvention.Cdecl)] 
	    public static extern int PyDict_DelItemString(IntPtr p, IntPtr key);
	    /// <summary>
	    /// Borrowed reference, and a missing key returns zero without setting an error.
	    /// </summary>
	    [DllImport(DLL26, EntryPoint="PyDict_GetItem", CallingConvention=CallingConvention.Cdecl)] 
	    public static extern IntPtr PyDict_GetItem(IntPtr p, IntPtr key);
	    [DllImport(DLL26, EntryPoint="PyDict_GetItemString", CallingConvention=CallingConvention.Cdecl)] 
	    public static extern IntPtr PyDict_GetItemString(IntPtr p, IntPtr key);
	    /// <summary>
	    /// Items, Keys and Values each return a new list reference.
	    /// </summary>
	    [DllImport(DLL26, EntryPoint="PyDict_Items", CallingConvention=CallingConvention.Cdecl)] 
	    public static extern IntPtr PyDict_Items(IntPtr p);
	    [DllImport(DLL26, EntryPoint="PyDict_Keys", CallingConvention=CallingConvention.Cdecl)] 
	    public static extern IntPtr PyDict_Keys(IntPtr p);
	    [DllImport(DLL26, EntryPoint="PyDict_Values", CallingConvention=CallingConvention.Cdecl)] 
	    public static extern IntPtr PyDict_Values(IntPtr p);
	    [DllImport(DLL26, EntryPoint="PyDict_Size", CallingConvention=CallingConvention.Cdecl)] 
	    public static extern int PyDict_Size(IntPtr p);

	    // method API
	    [DllImport(DLL26, EntryPoint="PyMethod_New", CallingConvention=CallingConvention.Cdecl)] 
	    public static extern IntPtr PyMethod_New(IntPtr func, IntPtr self, IntPtr cls);
	    [DllImport(DLL26, EntryPoint="PyMethod_Class", CallingConvention=CallingConvention.Cdecl)] 
	    public static extern IntPtr PyMethod_Class(IntPtr meth);	    

	    // module API
	    [DllImport(DLL26, EntryPoint="PyModule_New", CallingConvention=CallingConvention.Cdecl)] 
	    public static extern IntPtr PyModule_New(IntPtr name);
	    /// <summary>
	    /// Borrowed reference to the module's namespace dictionary.
	    /// </summary>
	    [DllImport(DLL26, EntryPoint="PyModule_GetDict", CallingConvention=CallingConvention.Cdecl)] 
	    public static extern IntPtr PyModule_GetDict(IntPtr module);
	    /// <summary>
	    /// Returns a pointer into the module's own data, so it must be copied before the module is
	    /// released.
	    /// </summary>
	    [DllImport(DLL26, EntryPoint="PyModule_GetName", CallingConvention=CallingConvention.Cdecl)] 
	    public static extern IntPtr PyModule_GetName(IntPtr module);
	    [DllImport(DLL26, EntryPoint="PyModule_GetFilename", CallingConvention=CallingConvention.Cdecl)] 
	    public static extern IntPtr PyModule_GetFilename(IntPtr module);
	    /// <summary>
	    /// Steals the reference to value when it succeeds.
	    /// </summary>
	    [DllImport(DLL26, EntryPoint="PyModule_AddObject", CallingConvention=CallingConvention.Cdecl)] 
	    public static extern int PyModule_AddObject(IntPtr module, IntPtr name, IntPtr value);
	    [DllImport(DLL26, EntryPoint="PyModule_AddIntConstant", CallingConvention=CallingConvention.Cdecl)] 
	    public static extern int PyModule_AddIntConstant(IntPtr module, IntPtr name, int value);
	    [DllImport(DLL26, EntryPoint="PyModule_AddStringConstant", CallingConvention=CallingConvention.Cdecl)] 
	    public static extern int PyModule_AddStringConstant(IntPtr module, IntPtr name, IntPtr value);

	    // initialization API
	    [DllImport(DLL26, EntryPoint="Py_Initialize", CallingConvention=CallingConvention.Cdecl)] 
	    public static extern void Py_Initialize();
	    /// <summary>
	    /// An initsigs of 0 skips installing signal handlers; Py_Initialize behaves as if it were
	    /// 1.
	    /// </summary>
	    [DllImport(DLL26, EntryPoint="Py_InitializeEx", CallingConvention=CallingConvention.Cdecl)] 
	    public static extern void Py_InitializeEx(int initsigs);
	    /// <summary>
	    /// Nonzero while the runtime is up.
	    /// </summary>
	    [DllImport(DLL26, EntryPoint="Py_IsInitialized", CallingConvention=CallingConvention.Cdecl)] 
	    public static extern int Py_IsInitialized();
	    /// <summary>
	    /// After this, every object pointer previously obtained from the interpreter is invalid.
	    /// </summary>
	    [DllImport(DLL26, EntryPoint="Py_Finalize", CallingConvention=CallingConvention.Cdecl)] 
	    public static extern void Py_Finalize();
	    /// <summary>
	    /// Kept private because it returns a pointer to a C string the runtime owns; the wrapper
	    /// below copies it and never frees it.
	    /// </summary>
	    [DllImport(DLL26, EntryPoint="Py_GetVersion", CallingConvention=CallingConvention.Cdecl)] 
	    private static extern IntPtr _Py_GetVersion();
	    public static String Py_GetVersion()
	    {
		    IntPtr ver_ptr = _Py_GetVersion();
		    // A zero pointer gives an empty string rather than null, so callers receive a string
		    // either way.
		    if(System.IntPtr.Zero != ver_ptr)
			    return Marshal.PtrToStringAnsi(ver_ptr);

		    return "";
	    }
        #endregion
        #region Extended Python API

	    /// <summary>
	    /// The interpreter calls PyArray_Import once after Py_Initialize when the NumPy option is
	    /// requested.
	    /// </summary>
	    [DllImport(DLL26_RALDAREN, EntryPoint="RaldarenPyArray_Import")]
	    public static extern int PyArray_Import();
    	
	    /// <summary>
	    /// The names bound here differ from the native entry names, which are set by EntryPoint.
	    /// </summary>
	    [DllImport(DLL26_RALDAREN, EntryPoint="RaldarenPyArray_Size")]
	    public static extern int PyArray_Size(IntPtr o);
	    [DllImport(DLL26_RALDAREN, EntryPoint="RaldarenPyArray_GetType")]
	    public static extern int PyArray_GetType(IntPtr o);
        /// <summary>
        /// values must point to length contiguous elements that stay pinned for the whole call;
        /// type is passed through exactly as the caller gives it.
        /// </summary>
        [DllImport(DLL26_RALDAREN, EntryPoint="RaldarenPyArray_FromArray")]
	    public static extern IntPtr PyArray_FromArray(IntPtr values, int length, int type);
	    /// <summary>
	    /// Writes into a caller-provided buffer whose element count is given as length; the int
	    /// result is returned unchanged.
	    /// </summary>
	    [DllImport(DLL26_RALDAREN, EntryPoint="RaldarenPyArray_ToArray")]
	    public static extern int PyArray_ToArray(IntPtr o, IntPtr values, int length);
        #endregion
    }
}
