/*
 * Concrete PyObject with no members of its own, so any pointer can be wrapped and released through
 * it.
 */
using System;

namespace RALDAREN.Scripting.Python
{
	public class PyUnknown : PyObject
	{
		#region Constructors
		internal PyUnknown(PythonInterpreter interpreter, IntPtr ptr, bool new_ref) : base(interpreter, ptr, new_ref)
		{		
		}
		#endregion
	}
}
