/*
 * A value field of a fixed bit length made of parts, each placed at its section by Fields. A part's
 * change is copied into its section, and setting Value hands each part its slice; either way the
 * composite raises ValueChanged once.
 */
using System;
using System.Collections.Generic;

namespace DortaTor.Common.BitFields {
    public class CompositeBitField : IValueField<BitVector> {
        // Fields

        private string _name;
        private string _description;
        private BitVector _value;
        private BitFieldDictionary _fields;
        /// <summary>
        /// True only while the Value setter hands slices to the parts, so Part_ValueChanged ignores
        /// the change events those assignments raise; without it each part would copy its slice
        /// back and raise ValueChanged again, once per part.
        /// </summary>
        private bool _isDistributing;

        // Events

        #region Events

        public event EventHandler ValueAsserted;
        public event EventHandler ValueChanged;

        #endregion

        // Constructors

        public CompositeBitField (string name, string description, int length) {
            _name = name;
            _description = description;
            _value = new BitVector(length);
            _fields = new BitFieldDictionary();
            // Hooking the dictionary's events keeps every part, and only parts, subscribed to
            // Part_ValueChanged as parts are added, removed or cleared.
            _fields.ValueAdded += Fields_ValueAdded;
            _fields.ValueRemoved += Fields_ValueRemoved;
            _fields.Clearing += Fields_Clearing;
        }

        // Properties

        /// <summary>
        /// Gets the parts of this field, keyed by the section each one occupies.
        /// </summary>
        public BitFieldDictionary Fields {
            get { return _fields; }
        }

        private void OnValueChanged (EventArgs e) {
            if (ValueChanged != null)
                ValueChanged(this, e);
        }

        private void OnValueAsserted (EventArgs e) {
            if (ValueAsserted != null)
                ValueAsserted(this, e);
        }

        #region Part Handlers

        private void Fields_ValueAdded (object sender, BitFieldDictionary.BitFieldEventArgs e) {
            e.Field.ValueChanged += Part_ValueChanged;
            // Running the handler at once copies the new part's current value into its section and
            // raises ValueChanged.
            Part_ValueChanged(e.Field, EventArgs.Empty);
        }

        private void Fields_ValueRemoved (object sender, BitFieldDictionary.BitFieldEventArgs e) {
            e.Field.ValueChanged -= Part_ValueChanged;
        }

        /// <summary>
        /// Unhooks every part before the dictionary empties; _value keeps the bits the parts last
        /// wrote.
        /// </summary>
        private void Fields_Clearing (object sender, EventArgs e) {
            foreach (IValueField<BitVector> field in _fields.Values)
                field.ValueChanged -= Part_ValueChanged;
        }

        private void Part_ValueChanged (object sender, EventArgs e) {
            if (_isDistributing)
                return;

            // Parts are matched by reference, so a field object placed at two sections updates
            // both.
            foreach (KeyValuePair<BitVector.Section, IValueField<BitVector>> pair in _fields) {
                if (object.ReferenceEquals(pair.Value, sender))
                    _value[pair.Key] = pair.Value.Value;
            }

            OnValueChanged(EventArgs.Empty);
        }

        #endregion

        #region IValueField<BitVector> Members

        public BitVector Value {
            get { return new BitVector(_value); }
            set {
                // Rebuilt with the composite's own length, so assigning a value never changes the
                // field's bit length.
                _value = new BitVector(_value.Length, value);

                // Hand each part its slice without echoing it back.
                _isDistributing = true;
                try {
                    foreach (KeyValuePair<BitVector.Section, IValueField<BitVector>> pair in _fields)
                        pair.Value.Value = _value[pair.Key];
                }
                finally {
                    // Reset in finally so a part setter that throws does not leave later part
                    // changes ignored; in that case ValueChanged is not raised.
                    _isDistributing = false;
                }

                // Raised once however many parts received slices, including when there are none.
                OnValueChanged(EventArgs.Empty);
            }
        }

        public BitVector DefaultValue {
            get {
                // Sections covered by no part keep the bits of a freshly built vector of this
                // length.
                BitVector defaultValue = new BitVector(_value.Length);
                foreach (KeyValuePair<BitVector.Section, IValueField<BitVector>> pair in _fields)
                    defaultValue[pair.Key] = pair.Value.DefaultValue;
                return defaultValue;
            }
        }

        public void Assert () {
            // Only notifies; the value and the parts are left unchanged.
            OnValueAsserted(EventArgs.Empty);
        }

        public void Reset () {
            // Goes through the Value setter, so each part receives its own default slice and
            // ValueChanged fires once.
            Value = DefaultValue;
        }

        #endregion

        #region IDisplayInfo Members

        public string Name { get { return _name; } }
        public string Description { get { return _description; } }

        #endregion
    }
}
