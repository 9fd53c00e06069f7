/*
 * Exception that carries the integer status code which XMLScriptManager writes into <status>. The
 * code comes from a ScriptExceptionCode or a raw int, or is set to Inner when another exception is
 * wrapped. GetMessage supplies default text for each code: Unknown and Inner share "Unknown.", and
 * any code not listed gets "Success!".
 */
using System;

namespace RALDAREN.Scripting
{
	public class ScriptException : Exception
	{
		#region Constructors
		/// <summary>
		/// Takes the wrapped exception's message and marks the code as Inner.
		/// </summary>
		public ScriptException(Exception innerException) : base(innerException.Message, innerException)
		{
			_code = (int)ScriptExceptionCode.Inner;
		}
		public ScriptException(ScriptExceptionCode code, Exception innerException) : base(GetMessage(code), innerException)
		{
			_code = (int)code;
		}
		public ScriptException(ScriptExceptionCode code, string message) : base(message)
		{
			_code = (int)code;
		}
		public ScriptException(ScriptExceptionCode code, string message, Exception innerException) : base(message, innerException)
		{
			_code = (int)code;
		}
		/// <summary>
		/// Takes a plain int, so codes outside the enum can be reported.
		/// </summary>
		public ScriptException(int code, string message, Exception innerException) : base(message, innerException)
		{
			_code = code;
		}
		#endregion

		#region Public Members
		public int Code
		{
			get
			{
				return _code;
			}
		}

		public static string GetMessage(ScriptExceptionCode code)
		{
			switch(code)
			{
				case ScriptExceptionCode.Unknown:
				case ScriptExceptionCode.Inner:
					return "Unknown.";
				case ScriptExceptionCode.Argument:
					return "Invalid argument type.";
				case ScriptExceptionCode.ArgumentNull:
					return "Argument cannot be null.";
				case ScriptExceptionCode.Format:
					return "Argument format incorrect.";
				case ScriptExceptionCode.InvalidCast:
					return "Invalid cast.";
				case ScriptExceptionCode.Method:
					return "Invalid method.";
				case ScriptExceptionCode.Object:
					return "Invalid object.";
				case ScriptExceptionCode.Overflow:
					return "Overflow occurred.";
				case ScriptExceptionCode.ParameterCount:
					return "Invalid parameter count.";
				default:
					return "Success!";
			}
		}
		#endregion

		#region Private Members
		private int _code;
		#endregion
	}
}
