/*
 * Base wrapper for a native Python object pointer that belongs to an interpreter. It tracks
 * whether the wrapper holds its own reference (new_ref), and only then does CleanUp decrement the
 * reference count. That happens through Dispose, through the finalizer, or when SetPtr replaces
 * the pointer. Helpers read the object's type, attributes, dir() list and string form through the
 * interpreter's API interfaces, and wrap each result as an owned reference.
 */
using System;
using RALDAREN.Scripting.Python._ApiInterfaces;

namespace RALDAREN.Scripting.Python
{
	/// <summary>
	/// Summary description for PyObject.
	/// </summary>
	public abstract class PyObject : IDisposable
	{
		#region Constructors
		internal PyObject(PythonInterpreter interpreter) : this(interpreter, IntPtr.Zero, false)
		{
		}

		/// <summary>
		/// new_ref true means this wrapper owns one reference and must release it; false means the
		/// pointer is only borrowed.
		/// </summary>
		internal PyObject(PythonInterpreter interpreter, IntPtr ptr, bool new_ref)
		{
			_interpreter = interpreter;
			_ptr = ptr;
			_new_ref = new_ref;
		}

		/// <summary>
		/// Dispose(false) still calls CleanUp, so an undisposed owned pointer is decremented on the
		/// finalizer thread.
		/// </summary>
		~PyObject()
		{
			Dispose(false);
		}
		#endregion

		#region Public Members
		public IntPtr Ptr
		{
			get
			{
				return _ptr;
			}
		}

		public bool IsNewRef
		{
			get
			{
				return _new_ref;
			}
		}
		
		/// <summary>
		/// Returns null for a zero pointer, and also when the wrapped dir() result is not a PyList.
		/// </summary>
		public PyList Dir
		{
			get
			{
				if(IntPtr.Zero.Equals(_ptr))
					return null;

				return (_interpreter.ToPyObject((_interpreter as IPyObjectApi).PyObject_Dir(_ptr), true)) as PyList;
			}
		}

		protected internal PythonInterpreter Interpreter
		{
			get
			{
				return _interpreter;
			}
		}
		#endregion

		#region Internal Members
		/// <summary>
		/// After this call the wrapper no longer decrements the pointer, so whoever took the
		/// reference becomes responsible for it.
		/// </summary>
		internal void StealRef()
		{
			_new_ref = false;
		}
		#endregion

		#region Protected Members
		protected virtual void Dispose(bool disposing)
		{
			if(!_disposed)
			{
				// Release the native unmanaged resources you added in this derived class here.
				CleanUp();

				_disposed = true;
			}
		}

		/// <summary>
		/// The old pointer is released only when it differs, so setting the same pointer again
		/// keeps it; the ownership flag is then taken from the argument.
		/// </summary>
		protected void SetPtr(IntPtr ptr, bool new_ref)
		{
			if(!_ptr.Equals(ptr))
				CleanUp();

			_ptr = ptr;
			_new_ref = new_ref;
		}

		/// <summary>
		/// Zeroes the pointer whether or not it was owned, and calls Py_DecRef only for an owned
		/// one.
		/// </summary>
		protected void CleanUp()
		{
			if(!IntPtr.Zero.Equals(_ptr))
			{
				if(_new_ref)
				{
					_interpreter.Py_DecRef(_ptr);
					_new_ref = false;
				}
				_ptr = IntPtr.Zero;
			}
		}
		#endregion

		#region Public Members
		/// <summary>
		/// Builds a temporary PyString from this object, copies out its text, then disposes it.
		/// </summary>
		public override string ToString()
		{
			PyString py_text = new PyString(_interpreter, this);
			string rtn_val = py_text.ToString();
			py_text.Dispose();

			return rtn_val;
		}

		public PyTypeObject GetPyType()
		{
			if(IntPtr.Zero.Equals(_ptr))
				return null;

			return new PyTypeObject(_interpreter, (_interpreter as IPyObjectApi).PyObject_Type(_ptr), true);
		}

		/// <summary>
		/// Returns null when the pointer is zero or the attribute is absent. Otherwise it returns
		/// an owned wrapper, which the caller should dispose.
		/// </summary>
		public PyObject GetAttribute(string attr_name)
		{
			if(!IntPtr.Zero.Equals(_ptr) && ((_interpreter as IPyObjectApi).PyObject_HasAttrString(_ptr, attr_name) != 0))
				return _interpreter.ToPyObject((_interpreter as IPyObjectApi).PyObject_GetAttrString(_ptr, attr_name), true);

			return null;
		}
		#endregion

		#region IDisposable Members
		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}
		#endregion

		#region Private Members
		private PythonInterpreter _interpreter;
		private IntPtr _ptr;
		private bool _new_ref = false;
		private bool _disposed = false;
		#endregion
	}
}
