using System;

namespace DortaTor.Common.BitFields
{
    /// <summary>
    /// Defines a physical field in a parent register bank.
    /// </summary>
    public interface IPhysicalBitField : IValueField<BitVector>, IDisplayInfo
    {
        /// <summary>
        /// Gets the address.
        /// </summary>
        Int32 Address { get; }
    }
}
