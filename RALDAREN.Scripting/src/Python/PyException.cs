using System;

namespace RALDAREN.Scripting.Python
{
    /// <summary>
    /// Exception relating to dealing with the .NET PYTHON interface.
    /// </summary>
    public class PyException : Exception
    {
        /// <summary>
        /// Throws an exception specifying an error with the .NET PYTHON interface.
        /// </summary>
        /// <param name="message">Specifies the exception message.</param>
        /// <param name="innerException">Specifies the inner exception.</param>
        public PyException(string message, Exception innerException) : 
            base(message, innerException)
        {

        }

        /// <summary>
        /// Throws an exception specifying an error with the .NET PYTHON interface.
        /// </summary>
        /// <param name="message">Specifies the exception message.</param>
        public PyException(string message) :
            base(message) { }

        /// <summary>
        /// Throws an exception specifying an error with the .NET PYTHON interface.
        /// </summary>
        public PyException() :
            this("Unknown python error occurred.") { }

    }

    /// <summary>
    /// Exception relating to dealing with the .NET PYTHON interface.
    /// </summary>
    public class PyAPIException : PyException
    {
        private string _py_stack_trace;

        internal PyAPIException(string message, string py_stack_trace) :
            base(message)
        {
            _py_stack_trace = py_stack_trace;
        }

        /// <summary>
        /// Gets the Python Error Stack Trace.
        /// </summary>
        public string PyStackTrace
        {
            get
            {
                return _py_stack_trace;
            }
        }
    }

}
