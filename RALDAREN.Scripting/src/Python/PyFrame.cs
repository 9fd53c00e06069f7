/*
 * Wraps a Python frame object, reading its code object from f_code and its current line from
 * f_lineno.
 */
using System;

namespace RALDAREN.Scripting.Python
{
	public class PyFrame : PyObject
	{
		#region Constructors
		internal PyFrame(PythonInterpreter interpreter, IntPtr ptr, bool new_ref) : base(interpreter, ptr, new_ref)
		{		
		}
		#endregion

		#region Public Members
		/// <summary>
		/// Returns an owned wrapper that the caller should dispose, or null when the attribute is
		/// absent or is not a PyCode.
		/// </summary>
		public PyCode Code
		{
			get
			{
				return GetAttribute("f_code") as PyCode;
			}
		}

		/// <summary>
		/// Returns -1 when the attribute is missing or is not a PyInt; the temporary wrapper is
		/// disposed after its value is read.
		/// </summary>
		public int LineNumber
		{
			get
			{
				PyInt rtn_val = GetAttribute("f_lineno") as PyInt;
				if(rtn_val != null)
				{
					int i_rtn_val = rtn_val.ToInt32();
					rtn_val.Dispose();
					return i_rtn_val;
				}
				return -1;
			}
		}
		#endregion
	}
}
