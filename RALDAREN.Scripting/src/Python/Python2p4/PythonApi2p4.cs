/*
 * Declares native entry points of python24.dll for running code, reference counting, errors,
 * imports, attributes, sequences, numbers, strings, tuples, lists, dicts, methods, modules and
 * interpreter lifetime. The python24.dll imports all use the Cdecl convention. Every char*
 * argument is typed IntPtr, so callers must marshal a null-terminated byte string themselves and
 * release it after the call. Returned IntPtrs are raw PyObject pointers that keep the C API's
 * new-or-borrowed reference rules, and nothing here wraps or releases them. Py_GetVersion is the
 * only member that turns a native result into a managed string, and the last group binds five
 * array helpers from adipy24.dll.
 */
using System;
using System.Runtime.InteropServices;

namespace RALDAREN.Scripting.Python.Python2p4
{
	/// <summary>
	/// PythonApi2p4 is a static class that provides direct access to the embedded
	/// Python API defined in python24.dll.
	/// </summary>
	internal static class PythonApi2p4
	{
		/// <summary>
		/// Runs the text in the __main__ module and returns 0 on success or -1 if an exception was
		/// raised; the exception is then printed and cleared, so PyErr_Occurred and PyErr_Fetch see
		/// nothing afterwards.
		/// </summary>
		[DllImport("python24.dll", CallingConvention=CallingConvention.Cdecl)]
		public static extern int PyRun_SimpleString(IntPtr command);
		
		/// <summary>
		/// Each new reference a caller receives needs exactly one Py_DecRef, and a borrowed pointer
		/// kept beyond its owner's lifetime needs a Py_IncRef first.
		/// </summary>
		[DllImport("python24.dll", CallingConvention=CallingConvention.Cdecl)]
		public static extern void Py_IncRef(IntPtr o);

		[DllImport("python24.dll", CallingConvention=CallingConvention.Cdecl)]
		public static extern void Py_DecRef(IntPtr o);


		/// <summary>
		/// Returns a borrowed pointer to the pending exception's type, or IntPtr.Zero when none is
		/// set; it leaves the indicator set.
		/// </summary>
		[DllImport("python24.dll", CallingConvention=CallingConvention.Cdecl)]
		public static extern IntPtr PyErr_Occurred();

		[DllImport("python24.dll", CallingConvention=CallingConvention.Cdecl)]
		public static extern void PyErr_Clear();

		/// <summary>
		/// Moves the pending exception into the three references and clears the indicator; the
		/// caller owns each returned reference, and any of them may come back IntPtr.Zero.
		/// </summary>
		[DllImport("python24.dll", CallingConvention=CallingConvention.Cdecl)]
		public static extern void PyErr_Fetch(ref IntPtr ptype, ref IntPtr pvalue, ref IntPtr ptraceback);


		[DllImport("python24.dll", CallingConvention=CallingConvention.Cdecl)]
		public static extern IntPtr PyImport_ImportModule(IntPtr name);

		[DllImport("python24.dll", CallingConvention=CallingConvention.Cdecl)]
		public static extern IntPtr PyImport_ImportModuleEx(IntPtr name, IntPtr globals, IntPtr locals, IntPtr fromlist);
		
		[DllImport("python24.dll", CallingConvention=CallingConvention.Cdecl)]
		public static extern IntPtr PyImport_Import(IntPtr name);
		
		[DllImport("python24.dll", CallingConvention=CallingConvention.Cdecl)]
		public static extern IntPtr PyImport_ReloadModule(IntPtr m);
		
		/// <summary>
		/// Unlike the import calls, this returns a borrowed reference and creates an empty entry in
		/// sys.modules when the name is missing, without loading any file.
		/// </summary>
		[DllImport("python24.dll", CallingConvention=CallingConvention.Cdecl)]
		public static extern IntPtr PyImport_AddModule(IntPtr name);
		
		[DllImport("python24.dll", CallingConvention=CallingConvention.Cdecl)]
		public static extern IntPtr PyImport_GetModuleDict();


		[DllImport("python24.dll", CallingConvention=CallingConvention.Cdecl)]
		public static extern int PyObject_HasAttr(IntPtr o, IntPtr attr_name);

		[DllImport("python24.dll", CallingConvention=CallingConvention.Cdecl)]
		public static extern int PyObject_HasAttrString(IntPtr o, IntPtr attr_name);

		[DllImport("python24.dll", CallingConvention=CallingConvention.Cdecl)]
		public static extern IntPtr PyObject_GetAttr(IntPtr o, IntPtr attr_name);

		[DllImport("python24.dll", CallingConvention=CallingConvention.Cdecl)]
		public static extern IntPtr PyObject_GetAttrString(IntPtr o, IntPtr attr_name);

		/// <summary>
		/// Returns 0 on success and -1 on failure; v is not stolen, so the caller still owns its
		/// reference.
		/// </summary>
		[DllImport("python24.dll", CallingConvention=CallingConvention.Cdecl)]
		public static extern int PyObject_SetAttr(IntPtr o, IntPtr attr_name, IntPtr v);
		
		[DllImport("python24.dll", CallingConvention=CallingConvention.Cdecl)]
		public static extern int PyObject_SetAttrString(IntPtr o, IntPtr attr_name, IntPtr v);
		
		// The delete calls are macros that set no value, so they bind to the set calls.
		[DllImport("python24.dll", EntryPoint="PyObject_SetAttr", CallingConvention=CallingConvention.Cdecl)]
		public static extern int PyObject_DelAttr(IntPtr o, IntPtr attr_name, IntPtr v);
		
		/// <summary>
		/// Callers pass IntPtr.Zero as v, which makes the set call remove the attribute; a non-zero
		/// v would store it instead.
		/// </summary>
		[DllImport("python24.dll", EntryPoint="PyObject_SetAttrString", CallingConvention=CallingConvention.Cdecl)]
		public static extern int PyObject_DelAttrString(IntPtr o, IntPtr attr_name, IntPtr v);

		[DllImport("python24.dll", CallingConvention=CallingConvention.Cdecl)]
		public static extern IntPtr PyObject_Str(IntPtr o);

		[DllImport("python24.dll", CallingConvention=CallingConvention.Cdecl)]
		public static extern int PyCallable_Check(IntPtr o);

		/// <summary>
		/// args must be a tuple, or IntPtr.Zero for a call with no arguments; the result is a new
		/// reference, or IntPtr.Zero when the callee raised.
		/// </summary>
		[DllImport("python24.dll", CallingConvention=CallingConvention.Cdecl)]
		public static extern IntPtr PyObject_CallObject(IntPtr callable_object, IntPtr args);

		[DllImport("python24.dll", CallingConvention=CallingConvention.Cdecl)]
		public static extern IntPtr PyObject_Type(IntPtr o);

		[DllImport("python24.dll", CallingConvention=CallingConvention.Cdecl)]
		public static extern IntPtr PyObject_Dir(IntPtr o);


		[DllImport("python24.dll", CallingConvention=CallingConvention.Cdecl)]
		public static extern int PySequence_Size(IntPtr o);
		
		/// <summary>
		/// Returns a new reference, unlike PyList_GetItem and PyTuple_GetItem, whose results are
		/// borrowed and must not be released.
		/// </summary>
		[DllImport("python24.dll", CallingConvention=CallingConvention.Cdecl)]
		public static extern IntPtr PySequence_GetItem(IntPtr o, int i);
		
		[DllImport("python24.dll", CallingConvention=CallingConvention.Cdecl)]
		public static extern int PySequence_SetItem(IntPtr o, int i, IntPtr v);
				
		[DllImport("python24.dll", CallingConvention=CallingConvention.Cdecl)]
		public static extern int PySequence_DelItem(IntPtr o, int i);
					
		[DllImport("python24.dll", CallingConvention=CallingConvention.Cdecl)]
		public static extern int PySequence_Contains(IntPtr o, IntPtr value);

		[DllImport("python24.dll", CallingConvention=CallingConvention.Cdecl)]
		public static extern int PySequence_Index(IntPtr o, IntPtr value);
		
		[DllImport("python24.dll", CallingConvention=CallingConvention.Cdecl)]
		public static extern IntPtr PySequence_GetSlice(IntPtr o, int i1, int i2);
		
		[DllImport("python24.dll", CallingConvention=CallingConvention.Cdecl)]
		public static extern int PySequence_SetSlice(IntPtr o, int i1, int i2, IntPtr v);

		[DllImport("python24.dll", CallingConvention=CallingConvention.Cdecl)]
		public static extern IntPtr PySequence_List(IntPtr o);
		
		[DllImport("python24.dll", CallingConvention=CallingConvention.Cdecl)]
		public static extern IntPtr PySequence_Tuple(IntPtr o);


		[DllImport("python24.dll", CallingConvention=CallingConvention.Cdecl)]
		public static extern IntPtr PyInt_FromLong(int ival);
		
		/// <summary>
		/// Returns -1 with an exception set when conversion fails, so a -1 result needs a
		/// PyErr_Occurred check to tell it from a real -1.
		/// </summary>
		[DllImport("python24.dll", CallingConvention=CallingConvention.Cdecl)]
		public static extern int PyInt_AsLong(IntPtr o);


		[DllImport("python24.dll", CallingConvention=CallingConvention.Cdecl)]
		public static extern IntPtr PyFloat_FromDouble(double v);
		
		[DllImport("python24.dll", CallingConvention=CallingConvention.Cdecl)]
		public static extern double PyFloat_AsDouble(IntPtr pyfloat);


		/// <summary>
		/// Copies the bytes of the null-terminated buffer into a new string object, so the caller
		/// may free its buffer as soon as this returns.
		/// </summary>
		[DllImport("python24.dll", CallingConvention=CallingConvention.Cdecl)]
		public static extern IntPtr PyString_FromString(IntPtr v);
		
		/// <summary>
		/// Points into the string object's own buffer, valid only while that object lives; it must
		/// not be freed or written.
		/// </summary>
		[DllImport("python24.dll", CallingConvention=CallingConvention.Cdecl)]
		public static extern IntPtr PyString_AsString(IntPtr str);


		/// <summary>
		/// The new tuple's slots start empty and must each be filled by PyTuple_SetItem before
		/// Python code sees the tuple.
		/// </summary>
		[DllImport("python24.dll", CallingConvention=CallingConvention.Cdecl)]
		public static extern IntPtr PyTuple_New(int len);
		
		[DllImport("python24.dll", CallingConvention=CallingConvention.Cdecl)]
		public static extern int PyTuple_Size(IntPtr p);
		
		[DllImport("python24.dll", CallingConvention=CallingConvention.Cdecl)]
		public static extern IntPtr PyTuple_GetItem(IntPtr p, int pos);
		
		/// <summary>
		/// Steals the reference to o even when it fails, so the caller must not release o
		/// afterwards.
		/// </summary>
		[DllImport("python24.dll", CallingConvention=CallingConvention.Cdecl)]
		public static extern int PyTuple_SetItem(IntPtr p, int pos, IntPtr o);
		
		[DllImport("python24.dll", CallingConvention=CallingConvention.Cdecl)]
		public static extern IntPtr PyTuple_GetSlice(IntPtr p, int low, int high);


		[DllImport("python24.dll", CallingConvention=CallingConvention.Cdecl)]
		public static extern IntPtr PyList_New(int len);
		
		[DllImport("python24.dll", CallingConvention=CallingConvention.Cdecl)]
		public static extern int PyList_Size(IntPtr list);
		
		[DllImport("python24.dll", CallingConvention=CallingConvention.Cdecl)]
		public static extern IntPtr PyList_GetItem(IntPtr list, int pos);
		
		/// <summary>
		/// Steals the reference to o like PyTuple_SetItem, while PyList_Append and PyList_Insert
		/// leave the caller's reference in place.
		/// </summary>
		[DllImport("python24.dll", CallingConvention=CallingConvention.Cdecl)]
		public static extern int PyList_SetItem(IntPtr list, int pos, IntPtr o);
		
		[DllImport("python24.dll", CallingConvention=CallingConvention.Cdecl)]
		public static extern IntPtr PyList_GetSlice(IntPtr list, int low, int high);
		
		[DllImport("python24.dll", CallingConvention=CallingConvention.Cdecl)]
		public static extern int PyList_SetSlice(IntPtr list, int low, int high, IntPtr itemlist);
		
		[DllImport("python24.dll", CallingConvention=CallingConvention.Cdecl)]
		public static extern int PyList_Insert(IntPtr list, int index, IntPtr item);
		
		[DllImport("python24.dll", CallingConvention=CallingConvention.Cdecl)]
		public static extern int PyList_Append(IntPtr list, IntPtr item);
		
		[DllImport("python24.dll", CallingConvention=CallingConvention.Cdecl)]
		public static extern int PyList_Sort(IntPtr list);
		
		[DllImport("python24.dll", CallingConvention=CallingConvention.Cdecl)]
		public static extern int PyList_Reverse(IntPtr list);
		
		[DllImport("python24.dll", CallingConvention=CallingConvention.Cdecl)]
		public static extern IntPtr PyList_AsTuple(IntPtr list);


		[DllImport("python24.dll", CallingConvention=CallingConvention.Cdecl)]
		public static extern IntPtr PyDict_New();
		
		[DllImport("python24.dll", CallingConvention=CallingConvention.Cdecl)]
		public static extern void PyDict_Clear(IntPtr p);
		
		[DllImport("python24.dll", CallingConvention=CallingConvention.Cdecl)]
		public static extern int PyDict_Contains(IntPtr p, IntPtr key);
		
		[DllImport("python24.dll", CallingConvention=CallingConvention.Cdecl)]
		public static extern IntPtr PyDict_Copy(IntPtr p);
		
		[DllImport("python24.dll", CallingConvention=CallingConvention.Cdecl)]
		public static extern int PyDict_SetItem(IntPtr p, IntPtr key, IntPtr val);
		
		[DllImport("python24.dll", CallingConvention=CallingConvention.Cdecl)]
		public static extern int PyDict_SetItemString(IntPtr p, IntPtr key, IntPtr val);
		
		[DllImport("python24.dll", CallingConvention=CallingConvention.Cdecl)]
		public static extern int PyDict_DelItem(IntPtr p, IntPtr key);
		
		[DllImport("python24.dll", CallingConvention=CallingConvention.Cdecl)]
		public static extern int PyDict_DelItemString(IntPtr p, IntPtr key);
		
		/// <summary>
		/// Both lookups return a borrowed reference, or IntPtr.Zero without setting an exception
		/// when the key is absent.
		/// </summary>
		[DllImport("python24.dll", CallingConvention=CallingConvention.Cdecl)]
		public static extern IntPtr PyDict_GetItem(IntPtr p, IntPtr key);
		
		[DllImport("python24.dll", CallingConvention=CallingConvention.Cdecl)]
		public static extern IntPtr PyDict_GetItemString(IntPtr p, IntPtr key);
		
		[DllImport("python24.dll", CallingConvention=CallingConvention.Cdecl)]
		public static extern IntPtr PyDict_Items(IntPtr p);
		
		[DllImport("python24.dll", CallingConvention=CallingConvention.Cdecl)]
		public static extern IntPtr PyDict_Keys(IntPtr p);
		
		[DllImport("python24.dll", CallingConvention=CallingConvention.Cdecl)]
		public static extern IntPtr PyDict_Values(IntPtr p);
		
		[DllImport("python24.dll", CallingConvention=CallingConvention.Cdecl)]
		public static extern int PyDict_Size(IntPtr p);


		[DllImport("python24.dll", CallingConvention=CallingConvention.Cdecl)]
		public static extern IntPtr PyMethod_New(IntPtr func, IntPtr self, IntPtr cls);

		[DllImport("python24.dll", CallingConvention=CallingConvention.Cdecl)]
		public static extern IntPtr PyMethod_Class(IntPtr meth);


		[DllImport("python24.dll", CallingConvention=CallingConvention.Cdecl)]
		public static extern IntPtr PyModule_New(IntPtr name);

		[DllImport("python24.dll", CallingConvention=CallingConvention.Cdecl)]
		public static extern IntPtr PyModule_GetDict(IntPtr module);

		/// <summary>
		/// Returns a char buffer owned by the module; read it with Marshal.PtrToStringAnsi and
		/// never free it.
		/// </summary>
		[DllImport("python24.dll", CallingConvention=CallingConvention.Cdecl)]
		public static extern IntPtr PyModule_GetName(IntPtr module);
		
		[DllImport("python24.dll", CallingConvention=CallingConvention.Cdecl)]
		public static extern IntPtr PyModule_GetFilename(IntPtr module);
		
		/// <summary>
		/// Steals the reference to value on success; returns 0 on success and -1 on failure.
		/// </summary>
		[DllImport("python24.dll", CallingConvention=CallingConvention.Cdecl)]
		public static extern int PyModule_AddObject(IntPtr module, IntPtr name, IntPtr value);

		[DllImport("python24.dll", CallingConvention=CallingConvention.Cdecl)]
		public static extern int PyModule_AddIntConstant(IntPtr module, IntPtr name, int value);

		[DllImport("python24.dll", CallingConvention=CallingConvention.Cdecl)]
		public static extern int PyModule_AddStringConstant(IntPtr module, IntPtr name, IntPtr value);


		/// <summary>
		/// Must run before the other calls here except Py_IsInitialized; calling it again once
		/// initialized has no effect.
		/// </summary>
		[DllImport("python24.dll", CallingConvention=CallingConvention.Cdecl)]
		public static extern void Py_Initialize();

		[DllImport("python24.dll", CallingConvention=CallingConvention.Cdecl)]
		public static extern void Py_InitializeEx(int initsigs);

		[DllImport("python24.dll", CallingConvention=CallingConvention.Cdecl)]
		public static extern int Py_IsInitialized();

		/// <summary>
		/// Tears down the interpreter, after which every pointer obtained earlier is invalid.
		/// </summary>
		[DllImport("python24.dll", CallingConvention=CallingConvention.Cdecl)]
		public static extern void Py_Finalize();	

		[DllImport("python24.dll", EntryPoint="Py_GetVersion", 
			CharSet=CharSet.Ansi, CallingConvention=CallingConvention.Cdecl)]
		private static extern IntPtr _Py_GetVersion();

		public static string Py_GetVersion()
		{
			IntPtr p = _Py_GetVersion();
			// A null pointer yields an empty string instead of an exception; otherwise
			// PtrToStringAnsi copies the text up to its terminating null byte, so the
			// library-owned buffer is never held or freed.
			if (!IntPtr.Zero.Equals(p))
			{
				return Marshal.PtrToStringAnsi(p);
			}
			return "";
		}


		/// <summary>
		/// These imports set no CallingConvention, so they use the platform default rather than
		/// Cdecl, and bind to exports whose names carry the RALDAREN prefix.
		/// </summary>
		[DllImport("adipy24.dll", EntryPoint="RALDARENPyArray_Import")]
		public static extern int PyArray_Import();
		
		[DllImport("adipy24.dll", EntryPoint="RALDARENPyArray_Size")]
		public static extern int PyArray_Size(IntPtr o);

		[DllImport("adipy24.dll", EntryPoint="RALDARENPyArray_GetType")]
		public static extern int PyArray_GetType(IntPtr o);

		[DllImport("adipy24.dll", EntryPoint="RALDARENPyArray_FromArray")]
		public static extern IntPtr PyArray_FromArray(IntPtr values, int length, int type);
		
		[DllImport("adipy24.dll", EntryPoint="RALDARENPyArray_ToArray")]
		public static extern int PyArray_ToArray(IntPtr o, IntPtr values, int length);
	}
}
