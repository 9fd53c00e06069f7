/*
 * Builds the list of available interpreters once, on first use, by constructing each supported
 * build in turn. A build whose constructor throws PyException is skipped, so the list may hold any
 * subset or none. Other exceptions escape as TypeInitializationException.
 */
using System.Collections.Generic;

namespace RALDAREN.Scripting.Python
{
	public static class PythonManager
	{
		#region Constructors
		static PythonManager()
		{
			_interpreterItems = new List<PythonInterpreter>();
			try
			{
				_interpreterItems.Add(new RALDAREN.Scripting.Python.Python2p4.PythonInterpreter2p4());
			}
			catch(PyException)
			{
			}
			try
			{
				_interpreterItems.Add(new RALDAREN.Scripting.Python.Python2p6.PythonInterpreter2p6());
			}
			catch(PyException)
			{
			}
			try
			{
				_interpreterItems.Add(new RALDAREN.Scripting.Python.Adithon2p6.AdithonInterpreter2p6());
			}
			catch(PyException)
			{
			}
		}
		#endregion

		#region Public Statics
		/// <summary>
		/// Returns the shared list itself, so changes made by one caller are seen by every later
		/// caller.
		/// </summary>
		public static List<PythonInterpreter> Interpreters
		{
			get
			{
				return _interpreterItems;
			}
		}
		#endregion

		#region Private Statics
		private static List<PythonInterpreter> _interpreterItems;
		#endregion
	}
}
