/*
 * Wrapper for the object that PyObject.GetPyType returns, adding nothing beyond the base reference
 * handling.
 */
using System;

namespace RALDAREN.Scripting.Python
{
	public class PyTypeObject : PyObject
	{
		#region Constructors
		internal PyTypeObject(PythonInterpreter interpreter, IntPtr ptr, bool new_ref) : base(interpreter, ptr, new_ref)
		{
		}
		#endregion
	}
}
