#region no PrettyPrint
// ReSharper disable ArrangeThisQualifier
#endregion
using System;
using RALDAREN.Scripting.Python._ApiInterfaces;

namespace RALDAREN.Scripting.Python {
    /// <summary>
    /// String Type for the Python interpreter
    /// </summary>
    public class PyString : PyObject {
        /// <summary>
        /// Creates a Python string from a .NET string through PyString_FromString and passes true
        /// as new_ref for the returned pointer.
        /// </summary>
        internal PyString(PythonInterpreter interpreter, string value)
            : base(interpreter, (interpreter as IPyStringApi).PyString_FromString(value), true) {
        }

        /// <summary>
        /// Gets the string form of any Python object through PyObject_Str, as str(obj) does in
        /// Python.
        /// </summary>
        internal PyString(PythonInterpreter interpreter, PyObject obj)
            : base(interpreter, (interpreter as IPyObjectApi).PyObject_Str(obj.Ptr), true) {
        }

        /// <summary>
        /// Wraps an existing pointer, with the caller's new_ref flag passed through unchanged.
        /// </summary>
        internal PyString(PythonInterpreter interpreter, IntPtr ptr, bool new_ref)
            : base(interpreter, ptr, new_ref) {
        }
        
        public override string ToString() {
            // Reads the text back from the wrapped pointer through PyString_AsString.
            return (Interpreter as IPyStringApi).PyString_AsString(Ptr);
        }
    }
}
