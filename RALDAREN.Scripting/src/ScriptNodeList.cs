/*
 * A list of script nodes that outside code can read and search but only this assembly can change,
 * with its own enumerator.
 */
using System;
using System.Collections;

namespace RALDAREN.Scripting
{
    public class ScriptNodeList : IEnumerable
    {
        private ArrayList _list;

        internal ScriptNodeList() { _list = new ArrayList(); }

        public int Count { get { return _list.Count; } }
        public ScriptNodeBase this[int index] { get { return (ScriptNodeBase)_list[index]; } }

        internal void Clear() { _list.Clear(); }
        internal void Insert(int index, ScriptNodeBase value) { _list.Insert(index, value); }
        internal void Remove(ScriptNodeBase value) { _list.Remove(value); }

        public bool Contains(ScriptNodeBase value) { return _list.Contains(value); }
        public int IndexOf(ScriptNodeBase value) { return _list.IndexOf(value); }

        internal int Add(ScriptNodeBase value) { return _list.Add(value); }

        public IEnumerator GetEnumerator() { return new ScriptNodeEnumerator(this); }
    }

    internal class ScriptNodeEnumerator : IEnumerator
    {
        private ScriptNodeList _list;
        private int _index;

        /// <summary>
        /// Starts before the first item, so MoveNext must be called before Current.
        /// </summary>
        public ScriptNodeEnumerator(ScriptNodeList list) { _list = list; _index = -1; }

        public void Reset() { _index = -1; }
        /// <summary>
        /// Reads through the list on each access, so changes made during enumeration show up.
        /// Reading before MoveNext or past the end throws from the ArrayList indexer.
        /// </summary>
        public object Current { get { return _list[_index]; } }

        public bool MoveNext()
        {
            // The index keeps rising past the end, so each further MoveNext also returns false.
            _index++;
            if (_index < _list.Count) { return true; }
            return false;
        }
    }
}
