/*
 * Wraps a Python traceback object and renders it as text: GetStackTrace reads the frame, code and
 * line of one entry, then recurses along the tb_next chain, disposing each wrapper it fetched once
 * its text is built.
 */
using System;

namespace RALDAREN.Scripting.Python
{
    internal class PyTraceBack : PyObject
    {
        internal PyTraceBack(PythonInterpreter interpreter, IntPtr ptr, bool new_ref) :
            base(interpreter, ptr, new_ref)
        {

        }

        public PyFrame Frame
        {
            get
            {
                return GetAttribute("tb_frame") as PyFrame;
            }
        }

        public int LineNumber
        {
            get
            {
                // The wrapper is disposed once its value is read; -1 is returned when tb_lineno is
                // missing or not a PyInt.
                PyInt i = GetAttribute("tb_lineno") as PyInt;
                if (i != null)
                {
                    var n = i.ToInt32();
                    i.Dispose();
                    return n;
                }
                return -1;
            }
        }

        public PyTraceBack Next
        {
            get
            {
                return GetAttribute("tb_next") as PyTraceBack;
            }
        }

        public string GetStackTrace()
        {
            PyFrame frame = Frame;
            PyCode code = frame.Code;
            PyTraceBack next = Next;
            string message = string.Format("    Function \"{0}\" in {1}, line #{2}", code.Name, code.FileName, LineNumber);
            if (next != null)
            {
                // Deeper entries are prepended, so a chain A→B→C prints C, then B, then A, one per
                // line.
                message = next.GetStackTrace() + "\n" + message;
                next.Dispose();
            }
            code.Dispose();
            frame.Dispose();
            return message;
        }
    }
}
