/*
 * Declares converting an object to a PyTuple and filling it back from one, plus a TupleLength.
 */
namespace RALDAREN.Scripting.Python
{
    public interface IPyConvertible
    {
        int TupleLength { get; }
        
        PyTuple ToPyTuple(PythonInterpreter interpreter);
        void FromPyTuple(PythonInterpreter interpreter, PyTuple py_tuple);

    }
}
