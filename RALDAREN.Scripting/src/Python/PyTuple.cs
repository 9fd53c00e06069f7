/*
 * Wraps a Python tuple. Items and slices are read through the tuple API, single items can be
 * written to fill a newly created tuple, and slice assignment always throws.
 */
using RALDAREN.Scripting.Python._ApiInterfaces;

namespace RALDAREN.Scripting.Python
{
    public class PyTuple : PySequence
    {
        /// <summary>
        /// PyTuple_New makes a tuple with count empty slots, owned by this wrapper. The values
        /// constructor then fills the slots in order.
        /// </summary>
        internal PyTuple(PythonInterpreter interpreter, int count) :
            base(interpreter, (interpreter as IPyTupleApi).PyTuple_New(count), true) { }

        internal PyTuple(PythonInterpreter interpreter, params PyObject[] values) :
            this(interpreter, values.Length)
        {
            for (int i = 0; i < values.Length; i++)
            { this[i] = values[i]; }
        }

        internal PyTuple(PythonInterpreter interpreter, System.IntPtr ptr, bool new_ref) :
            base(interpreter, ptr, new_ref) { }

        public override int Count
        { get { return (Interpreter as IPyTupleApi).PyTuple_Size(Ptr); } }

        public override object this[int index]
        {
            get {
                // The item is wrapped as a borrowed reference (false), so this wrapper does not
                // own it. A null wrapper raises the pending Python error.
                PyObject value = Interpreter.ToPyObject((Interpreter as IPyTupleApi).PyTuple_GetItem(Ptr, index), false);
                if (value == null) { Interpreter.ThrowLastError(); }
                return value;
            }
            set {
                PyObject py_value = (value as PyObject);
                // The tuple takes a reference even when it fails, so a borrowed value gets one first.
                if (!py_value.IsNewRef) { Interpreter.Py_IncRef(py_value.Ptr); }
                py_value.StealRef();
                if ((Interpreter as IPyTupleApi).PyTuple_SetItem(Ptr, index, py_value.Ptr) != 0) { Interpreter.ThrowLastError(); }
            }
        }

        // Tuple-specific methods

        public override PySequence this[int index_1, int index_2]
        {
            get {
                // The slice is a new tuple owned by the returned wrapper. With index_1 1 and
                // index_2 3, it holds items 1 and 2.
                PyObject obj = Interpreter.ToPyObject((Interpreter as IPyTupleApi).PyTuple_GetSlice(Ptr, index_1, index_2), true);
                if (obj == null) { Interpreter.ThrowLastError(); }
                return (obj as PySequence);
            }
            set {
                // Tuple slices are read-only here. Items can only be placed one at a time through
                // the single-index setter.
                throw new PyException("Cannot set a slice of a PyTuple.");
            }
        }
    }
}
