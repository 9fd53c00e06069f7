/*
 * Base for the Python list and tuple wrappers, exposing them as a non-generic ICollection.
 * Subclasses supply item access, slicing and Count, and CopyTo and enumeration are built on those.
 */
using RALDAREN.Scripting.Python._ApiInterfaces;
using System.Collections;

namespace RALDAREN.Scripting.Python
{
    public abstract class PySequence : PyObject, ICollection, IEnumerable
    {
        public abstract object this[int index] { get; set; }
        public abstract PySequence this[int index_1, int index_2] { get; set; }
        public abstract int Count { get; }

        internal PySequence(PythonInterpreter interpreter, System.IntPtr ptr, bool new_ref) :
            base(interpreter, ptr, new_ref) { }

        public bool IsSynchronized { get { return false; } }

        public void CopyTo(System.Array array, int index)
        {
            // Copying stops at whichever ends first, the sequence or the array. With Count 5,
            // index 3 and array length 6, items 0 to 2 are copied.
            for (int i = 0; i < Count && (i + index) < array.Length; i++)
            { array.SetValue(this[i], index + i); }
        }

        public object SyncRoot { get { return null; } }
        public IEnumerator GetEnumerator() { return new PySequenceEnumerator(this); }
    }
}
