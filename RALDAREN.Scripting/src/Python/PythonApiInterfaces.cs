/*
 * Wraps Python integers, floats, numeric arrays and code objects as managed objects built on
 * PyObject, each holding an interpreter and a native pointer. The number and array classes reach
 * native code through the interpreter cast to a per-type API interface such as IPyIntApi or
 * IPyArrayApi. PyArray copies .NET arrays into native arrays tagged with a type code and copies
 * them back, picking one of two code tables by its _NUMPY flag. PyCode reads code-object
 * attributes and disposes each temporary wrapper it gets.
 */
using System;
using RALDAREN.Scripting.Python._ApiInterfaces;

namespace RALDAREN.Scripting.Python
{
	public class PyInt : PyObject
	{
		/// <summary>
		/// The pointer comes from PyInt_FromLong, a creating call, so new_ref is true; the other
		/// constructor lets callers say whether an existing pointer is already owned.
		/// </summary>
		internal PyInt(PythonInterpreter interpreter, int value) : base(interpreter, ((IPyIntApi) interpreter).PyInt_FromLong(value), true)
		{
		}
		
		internal PyInt(PythonInterpreter interpreter, IntPtr ptr, bool new_ref) : base(interpreter, ptr, new_ref)
		{
		}
		
		public int ToInt32()
		{
			return ((IPyIntApi) Interpreter).PyInt_AsLong(Ptr);
		}
	
	}


	public class PyFloat : PyObject
	{
		internal PyFloat(PythonInterpreter interpreter, double value) : base(interpreter, ((IPyFloatApi) interpreter).PyFloat_FromDouble(value), true)
		{
		}

		internal PyFloat(PythonInterpreter interpreter, IntPtr ptr, bool new_ref) : base(interpreter, ptr, new_ref)
		{
		}

		public double ToDouble()
		{
			return ((IPyFloatApi) Interpreter).PyFloat_AsDouble(Ptr);
		}
	
	}


	public class PyArray : PyObject
	{
		/// <summary>
		/// Implicit values count up from the member before them, so inserting or reordering members
		/// changes the codes sent to native code.
		/// </summary>
		private enum NPY_TYPES
		{
		    NPY_BOOL=0,
		    NPY_BYTE, NPY_UBYTE,
        	NPY_SHORT, NPY_USHORT,
        	NPY_INT, NPY_UINT,
        	NPY_LONG, NPY_ULONG,
        	NPY_LONGLONG, NPY_ULONGLONG,
        	NPY_FLOAT, NPY_DOUBLE, NPY_LONGDOUBLE,
        	NPY_CFLOAT, NPY_CDOUBLE, NPY_CLONGDOUBLE,
        	NPY_OBJECT=17,
        	NPY_STRING, NPY_UNICODE,
        	NPY_VOID,
        	NPY_NTYPES,
                
        	/* 
        	 * NPY_NOTYPE means the data type number is not set; eg when
        	 * this is a Py_None
        	 */
        	NPY_NOTYPE,
        	/* Some Special aliases to make life more convenient */
        	NPY_CHAR=23,		

        	NPY_USERDEF=256,		  /* leave room for characters */
                
		}
		
		/// <summary>
		/// Code table used when _NUMPY is false; its values differ from NPY_TYPES, so a code must
		/// be read against the table it was written with.
		/// </summary>
		private enum PyArray_TYPES
		{
	        PyArray_CHAR,
	        PyArray_UBYTE, PyArray_SBYTE,
	        PyArray_SHORT,
	        PyArray_USHORT,
	        PyArray_INT,
	        PyArray_UINT,
	        PyArray_LONG,
	        PyArray_FLOAT, PyArray_DOUBLE,
	        PyArray_CFLOAT, PyArray_CDOUBLE,
	        PyArray_OBJECT,
	        PyArray_NTYPES,
	        PyArray_NOTYPE,
		}
	        

		/// <summary>
		/// Selects which table the constructors write and ElementType reads; both sides must agree
		/// for a round trip.
		/// </summary>
		private bool _NUMPY = true;

		internal PyArray(PythonInterpreter interpreter, params char[] values) : base(interpreter)
		{
			_SetArray(values, _NUMPY ? (int) NPY_TYPES.NPY_CHAR : (int) PyArray_TYPES.PyArray_CHAR);
		}
		
		internal PyArray(PythonInterpreter interpreter, params double[] values) : base(interpreter)
		{
			_SetArray(values, _NUMPY ? (int) NPY_TYPES.NPY_DOUBLE : (int) PyArray_TYPES.PyArray_DOUBLE);
        }

		internal PyArray(PythonInterpreter interpreter, params float[] values) : base(interpreter)
		{
			_SetArray(values, _NUMPY ? (int) NPY_TYPES.NPY_FLOAT : (int) PyArray_TYPES.PyArray_FLOAT);
		}
		
		internal PyArray(PythonInterpreter interpreter, params int[] values) : base(interpreter)
		{
			// int[] is tagged with the long code, which _GetNumpyType maps back to int, so new
			// PyArray(interp, 1, 2, 3) returns an int[3] from ToArray.
			_SetArray(values, _NUMPY ? (int) NPY_TYPES.NPY_LONG : (int) PyArray_TYPES.PyArray_LONG);
		}
		
		internal PyArray(PythonInterpreter interpreter, params short[] values) : base(interpreter)
		{
			_SetArray(values, _NUMPY ? (int) NPY_TYPES.NPY_SHORT : (int) PyArray_TYPES.PyArray_SHORT);
		}
		
		internal PyArray(PythonInterpreter interpreter, params byte[] values) : base(interpreter)
		{
			_SetArray(values, _NUMPY ? (int) NPY_TYPES.NPY_UBYTE : (int) PyArray_TYPES.PyArray_UBYTE);
		}
		
		internal PyArray(PythonInterpreter interpreter, params uint[] values) : base(interpreter)
		{
			_SetArray(values, _NUMPY ? (int) NPY_TYPES.NPY_UINT : (int) PyArray_TYPES.PyArray_UINT);
		}
		
		internal PyArray(PythonInterpreter interpreter, params ushort[] values) : base(interpreter)
		{
			_SetArray(values, _NUMPY ? (int) NPY_TYPES.NPY_USHORT : (int) PyArray_TYPES.PyArray_USHORT);
		}
		
		internal PyArray(PythonInterpreter interpreter, IntPtr ptr, bool new_ref) : base(interpreter, ptr, new_ref)
		{
		}

		public int Length
		{
			get { return ((IPyArrayApi) Interpreter).PyArray_Size(Ptr); }
		}
		
		public Type ElementType
		{
			get { return _NUMPY ? _GetNumpyType() : _GetNumericType(); }
		}

		/// <summary>
		/// On a non-zero pointer the result is stored as an owned reference; on failure the
		/// interpreter reports its pending Python error.
		/// </summary>
		private void _SetArray(Array values, int type)
		{
			IntPtr nptr = ((IPyArrayApi) Interpreter).PyArray_FromArray(values, type);
			if (!IntPtr.Zero.Equals(nptr))
			{
				SetPtr(nptr, true);
			}
			else
			{
				Interpreter.ThrowLastError();
			}
		}

		/// <summary>
		/// Sizes the managed array from ElementType and Length, then lets native code fill it; a
		/// nonzero status means the copy failed.
		/// </summary>
		public Array ToArray()
		{
			Array values = Array.CreateInstance(ElementType, Length);
			int ret = ((IPyArrayApi) Interpreter).PyArray_ToArray(Ptr, values);
			if (ret == 0)
			{
				return values;
			}
			else
			{
				Interpreter.ThrowLastError();
				// Reached only if ThrowLastError returns without throwing.
				return null;
			}
		}
		
		private Type _GetNumpyType()
		{
			NPY_TYPES nptype = (NPY_TYPES) ((IPyArrayApi) Interpreter).PyArray_GetType(Ptr);
			switch (nptype)
			{
				case NPY_TYPES.NPY_CHAR:
					return typeof(char);
					
				case NPY_TYPES.NPY_DOUBLE:
					return typeof(double);
					
				case NPY_TYPES.NPY_FLOAT:
					return typeof(float);
					
				case NPY_TYPES.NPY_INT:
					return typeof(int);
					
				// Both the int and long codes map to Int32, so either kind of array converts to
				// int[].
				case NPY_TYPES.NPY_LONG:
					return typeof(int);
					
				case NPY_TYPES.NPY_SHORT:
					return typeof(short);
					
				case NPY_TYPES.NPY_UBYTE:
					return typeof(byte);
					
				case NPY_TYPES.NPY_UINT:
					return typeof(uint);
					
				case NPY_TYPES.NPY_USHORT:
					return typeof(ushort);
					
				// Any other code, such as NPY_BOOL or the 64-bit types, ends here; a code with no
				// enum member prints as its number.
				default:
					throw new PyException(string.Format("Error in PyArray._GetNumpyType(). Type '{0}' is not supported.", nptype.ToString()));
			}
		}
		
		private Type _GetNumericType()
		{
			PyArray_TYPES type = (PyArray_TYPES) ((IPyArrayApi) Interpreter).PyArray_GetType(Ptr);
			switch (type)
			{
				case PyArray_TYPES.PyArray_CHAR:
					return typeof(char);
					
				case PyArray_TYPES.PyArray_DOUBLE:
					return typeof(double);
					
				case PyArray_TYPES.PyArray_FLOAT:
					return typeof(float);
					
				case PyArray_TYPES.PyArray_INT:
					return typeof(int);
					
				case PyArray_TYPES.PyArray_LONG:
					return typeof(int);
					
				case PyArray_TYPES.PyArray_SHORT:
					return typeof(short);
					
				case PyArray_TYPES.PyArray_UBYTE:
					return typeof(byte);
					
				case PyArray_TYPES.PyArray_UINT:
					return typeof(uint);
					
				case PyArray_TYPES.PyArray_USHORT:
					return typeof(ushort);
					
				default:
					throw new PyException(string.Format("Error in PyArray._GetNumericType(). Type '{0}' is not supported.", type.ToString()));
			}
		}
		
	}


	public class PyCode : PyObject
	{
		internal PyCode(PythonInterpreter interpreter, IntPtr ptr, bool new_ref) : base(interpreter, ptr, new_ref)
		{
		}

		public string Name
		{
			get
			{
				// as yields null when GetAttribute does not return a PyString, giving an empty
				// name; the temporary wrapper is disposed once its text is copied.
				PyString pystr = GetAttribute("co_name") as PyString;
				if (null != pystr)
				{
					string name = pystr.ToString();
					pystr.Dispose();
					return name;
				}
				else
				{
					return "";
				}
			}
		}
		
		public string FileName
		{
			get
			{
				PyString pystr = GetAttribute("co_filename") as PyString;
				if (null != pystr)
				{
					string filename = pystr.ToString();
					pystr.Dispose();
					return filename;
				}
				else
				{
					return "";
				}
			}
		}
		
		public int FirstLineNumber
		{
			get
			{
				// -1 is the sentinel when co_firstlineno is not a PyInt; the wrapper is disposed
				// after its value is read.
				PyInt pyint = GetAttribute("co_firstlineno") as PyInt;
				if (null != pyint)
				{
					int val = pyint.ToInt32();
					pyint.Dispose();
					return val;
				}
				else
				{
					return -1;
				}
			}
		}
		
		public int ArgCount
		{
			get
			{
				PyInt pyint = GetAttribute("co_argcount") as PyInt;
				if (null != pyint)
				{
					int val = pyint.ToInt32();
					pyint.Dispose();
					return val;
				}
				else
				{
					return -1;
				}
			}
		}
		
		public PyTuple VarNames
		{
			// Unlike the other properties, the wrapper is returned undisposed, so the caller owns
			// it; null when co_varnames is not a PyTuple.
			get { return GetAttribute("co_varnames") as PyTuple; }
		}
		
	}
}
