/*
 * Wraps a Python module loaded from a file. Import and Reload look the module up in the
 * interpreter's module dictionary and reload it if it is already there. Otherwise Import adds the
 * file's folder to sys.path and imports the file name without extension. _SetUpModule then stores
 * the pointer as owned, caches the module's own callable functions in Methods, and raises the
 * interpreter's last error on failure. Close releases both before any new pointer is taken.
 */
using System;
using System.IO;
using System.Collections;
using RALDAREN.Scripting.Python._ApiInterfaces;

namespace RALDAREN.Scripting.Python
{
	public class PyModule : PyObject
	{
		#region Constructors
		internal PyModule(PythonInterpreter interpreter) : base(interpreter)
		{
		}

		/// <summary>
		/// A failed import throws from the constructor when the interpreter reports an error;
		/// otherwise the object is left not imported.
		/// </summary>
		internal PyModule(PythonInterpreter interpreter, string file_name) : base(interpreter)
		{
			Import(file_name);
		}

		/// <summary>
		/// Wrapping an existing pointer leaves Imported false. GetDict and GetMethod then return
		/// null and Methods stays null until Import or Reload succeeds.
		/// </summary>
		internal PyModule(PythonInterpreter interpreter, IntPtr ptr, bool new_ref) : base(interpreter, ptr, new_ref)
		{
			_imported = false;
		}
		#endregion

		#region Public Members
		/// <summary>
		/// Reads __name__; returns "" when the attribute is missing or is not a string.
		/// </summary>
		public string Name
		{
			get
			{
				PyString py_text = GetAttribute("__name__") as PyString;

				if(py_text != null)
				{
					string rtn_val = py_text.ToString();
					py_text.Dispose();
					return rtn_val;
				}
				return "";
			}
		}

		/// <summary>
		/// Reads __file__, the path Reload uses to find the module name; returns "" when it is
		/// missing or is not a string.
		/// </summary>
		public string FileName
		{
			get
			{
				PyString py_text = GetAttribute("__file__") as PyString;
				if(py_text != null)
				{
					string rtn_val = py_text.ToString();
					py_text.Dispose();
					return rtn_val;
				}
				return "";
			}
		}

		public bool Imported
		{
			get
			{
				return _imported;
			}
		}

		public PyList Methods
		{
			get
			{
				return _py_methods;
			}
		}

		/// <summary>
		/// Example: "C:\scripts\calc.py" gives module name "calc" and folder "C:\scripts". Close
		/// runs first so any earlier module pointer and method list are released before the new one
		/// is stored.
		/// </summary>
		public bool Import(string file_name)
		{
			IntPtr module_ptr, module_dict;
			string module_name = Path.GetFileNameWithoutExtension(file_name);

			Close();

			module_dict = (Interpreter as IPyImportApi).PyImport_GetModuleDict();
			// In the Python C API, PyDict_GetItemString returns a borrowed pointer, so it is only
			// used to find the module. The reload result is what gets stored as owned.
			module_ptr = (Interpreter as IPyDictApi).PyDict_GetItemString(module_dict, module_name);
			if(module_ptr != IntPtr.Zero)
				module_ptr = (Interpreter as IPyImportApi).PyImport_ReloadModule(module_ptr);
			else
			{
				string path = Path.GetDirectoryName(file_name);
				// Backslashes and single quotes are escaped so the folder survives inside the
				// single-quoted Python literal below. A null folder, from a bare file name or a
				// root path, becomes "".
				string escaped_path = (path ?? "").Replace("\\", "\\\\").Replace("'", "\\'");
				Interpreter.PyRun_SimpleString("import sys");
				// An entry is appended each time this branch runs, even if the folder is already
				// on sys.path.
				Interpreter.PyRun_SimpleString(string.Format("sys.path.append('{0}')", escaped_path));
				module_ptr = (Interpreter as IPyImportApi).PyImport_ImportModule(module_name);
			}

			return _SetUpModule(module_ptr);
		}

		/// <summary>
		/// FileName is read before Close, because Close clears the pointer it comes from;
		/// "calc.pyc" gives "calc". A module with no file name throws PyException. A name not found
		/// in the module dictionary leaves the pointer zero, and _SetUpModule then raises the last
		/// error or returns false.
		/// </summary>
		public bool Reload()
		{
			IntPtr module_ptr, module_dict;
			string module_name = Path.GetFileNameWithoutExtension(FileName);

			if(!string.Empty.Equals(module_name))
			{
				Close();

				module_dict = (Interpreter as IPyImportApi).PyImport_GetModuleDict();
				module_ptr = (Interpreter as IPyDictApi).PyDict_GetItemString(module_dict, module_name);
				if(module_ptr != IntPtr.Zero)
					module_ptr = (Interpreter as IPyImportApi).PyImport_ReloadModule(module_ptr);
			}
			else
				throw new PyException("Error reloading non-imported module.");

			return _SetUpModule(module_ptr);
		}

		/// <summary>
		/// The module dictionary is wrapped as borrowed, so disposing it does not decrement the
		/// module's own reference.
		/// </summary>
		public PyDict GetDict()
		{
			if(_imported)
				return new PyDict(Interpreter, (Interpreter as IPyModuleApi).PyModule_GetDict(Ptr), false);	// not a new ref

			return null;
		}

		/// <summary>
		/// Returns null when the module is not imported, the name is missing, the value is not a
		/// PyMethod, or it is not callable.
		/// </summary>
		public PyMethod GetMethod(string method_name)
		{
			PyDict py_dict = GetDict();

			if(py_dict != null)
			{
				PyMethod rtn_val = py_dict[method_name] as PyMethod;
				py_dict.Dispose();
				if(rtn_val != null && (Interpreter as IPyObjectApi).PyCallable_Check(rtn_val.Ptr) == 1)
					return rtn_val;

				return null;
			}

			return null;
		}

		/// <summary>
		/// Acts only while Imported is true; a pointer given through the pointer constructor is
		/// released only by Dispose.
		/// </summary>
		public void Close()
		{
			if(_imported)
			{
				if(_py_methods != null)
				{
					_py_methods.Dispose();
					_py_methods = null;
				}
				CleanUp();
				_imported = false;
			}
		}
		#endregion

		#region Protected Members
		/// <summary>
		/// The cached method list is released before the base releases the module pointer.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if(_py_methods != null)
			{
				_py_methods.Dispose();
				_py_methods = null;
			}
			base.Dispose(disposing);
		}
		#endregion

		#region Private Members
		/// <summary>
		/// Methods are gathered before SetPtr, which marks the pointer as owned. For a zero
		/// pointer, ThrowLastError throws if an error is pending, and only when none is pending
		/// does this return false.
		/// </summary>
		private bool _SetUpModule(IntPtr module_ptr)
		{
			if(module_ptr != IntPtr.Zero)
			{
				// create _py_methods
				_py_methods = _GetMethods(Interpreter, module_ptr);
				SetPtr(module_ptr, true);
				_imported = true;
			}
			else
			{
				if(_py_methods != null)
				{
					_py_methods.Dispose();
					_py_methods = null;
				}

				Interpreter.ThrowLastError();

				_imported = false;
			}

			return _imported;
		}

		/// <summary>
		/// Keeps only the dictionary values that are PyMethod, belong to a module with the same
		/// __name__ and are callable, so functions brought in from other modules are left out.
		/// Returns an empty list if __name__ cannot be read as a string, and throws for a zero
		/// pointer.
		/// </summary>
		private static PyList _GetMethods(PythonInterpreter interpreter, IntPtr module_ptr)
		{
			if(!IntPtr.Zero.Equals(module_ptr))
			{
				PyList py_methods = interpreter.CreatePyList();
				PyString py_module_name = interpreter.ToPyObject((interpreter as IPyObjectApi).PyObject_GetAttrString(module_ptr, "__name__"), true) as PyString;
				if(py_module_name != null)
				{
					string module_name = py_module_name.ToString();
					PyDict py_dict = new PyDict(interpreter, (interpreter as IPyModuleApi).PyModule_GetDict(module_ptr), false);
					PyMethod py_method;
					foreach(DictionaryEntry entry in py_dict)
					{
						py_method = entry.Value as PyMethod;
						if(py_method != null && py_method.ModuleName.Equals(module_name) && (interpreter as IPyObjectApi).PyCallable_Check(py_method.Ptr) == 1)
							py_methods.Add(py_method);
					}
					py_module_name.Dispose();
					py_dict.Dispose();
				}
				return py_methods;
			}
			else
				throw new PyException("Cannot retrieve methods using a null module pointer.");
		}

		private bool _imported;
		private PyList _py_methods;
		#endregion
	}
}
