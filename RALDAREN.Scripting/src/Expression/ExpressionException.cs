/*
 * Defines the exception type for expression errors, with three constructors that pass the message
 * and inner exception to Exception.
 */
using System;

namespace RALDAREN.Scripting.Expression
{
	public class ExpressionException : Exception
	{
		public ExpressionException() : base()
		{
		}
		
		public ExpressionException(string message) : base(message)
		{
		}
		
		public ExpressionException(string message, Exception innerException) : base(message, innerException)
		{
		}
	
	}
}
