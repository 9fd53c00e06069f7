/*
 * Checks that a physical register and the logical registers mapped onto its bit sections stay in
 * step. A write to a field shows in the register, and a write to the register is split back into
 * the fields. Adding or removing a Fields entry connects or disconnects that field. xUnit builds a
 * new instance for each test, so every test starts with fresh registers and with _changes at zero.
 */
using System;
using System.Collections.Generic;
using DortaTor.Common;
using DortaTor.Common.BitFields;
using Xunit;

namespace DortaTor.Common.Tests
{
    public class RegisterTests
    {
        #region Helpers
        private readonly PhysicalRegister _register = new PhysicalRegister("CTRL", "Control register", 16, 0x1A);
        private readonly LogicalRegister _gain = new LogicalRegister("Gain", "", 4);
        private readonly LogicalRegister _mode = new LogicalRegister("Mode", "", 8);
        /// <summary>
        /// Kept in a field so the dictionary test can remove this key and then reuse it; bits 15
        /// down to 8 make room for the 8-bit Mode register.
        /// </summary>
        private readonly BitVector.Section _modeSection = BitVector.CreateSection(15, 8);
        private int _changes;

        public RegisterTests()
        {
            _register.Fields.Add(BitVector.CreateSection(3, 0), _gain);
            _register.Fields.Add(_modeSection, _mode);
            // Counts the register's ValueChanged events; the tests expect exactly one per write,
            // whether the write comes through a field or through the register itself.
            _register.ValueChanged += (sender, e) => _changes++;
        }
        #endregion

        [Fact]
        public void FieldAndRegisterChangesShowInEachOther()
        {
            _gain.Value = new BitVector(4, 0x9ul);
            Assert.Equal("0009", _register.Value.ToString(16));
            Assert.Equal(1, _changes);

            // 0xA5C3 splits as Mode = bits 15..8 = A5 and Gain = bits 3..0 = 3; bits 7..4 (C)
            // belong to no field yet stay in the register value.
            _register.Value = new BitVector(16, 0xA5C3ul);
            Assert.Equal("A5", _mode.Value.ToString(16));
            Assert.Equal("3", _gain.Value.ToString(16));
            Assert.Equal("A5C3", _register.Value.ToString(16));
            Assert.Equal(2, _changes);
            Assert.Equal(0x1A, _register.Address);
            Assert.Equal("CTRL", _register.Name);
        }

        [Fact]
        public void NestedDefaultsResetAndAssert()
        {
            LogicalRegister outer = new LogicalRegister("Outer", "", 24);
            // The whole 16-bit register becomes bits 23..8 of a 24-bit register, so 0xFFFF shows
            // as FFFF00 in the outer value.
            outer.Fields.Add(BitVector.CreateSection(23, 8), _register);
            _register.Value = new BitVector(16, 0xFFFFul);
            Assert.Equal("FFFF00", outer.Value.ToString(16));

            int asserted = 0;
            outer.ValueAsserted += (sender, e) => asserted++;
            outer.Assert();
            Assert.Equal(1, asserted);

            // Reset reaches down through the nesting: outer, the register and its Mode field all
            // end equal to a fresh BitVector of their own width.
            outer.Reset();
            Assert.Equal(new BitVector(24), outer.DefaultValue);
            Assert.Equal(new BitVector(24), outer.Value);
            Assert.Equal(new BitVector(16), _register.Value);
            Assert.Equal(new BitVector(8), _mode.Value);
        }

        [Fact]
        public void DictionaryChangesConnectAndDisconnectFields()
        {
            _mode.Value = new BitVector(8, 0x11ul);
            // Once removed, Mode no longer drives the register, so writing 0x22 leaves the earlier
            // 0x1100 in place.
            Assert.True(_register.Fields.Remove(_modeSection));
            _mode.Value = new BitVector(8, 0x22ul);
            Assert.Equal("1100", _register.Value.ToString(16));

            LogicalRegister replacement = new LogicalRegister("Mode2", "", 8);
            _register.Fields[_modeSection] = replacement;
            replacement.Value = new BitVector(8, 0x33ul);
            Assert.Equal("3300", _register.Value.ToString(16));

            ((ICollection<KeyValuePair<BitVector.Section, IValueField<BitVector>>>)_register.Fields).Clear();
            // Snapshot taken after Clear: with no fields connected, later writes to the
            // replacement or to Gain must neither raise ValueChanged nor alter the register.
            int changes = _changes;
            replacement.Value = new BitVector(8, 0x44ul);
            _gain.Value = new BitVector(4, 0x5ul);
            Assert.Equal(changes, _changes);
            Assert.Equal("3300", _register.Value.ToString(16));
        }
    }
}
