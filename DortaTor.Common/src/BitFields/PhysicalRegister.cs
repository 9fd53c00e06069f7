/*
 * Gives a composite bit field a fixed integer address, set once in the constructor and only read
 * afterwards.
 */
using DortaTor.Common.Xml;

namespace DortaTor.Common.BitFields {
	public class PhysicalRegister : CompositeBitField, IPhysicalBitField {
		// Fields

		private int _address;

		// Constructors

		public PhysicalRegister(string name, string description, int length, int address) : base(name, description, length) {
			this._address = address;
		}

		#region IPhysicalBitField Members

		public int Address { get { return _address; } }

		#endregion
	}
}
