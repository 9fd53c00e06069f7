/*
 * Wraps a dictionary from bit vector sections to value fields and raises internal events as fields
 * enter or leave it, so listeners in the same assembly can follow its contents. Add, Remove and
 * the indexer setter change the inner dictionary before raising any event, so a call that throws,
 * such as a duplicate Add, raises none. Clearing raises Clearing before and Cleared after, with no
 * event per field. Reads, counts and enumeration pass straight through to the inner dictionary.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace DortaTor.Common.BitFields {
    public sealed class BitFieldDictionary : IDictionary<BitVector.Section, IValueField<BitVector>> {
        // Fields

        Dictionary<BitVector.Section, IValueField<BitVector>> _dictionary;

        // Events

        #region Events

        internal event EventHandler<BitFieldEventArgs> ValueAdded;
        /// <summary>
        /// Carries the outgoing field; raised by both Remove methods and by the indexer setter when
        /// it replaces a non-null field.
        /// </summary>
        internal event EventHandler<BitFieldEventArgs> ValueRemoved;
        /// <summary>
        /// Raised while the entries are still present, so handlers can still read what is about to
        /// go.
        /// </summary>
        internal event EventHandler Clearing;
        internal event EventHandler Cleared;

        #endregion

        #region Event Declarants

        internal sealed class BitFieldEventArgs : EventArgs {
            private IValueField<BitVector> _field;

            public BitFieldEventArgs (IValueField<BitVector> field) {
                this._field = field;
            }

            public IValueField<BitVector> Field {
                get { return _field; }
            }
        }

        #endregion

        // Constructor

        public BitFieldDictionary () {
            _dictionary = new Dictionary<BitVector.Section, IValueField<BitVector>>();
        }

        private Dictionary<BitVector.Section, IValueField<BitVector>> Dictionary {
            get { return _dictionary; }
        }

        /// <summary>
        /// The same instance typed as a pair collection, so the explicit members below can call
        /// Dictionary's explicitly implemented pair Add, Remove and Contains.
        /// </summary>
        private ICollection<KeyValuePair<BitVector.Section, IValueField<BitVector>>> Collection {
            get { return _dictionary; }
        }

        public bool ContainsValue (IValueField<BitVector> value) {
            return Dictionary.ContainsValue(value);
        }

        /// <summary>
        /// Raising with no subscribers is a no-op because of the null check.
        /// </summary>
        private void OnValueAdded (BitFieldEventArgs e) {
            if (ValueAdded != null)
                ValueAdded(this, e);
        }

        private void OnValueRemoved (BitFieldEventArgs e) {
            if (ValueRemoved != null)
                ValueRemoved(this, e);
        }

        private void OnCleared (EventArgs e) {
            if (Cleared != null)
                Cleared(this, e);
        }

        private void OnClearing (EventArgs e) {
            if (Clearing != null)
                Clearing(this, e);
        }

        #region IDictionary<BitVector.Section,IValueField<BitVector>> Members

        /// <summary>
        /// Dictionary.Add throws on a duplicate key before the event, so a rejected add is never
        /// announced; a null value is stored and still announced.
        /// </summary>
        public void Add (BitVector.Section key, IValueField<BitVector> value) {
            Dictionary.Add(key, value);
            OnValueAdded(new BitFieldEventArgs(value));
        }

        public bool ContainsKey (BitVector.Section key) {
            return Dictionary.ContainsKey(key);
        }

        public ICollection<BitVector.Section> Keys {
            get { return Dictionary.Keys; }
        }

        public bool Remove (BitVector.Section key) {
            // Get value.
            IValueField<BitVector> outgoingField;
            // Reads the outgoing field first, since it can't be read after removal; a missing key
            // leaves it null.
            Dictionary.TryGetValue(key, out outgoingField);

            // Remove regardless of null-value status.
            if (Dictionary.Remove(key)) {
                // A stored null is removed silently, yet the method still returns true.
                if (outgoingField != null) {
                    OnValueRemoved(new BitFieldEventArgs(outgoingField));
                }

                return true;
            }

            return false;
        }

        public bool TryGetValue (BitVector.Section key, out IValueField<BitVector> value) {
            return Dictionary.TryGetValue(key, out value);
        }

        public ICollection<IValueField<BitVector>> Values {
            get { return Dictionary.Values; }
        }

        public IValueField<BitVector> this[BitVector.Section key] {
            // Throws KeyNotFoundException for a missing key; TryGetValue probes without throwing.
            get { return Dictionary[key]; }
            // Replacing field A with B raises ValueRemoved(A) then ValueAdded(B); a new key raises
            // only ValueAdded; assigning the stored field again raises both.
            set {
                // Get value.
                IValueField<BitVector> outgoingField;
                Dictionary.TryGetValue(key, out outgoingField);

                // Set.
                Dictionary[key] = value;

                // Fire events.
                if (outgoingField != null) {
                    OnValueRemoved(new BitFieldEventArgs(outgoingField));
                }

                // Raised even when the new value is null, unlike the removal event above.
                OnValueAdded(new BitFieldEventArgs(value));
            }
        }

        #endregion

        #region ICollection<KeyValuePair<BitVector.Section,IValueField<BitVector>>> Members

        void ICollection<KeyValuePair<BitVector.Section, IValueField<BitVector>>>.Add (KeyValuePair<BitVector.Section, IValueField<BitVector>> item) {
            Collection.Add(item);
            OnValueAdded(new BitFieldEventArgs(item.Value));
        }

        /// <summary>
        /// Listeners that track fields must handle Cleared themselves, as no ValueRemoved is raised
        /// here.
        /// </summary>
        void ICollection<KeyValuePair<BitVector.Section, IValueField<BitVector>>>.Clear () {
            OnClearing(new EventArgs());
            Collection.Clear();
            OnCleared(new EventArgs());
        }

        /// <summary>
        /// Matches only when both the key and the value equal a stored pair.
        /// </summary>
        bool ICollection<KeyValuePair<BitVector.Section, IValueField<BitVector>>>.Contains (KeyValuePair<BitVector.Section, IValueField<BitVector>> item) {
            return Collection.Contains(item);
        }

        void ICollection<KeyValuePair<BitVector.Section, IValueField<BitVector>>>.CopyTo (KeyValuePair<BitVector.Section, IValueField<BitVector>>[] array, int arrayIndex) {
            Collection.CopyTo(array, arrayIndex);
        }

        int ICollection<KeyValuePair<BitVector.Section, IValueField<BitVector>>>.Count {
            get { return Collection.Count; }
        }

        bool ICollection<KeyValuePair<BitVector.Section, IValueField<BitVector>>>.IsReadOnly {
            get { return Collection.IsReadOnly; }
        }

        /// <summary>
        /// Removes only when the stored value equals item.Value; the event passes item.Value with
        /// no null check, unlike the keyed Remove.
        /// </summary>
        bool ICollection<KeyValuePair<BitVector.Section, IValueField<BitVector>>>.Remove (KeyValuePair<BitVector.Section, IValueField<BitVector>> item) {
            if (Collection.Remove(item)) {
                OnValueRemoved(new BitFieldEventArgs(item.Value));
                return true;
            }

            return false;
        }

        #endregion

        #region IEnumerable<KeyValuePair<BitVector.Section,IValueField<BitVector>>> Members

        /// <summary>
        /// Returns the inner dictionary's enumerator, so changing the collection mid-enumeration
        /// makes the next move throw.
        /// </summary>
        public IEnumerator<KeyValuePair<BitVector.Section, IValueField<BitVector>>> GetEnumerator () {
            return Dictionary.GetEnumerator();
        }

        #endregion

        #region IEnumerable Members

        IEnumerator IEnumerable.GetEnumerator () {
            return Dictionary.GetEnumerator();
        }

        #endregion
    }
}
