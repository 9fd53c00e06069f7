/*
 * Wraps a native Python dictionary handle as a .NET IDictionary. Each operation casts the owning
 * interpreter to IPyDictApi and calls the matching PyDict_ function on Ptr, and a -1 result, where
 * checked, is passed to ThrowLastError. Keys and values must be PyObject instances. Enumeration
 * goes through PyDictEnumerator, which copies the entries once through CopyTo, so an enumerator
 * already made does not see later changes.
 */
using System;
using System.Collections;

namespace RALDAREN.Scripting.Python
{
    public class PyDict : 
        PyObject, IDictionary
    {
        /// <summary>
        /// Creates an empty dictionary through PyDict_New and hands it to the base with new_ref
        /// true, since the handle was just created.
        /// </summary>
        internal PyDict(PythonInterpreter interpreter)
            : base(interpreter, ((RALDAREN.Scripting.Python._ApiInterfaces.IPyDictApi)interpreter).PyDict_New(), true)
        {
        }

        /// <summary>
        /// Wraps an existing handle; the caller sets new_ref to match the kind of reference ptr is.
        /// </summary>
        internal PyDict(PythonInterpreter interpreter, System.IntPtr ptr, bool new_ref)
            : base(interpreter, ptr, new_ref)
        {
        }

        #region IDictionary Members

        public object this[string key]
        {
            get
            {
                // The item pointer is passed with false because the C API lookup returns a
                // borrowed reference.
                return Interpreter.ToPyObject(((RALDAREN.Scripting.Python._ApiInterfaces.IPyDictApi)Interpreter).PyDict_GetItemString(Ptr, key), false);
            }
            // value must be a PyObject: any other type makes the as cast null, and reading Ptr
            // then throws NullReferenceException.
            set
            {
                ((RALDAREN.Scripting.Python._ApiInterfaces.IPyDictApi)Interpreter).PyDict_SetItemString(Ptr, key, (value as PyObject).Ptr);
            }
        }

        public ICollection Items
        {
            get
            {
                // Builds a fresh list of key/value pairs on each access, wrapped with new_ref true
                // because the C API returns a new reference.
                return new PyList(Interpreter, ((RALDAREN.Scripting.Python._ApiInterfaces.IPyDictApi)Interpreter).PyDict_Items(Ptr), true);
            }
        }

        public void Add(string key, object value)
        {
            ((RALDAREN.Scripting.Python._ApiInterfaces.IPyDictApi)Interpreter).PyDict_SetItemString(Ptr, key, (value as PyObject).Ptr);
        }

        public void Remove(string key)
        {
            // PyDict_DelItemString returns -1 when the delete fails, for example on a missing key,
            // and the pending Python error then goes to ThrowLastError.
            if (((RALDAREN.Scripting.Python._ApiInterfaces.IPyDictApi)Interpreter).PyDict_DelItemString(Ptr, key) == -1)
                Interpreter.ThrowLastError();
        }

        public bool IsReadOnly
        {
            get
            {
                return false;
            }
        }

        public IDictionaryEnumerator GetEnumerator()
        {
            // The enumerator works on a snapshot, so changes made during enumeration are not
            // reflected.
            return new PyDictEnumerator(this);
        }

        #endregion

        #region IDictionary Members

        public object this[object key]
        {
            get
            {
                // Both key and value must be PyObject instances here; the lookup result is
                // borrowed, hence false.
                return Interpreter.ToPyObject(((RALDAREN.Scripting.Python._ApiInterfaces.IPyDictApi)Interpreter).PyDict_GetItem(Ptr, (key as PyObject).Ptr), false);
            }
            set
            {
                int result = ((RALDAREN.Scripting.Python._ApiInterfaces.IPyDictApi)Interpreter).PyDict_SetItem(Ptr, (key as PyObject).Ptr, (value as PyObject).Ptr);
                // PyDict_SetItem signals failure, such as an unhashable key, with -1.
                if (result == -1)
                    Interpreter.ThrowLastError();
            }
        }

        public void Remove(object key)
        {
            if (((RALDAREN.Scripting.Python._ApiInterfaces.IPyDictApi)Interpreter).PyDict_DelItem(Ptr, (key as PyObject).Ptr) == -1)
                Interpreter.ThrowLastError();
        }

        public bool Contains(object key)
        {
            int result = ((RALDAREN.Scripting.Python._ApiInterfaces.IPyDictApi)Interpreter).PyDict_Contains(Ptr, (key as PyObject).Ptr);
            // PyDict_Contains returns 1 when the key is present, 0 when it is absent and -1 on
            // error, so 1 maps to true and 0 to false.
            if (result > -1)
                return System.Convert.ToBoolean(result);
            Interpreter.ThrowLastError();
            // Reached only if ThrowLastError returns without throwing.
            return false;
        }

        public void Clear()
        {
            ((RALDAREN.Scripting.Python._ApiInterfaces.IPyDictApi)Interpreter).PyDict_Clear(Ptr);
        }

        public ICollection Values
        {
            get
            {
                return new PyList(Interpreter, ((RALDAREN.Scripting.Python._ApiInterfaces.IPyDictApi)Interpreter).PyDict_Values(Ptr), true);
            }
        }

        public void Add(object key, object value)
        {
            ((RALDAREN.Scripting.Python._ApiInterfaces.IPyDictApi)Interpreter).PyDict_SetItem(Ptr, (key as PyObject).Ptr, (value as PyObject).Ptr);
        }

        public ICollection Keys
        {
            get
            {
                return new PyList(Interpreter, ((RALDAREN.Scripting.Python._ApiInterfaces.IPyDictApi)Interpreter).PyDict_Keys(Ptr), true);
            }
        }

        public bool IsFixedSize
        {
            get
            {
                return false;
            }
        }

        #endregion

        #region ICollection Members

        public bool IsSynchronized
        {
            get
            {
                return false;
            }
        }

        public int Count
        {
            get
            {
                return ((RALDAREN.Scripting.Python._ApiInterfaces.IPyDictApi)Interpreter).PyDict_Size(Ptr);
            }
        }

        public void CopyTo(Array array, int index)
        {
            // Keys and values come from two separate lists and are paired by position. This relies
            // on the dictionary not changing between the two calls, so that both lists follow the
            // same order.
            PyList keys = Keys as PyList;
            PyList values = Values as PyList;

            for (int i = 0; i < keys.Count; i++)
            {
                // Entries land from index on: with keys a and b and index 3, slot 3 gets (a, value
                // of a) and slot 4 gets (b, value of b). The array needs room for index plus
                // Count.
                array.SetValue(new DictionaryEntry(keys[i], values[i]), index + i);
            }

            // The two temporary lists made above are disposed once copying is done.
            keys.Dispose();
            values.Dispose();
        }

        public object SyncRoot
        {
            get
            {
                return null;
            }
        }

        #endregion

        #region IEnumerable Members

        IEnumerator IEnumerable.GetEnumerator()
        {
            return new PyDictEnumerator(this);
        }

        #endregion
    }

    /// <summary>
    /// Iterates a fixed copy of a PyDict's entries taken when the enumerator is built; _index
    /// starts at -1, before the first entry.
    /// </summary>
    internal class PyDictEnumerator : IDictionaryEnumerator
    {
        System.Collections.DictionaryEntry[] _items;
        int _index = -1;

        public PyDictEnumerator(PyDict dict)
        {
            // A null or empty dictionary yields an empty array, so the first MoveNext returns
            // false.
            if (dict != null && dict.Count > 0)
            {
                _items = new System.Collections.DictionaryEntry[dict.Count];
                dict.CopyTo(_items, 0);
                return;
            }

            _items = new System.Collections.DictionaryEntry[0];
        }

        /// <summary>
        /// Guards Key, Value, Entry and Current, so they throw before the first MoveNext.
        /// </summary>
        void _ValidateIndex()
        {
            if (_index < 0 || _index >= _items.Length)
                throw new InvalidOperationException("Enumerator is before or after the collection.");
        }

        #region IDictionaryEnumerator Members

        public object Key
        {
            get
            {
                _ValidateIndex();
                return _items[_index].Key;
            }
        }

        public object Value
        {
            get
            {
                _ValidateIndex();
                return _items[_index].Value;
            }
        }

        public DictionaryEntry Entry
        {
            get
            {
                _ValidateIndex();
                return _items[_index];
            }
        }

        #endregion

        #region IEnumerator Members

        public void Reset()
        {
            // Rewinds over the same snapshot; the dictionary is not read again.
            _index = -1;
        }

        public object Current
        {
            get
            {
                return Entry;
            }
        }

        public bool MoveNext()
        {

            // Advances only while another entry remains. With two entries, the first call moves -1
            // to 0 and the second moves 0 to 1, both returning true, and the next call returns
            // false.
            if (_index < _items.Length - 1)
            {
                _index++;
                return true;
            }

            return false;
        }
        #endregion

    }
}
