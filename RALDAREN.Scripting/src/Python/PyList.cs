using RALDAREN.Scripting.Python._ApiInterfaces;
using System;
using System.Collections;

namespace RALDAREN.Scripting.Python
{
    public class PyList : PySequence, IList
    {
        internal PyList(PythonInterpreter interpreter) :
            this(interpreter, 0) { }

        internal PyList(PythonInterpreter interpreter, int count) :
            base(interpreter, (interpreter as IPyListApi).PyList_New(count), true) { }

        internal PyList(PythonInterpreter interpreter, params PyObject[] values) :
            this(interpreter, values.Length)
        {
            for (int i = 0; i < values.Length; i++)
            { this[i] = values[i]; }
        }

        internal PyList(PythonInterpreter interpreter, IntPtr ptr, bool new_ref) :
            base(interpreter, ptr, new_ref) { }

        public override int Count
        { get { return (Interpreter as IPyListApi).PyList_Size(Ptr); } }

        public override PySequence this[int index_1, int index_2]
        {
            get {
                PyObject obj = Interpreter.ToPyObject((Interpreter as IPyListApi).PyList_GetSlice(Ptr, index_1, index_2), true);
                if (obj == null) { Interpreter.ThrowLastError(); }
                return (obj as PySequence);
            }
            set {
                if ((Interpreter as IPyListApi).PyList_SetSlice(Ptr, index_1, index_2, value.Ptr) != 0)
                {
                    Interpreter.ThrowLastError();
                }
            }
        }

        // List-specific methods

        public PyTuple ToTuple()
        {
            PyObject tuple = Interpreter.ToPyObject((Interpreter as IPySequenceApi).PySequence_Tuple(Ptr), true);
            if (tuple == null) { Interpreter.ThrowLastError(); }
            return (tuple as PyTuple);
        }

        public void Sort()
        {
            if ((Interpreter as IPyListApi).PyList_Sort(Ptr) != 0) { Interpreter.ThrowLastError(); }
        }

        public void Reverse()
        {
            if ((Interpreter as IPyListApi).PyList_Reverse(Ptr) != 0) { Interpreter.ThrowLastError(); }
        }

        // IList Methods
        public bool IsReadOnly { get { return false; } }

        public override object this[int index]
        {
            get {
                PyObject value = Interpreter.ToPyObject((Interpreter as IPyListApi).PyList_GetItem(Ptr, index), false);
                if (value == null) { Interpreter.ThrowLastError(); }
                return value;
            }
            set {
                PyObject py_value = (value as PyObject);
                // The list takes a reference even when it fails, so a borrowed value gets one first.
                if (!py_value.IsNewRef) { Interpreter.Py_IncRef(py_value.Ptr); }
                py_value.StealRef();
                if ((Interpreter as IPyListApi).PyList_SetItem(Ptr, index, py_value.Ptr) != 0)
                { Interpreter.ThrowLastError(); }
            }
        }

        /// <summary>
        /// Removes an item from the list, stored at specified index.
        /// </summary>
        public void RemoveAt(int index)
        {
            if ((Interpreter as IPySequenceApi).PySequence_DelItem(Ptr, index) == -1) { Interpreter.ThrowLastError(); }
        }

        /// <summary>
        /// Inserts an item into the list, BEFORE the item at specified location.
        /// </summary>
        public void Insert(int index, object value)
        {
            PyObject py_item = value as PyObject;
            if ((Interpreter as IPyListApi).PyList_Insert(Ptr, index, py_item.Ptr) == -1) { Interpreter.ThrowLastError(); }
        }

        /// <summary>
        /// Removes the first occurance of the item from the list.
        /// </summary>
        public void Remove(object value)
        {
            int index = IndexOf(value);
            if (index > -1) { RemoveAt(index); }
        }

        public bool Contains(object value)
        {
            int ret = (Interpreter as IPySequenceApi).PySequence_Contains(Ptr, (value as PyObject).Ptr);
            if (ret > -1) { return Convert.ToBoolean(ret); }
            else { Interpreter.ThrowLastError(); return false; }
        }

        public void Clear()
        {
            // Deleting the whole slice empties the list for every holder.
            if ((Interpreter as IPyListApi).PyList_SetSlice(Ptr, 0, Count, IntPtr.Zero) != 0) { Interpreter.ThrowLastError(); }
        }
        public int IndexOf(object value)
        {
            int index = (Interpreter as IPySequenceApi).PySequence_Index(Ptr, (value as PyObject).Ptr);
            // An absent item leaves a ValueError pending; taking it clears it.
            if (index == -1) { Interpreter.GetLastError(); }
            return index;
        }

        /// <summary>
        /// Appends an item to the end of the list.
        /// </summary>
        /// <returns>Index of item in the list.</returns>
        public int Add(object value)
        {
            if ((Interpreter as IPyListApi).PyList_Append(Ptr, (value as PyObject).Ptr) == 0)
            { return Count - 1; }
            else { Interpreter.ThrowLastError(); return -1; }
        }

        public bool IsFixedSize { get { return false; } }
    }
}
