/*
 * Abstract base for an embedded interpreter build. Subclasses supply initialisation, running
 * source text, module import, creation of Python values and arrays, and the reference counting and
 * error lookup that the Py wrappers call. The wrappers also cast the interpreter to API interfaces
 * such as IPyObjectApi and call through them directly, so a subclass must implement those
 * interfaces for the wrappers to work.
 */
using System;

namespace RALDAREN.Scripting.Python
{
	#region PythonInterpreter
	/// <summary>
	/// Summary description for PythonInterpreter.
	/// </summary>
	public abstract class PythonInterpreter
	{
		public enum InterpreterBuildType
		{
			Python,
			ADIthon
		}

		public enum PackageOptions
		{
			None,
			NumPy
		}

		#region Constructors
		internal PythonInterpreter(string name, InterpreterBuildType buildType)
		{
			_name = name;
			_buildType = buildType;
		}
		#endregion

		#region Public Members
		public string Name
		{
			get
			{
				return _name;
			}
		}

		public InterpreterBuildType BuildType
		{
			get
			{
				return _buildType;
			}
		}

		public abstract bool IsInitialized
		{
			get;
		}

		public abstract string Version
		{
			get;
		}

		public abstract bool Initialize();
		public abstract bool Initialize(PackageOptions imports);
		public abstract void Close();
		/// <summary>
		/// PyModule.Import ignores the int this returns.
		/// </summary>
		public abstract int PyRun_SimpleString(string command);

		public abstract PyModule ImportPyModule(string file_name);
		public abstract PyInt CreatePyInt(int value);
		public abstract PyFloat CreatePyFloat(double value);
		public abstract PyString CreatePyString(string value);
		public abstract PyTuple CreatePyTuple(int count);
		public abstract PyTuple CreatePyTuple(params PyObject[] values);
		public abstract PyList CreatePyList();
		public abstract PyList CreatePyList(int count);
		public abstract PyList CreatePyList(params PyObject[] values);
		public abstract PyDict CreatePyDict();
		public abstract PyArray CreatePyArray(params char[] values);
		public abstract PyArray CreatePyArray(params double[] values);
		public abstract PyArray CreatePyArray(params float[] values);
		public abstract PyArray CreatePyArray(params int[] values);
		public abstract PyArray CreatePyArray(params short[] values);
		public abstract PyArray CreatePyArray(params byte[] values);
		public abstract PyArray CreatePyArray(params uint[] values);
		public abstract PyArray CreatePyArray(params ushort[] values);
		#endregion

		#region Internal Members
		/// <summary>
		/// Returns null when no error is pending; ThrowLastError depends on that.
		/// </summary>
		internal abstract PyAPIException GetLastError();
		/// <summary>
		/// new_ref tells the wrapper whether it owns the reference; the wrappers pass true for
		/// results of API calls they own.
		/// </summary>
		internal abstract PyObject ToPyObject(IntPtr ptr, bool new_ref);
		internal abstract void Py_IncRef(IntPtr o);
		/// <summary>
		/// PyObject.CleanUp calls this once for each owned pointer it releases.
		/// </summary>
		internal abstract void Py_DecRef(IntPtr o);
		internal abstract object GetApiInterface(Type apiType);
		#endregion

		#region Protected Members
		/// <summary>
		/// Does nothing when no error is pending, so callers such as PyModule._SetUpModule carry on
		/// and report the failure themselves.
		/// </summary>
		internal void ThrowLastError()
		{
			PyAPIException py_exc = GetLastError();
			if(py_exc != null)
				throw py_exc;
		}
		#endregion

		#region Private Members
		private string _name;
		private InterpreterBuildType _buildType;
		#endregion
	}
	#endregion
}
