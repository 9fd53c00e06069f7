using System;
using System.Linq;
using System.Text;
using System.Xml.Linq;

namespace DortaTor.Common
{
    /// <summary>
    /// Represents an arbitrary length bit field, and provides methods and operators for manipulating the field. 
    /// </summary>
    public sealed class BitVector : ICloneable, IComparable, IComparable<BitVector>, IConvertible, IEquatable<BitVector>, IFormattable 
    {
        #region Constants

        private const int _BYTE_BIT_LENGTH = 8;
        private const int _ELEM_BYTE_LENGTH = 8;
        private const int _ELEM_BIT_LENGTH = 64;    // internal array stores 64 bit elements

        #endregion

        #region Private Fields

        private ulong[] _value;
        private ulong[] _mask;
        private int _bitLength;

        #endregion

        /// <summary>
        /// Represents a section of contiguous bits in a BitVector, defined by high and low bit positions,
        /// </summary>
        public class Section 
        {
            #region Constructors

            internal Section(int high, int low) 
            {
                if (low >= 0) 
                {
                    if (high >= low) 
                    {
                        _high = high;
                        _low = low;
                        _mask = _CreateMask(_high, _low);
                    }
                    else 
                    {
                        throw( new ArgumentException( "BitVector.Section high bit position must be greater than or equal to its low bit position."));
                    }
                }
                else 
                {
                    throw(new ArgumentException("BitVector.Section low bit position must be greater than or equal to 0."));
                }
            }

            #endregion

            #region Properties

            /// <summary>
            /// Gets the high bit position of this BitVector.Section.
            /// </summary>
            public int High 
            {
                get { return ( _high); }
            }
            /// <summary>
            /// Gets the low bit position of this BitVector.Section.
            /// </summary>
            public int Low 
            {
                get { return (_low); }
            }
            /// <summary>
            /// Gets the bit length, or width, of this BitVector.Section, calculated as High - Low + 1.
            /// </summary>
            public int Length 
            {
                get { return (_high - _low + 1); }
            }
            internal ulong[] Mask 
            {
                get { return (_mask); }
            }

            #endregion

            #region Private Fields
            private int _high;
            private int _low;
            private ulong[] _mask;
            #endregion

        }

        #region Constructors

        /// <summary>
        /// Initializes a new instance of BitVector that is a copy of another BitVector.
        /// </summary>
        /// <param name="original">A BitVector.</param>
        public BitVector(BitVector original) 
        {
            _bitLength = original._bitLength;

            if (original._value.Length == 1) 
            {
                _value = new ulong[1] { original._value[0] };
                _mask = new ulong[1] { original._mask[0] };
            }
            else 
            {
                _value = _CloneElements(original._value);
                _mask = _CloneElements(original._mask);
            }
        }

        /// <summary>
        /// Initializes a new instance of BitVector that has the specified bit length.
        /// </summary>
        /// <remarks>All bits are initialized to 0.</remarks>
        /// <param name="bitLength"></param>
        public BitVector(int bitLength) 
        {
            if (bitLength > 0) 
            {
                int nElem = _GetElementIndex(bitLength - 1) + 1;

                _bitLength = bitLength;
                _value = new ulong[nElem];
                _mask = _CreateMask(_bitLength - 1, 0);
            }
            else 
            {
                throw(new ArgumentException("Bit length must be greater than 0.")); 
            }
        }

        /// <summary>
        /// Initializes a new instance of BitVector that has the specified bit length, initialized with a BitVector.
        /// </summary>
        /// <remarks>If bitLength is fewer than the bits in original, the retained bits are the lower bits of original. Remaining bits are 0.</remarks>
        /// <param name="bitLength"></param>
        /// <param name="original"></param>
        public BitVector(int bitLength, BitVector original) : this(bitLength, original._value) 
        {}
        /// <summary>
        /// Initializes a new instance of BitVector that has the specified bit length, initialized with an array of ulongs.
        /// </summary>
        /// <remarks>If value.Length is greater than the number of ulongs needed to contain bitLength, the upper elements of value are not used. If bitLength is greater than the number of bits in value, the upper bits of this instance are 0.</remarks>
        /// <param name="bitLength"></param>
        /// <param name="value">An array of ulongs.</param>
        public BitVector(int bitLength, params ulong[] value) : this(bitLength) 
        {
            int length = Math.Min(value.Length, _value.Length);
            for (int i = 0; i < length; i++) 
            {
                _value[i] = (value[i] & _mask[i]);
            }
        }
        /// <summary>
        /// Initializes a new instance of BitVector that has the specified bit length, initialized with an array of bytes.
        /// </summary>
        /// <remarks>If value.Length is greater than the number of bytes needed to contain bitLength, the upper elements of value are not used. If bitLength is greater than the number of bits in value, the upper bits of this instance are 0.</remarks>
        /// <param name="bitLength"></param>
        /// <param name="value">An array of bytes containing the value.</param>
        public BitVector(int bitLength, params byte[] value) : this(bitLength) 
        {
            Array.Resize(ref value, _value.Length * _ELEM_BYTE_LENGTH);
            
            for (int i = 0, index = 0; i < _value.Length; i++, index += _ELEM_BYTE_LENGTH) 
            {
                _value[i] = (BitConverter.ToUInt64(value, index) & _mask[i]);
            }
        }
        /// <summary>
        /// Initializes a new instance of BitVector that has the bit length of the specified byte array.
        /// </summary>
        /// <remarks>The specified byte array can be constructed by calling BitVector.ToBytes.</remarks>
        /// <param name="value">A byte array.</param>
        public BitVector(params byte[] value) : this(value.Length * _BYTE_BIT_LENGTH, value){}
        /// <summary>
        /// Initializes a new instance of BitVector that has the specified bit length, initialized with a ulong value.
        /// </summary>
        /// <remarks>If bitLength is fewer than the bits in value, the retained bits are the lower bits of value. Remaining bits are 0.</remarks>
        /// <param name="bitLength"></param>
        /// <param name="value">A ulong value.</param>
        public BitVector(int bitLength, ulong value) : this(bitLength) 
        {
            _value[0] = value & _mask[0];
        }
        /// <summary>
        /// Initializes a new instance of BitVector that has the specified bit length, initialized with a uint value.
        /// </summary>
        /// <remarks>If bitLength is fewer than the bits in value, the retained bits are the lower bits of value. Remaining bits are 0.</remarks>
        /// <param name="bitLength"></param>
        /// <param name="value">A uint value.</param>
        public BitVector(int bitLength, uint value) : this(bitLength, (ulong)value){}
        /// <summary>
        /// Initializes a new instance of BitVector that has the specified bit length, initialized with a ushort value.
        /// </summary>
        /// <remarks>If bitLength is fewer than the bits in value, the retained bits are the lower bits of value. Remaining bits are 0.
        /// </remarks>
        /// <param name="bitLength"></param>
        /// <param name="value">A ushort value.</param>
        public BitVector(int bitLength, ushort value) : this(bitLength, (ulong)value){}
        /// <summary>
        /// Initializes a new instance of BitVector that has the specified bit length, initialized with a byte value.
        /// </summary>
        /// <remarks>If bitLength is fewer than the bits in value, the retained bits are the lower bits of value. Remaining bits are 0.</remarks>
        /// <param name="bitLength"></param>
        /// <param name="value">A byte value.</param>
        public BitVector(int bitLength, byte value) : this(bitLength, (ulong)value){}
        /// <summary>
        /// Initializes a new instance of BitVector that has the specified bit length, initialized with a long value.
        /// </summary>
        /// <remarks>If bitLength is fewer than the bits in value, the retained bits are the lower bits of value. Remaining bits are 0.</remarks>
        /// <param name="bitLength"></param>
        /// <param name="value">A long value.</param>
        public BitVector(int bitLength, long value) : this(bitLength, (ulong)value){}
        /// <summary>
        /// Initializes a new instance of BitVector that has the specified bit length, initialized with an int value.
        /// </summary>
        /// <remarks>If bitLength is fewer than the bits in value, the retained bits are the lower bits of value. Remaining bits are 0.</remarks>
        /// <param name="bitLength"></param>
        /// <param name="value">An int value.</param>
        public BitVector(int bitLength, int value) : this(bitLength, (ulong)value){}
        /// <summary>
        /// Initializes a new instance of BitVector that has the specified bit length, initialized with a short value.
        /// </summary>
        /// <remarks>If bitLength is fewer than the bits in value, the retained bits are the lower bits of value. Remaining bits are 0.</remarks>
        /// <param name="bitLength"></param>
        /// <param name="value">A short value.</param>
        public BitVector(int bitLength, short value) : this(bitLength, (ulong)value){}
        /// <summary>
        /// Initializes a new instance of BitVector that has the specified bit length, initialized with an sbyte value.
        /// </summary>
        /// <remarks>If bitLength is fewer than the bits in value, the retained bits are the lower bits of value. Remaining bits are 0.</remarks>
        /// <param name="bitLength"></param>
        /// <param name="value">An sbyte value.</param>
        public BitVector(int bitLength, sbyte value) : this(bitLength, (ulong)value){}
        /// <summary>
        /// Initializes a new instance of BitVector that has the specified bit length, initialized with a double value.
        /// </summary>
        /// <remarks>If bitLength is fewer than the bits in value, the retained bits are the lower bits of value. Remaining bits are 0.</remarks>
        /// <param name="bitLength"></param>
        /// <param name="value">A double value.</param>
        public BitVector(int bitLength, double value) : this(bitLength, BitConverter.GetBytes(value)){}
        /// <summary>
        /// Initializes a new instance of BitVector that has the specified bit length, initialized with a float value.
        /// </summary>
        /// <remarks>If bitLength is fewer than the bits in value, the retained bits are the lower bits of value. Remaining bits are 0.</remarks>
        /// <param name="bitLength"></param>
        /// <param name="value">A float value.</param>
        public BitVector(int bitLength, float value) : this(bitLength, BitConverter.GetBytes(value)){}
        /// <summary>
        /// Initializes a new instance of BitVector that has the specified bit length, initialized with a char value.
        /// </summary>
        /// <remarks>If bitLength is fewer than the bits in value, the retained bits are the lower bits of value. Remaining bits are 0.</remarks>
        /// <param name="bitLength"></param>
        /// <param name="value">A char value.</param>
        public BitVector(int bitLength, char value) : this(bitLength, BitConverter.GetBytes(value)){}
        /// <summary>
        /// Initializes a new instance of BitVector that has the specified bit length, initialized with a bool value.
        /// </summary>
        /// <param name="bitLength"></param>
        /// <param name="value">A bool value.</param>
        public BitVector(int bitLength, bool value) : this(bitLength) 
        {
            ulong v = (value ? 0xffffffffffffffff : 0x0000000000000000);

            for (int i = 0; i < _value.Length; i++) 
            {
                _value[i] = v & _mask[i];
            }
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets or sets the bit at the specified bit position in the current BitVector.
        /// </summary>
        public BitVector this[int index] 
        {
            get { return (this[new Section(index, index)]); }
            set { this[new Section(index, index)] = value; }
        }
        /// <summary>
        /// Gets or sets a portion of the current BitVector, defined as the bits between, and including, specified high and low bit positions .
        /// </summary>
        public BitVector this[int high, int low] 
        {
            get { return (this[new Section(high, low)]); }
            set { this[new Section(high, low)] = value; }
        }
        /// <summary>
        /// Gets or sets a portion of the current BitVector, specified as a BitVector.Section.
        /// </summary>
        public BitVector this[Section section] 
        {
            get 
            {
                if (section.High < _bitLength) 
                {
                    if( 1 == _value.Length ) 
                    {
                        return(new BitVector(section.Length, ( (_value[0] & section.Mask[0]) >> section.Low ) ) );
                    }
                    else 
                    {
                        ulong[] value = _CloneElements(this._value);
                        _Mask(value, section.Mask);
                        _ShiftRight(value, section.Low);
                        return (new BitVector(section.Length, value));
                    }
                }
                else 
                {
                    throw (new ArgumentException("BitVector.Section high bit position must be less than BitVector length."));
                }
            }
            set 
            {   
                if( section.High < _bitLength ) 
                {
                    if (1 == _value.Length) 
                    {
                        _value[0] = ((_value[0] & ~section.Mask[0]) | ((value._value[0] << section.Low) & section.Mask[0]));
                    }
                    else 
                    {
                        ulong[] temp = new ulong[section.Mask.Length];
                        Array.Copy(value._value, temp, Math.Min(value._value.Length, temp.Length));
                        _ShiftLeft(temp, section.Low);
                        _Mask(temp, section.Mask);
                        for (int i = 0; i < section.Mask.Length; i++) 
                        {
                            _value[i] = ((_value[i] & ~section.Mask[i]) | temp[i]);
                        }
                    }
                }
                else 
                {
                    throw (new ArgumentException("BitVector.Section high bit position must be less than BitVector length."));
                }
            }
        }
        /// <summary>
        /// Gets the bit length of the BitVector.
        /// </summary>
        public int Length 
        {
            get { return (_bitLength); }
        }

        #endregion

        #region Static Methods

        /// <summary>
        /// Creates a BitVector.Section from specified high and low bit positions.
        /// </summary>
        /// <param name="high"></param>
        /// <param name="low"></param>
        /// <returns>A BitVector.Section representing the section between  <paramref name="high"/> and <paramref name="low"/>, inclusive.</returns>
        public static Section CreateSection(int high, int low) { return( new Section( high, low) ); }
        /// <summary>
        /// Creates a BitVector.Section from a specified single bit position.
        /// </summary>
        /// <param name="index"></param>
        /// <returns>A BitVector.Section representing the section at the bit index of <paramref name="index"/>.</returns>
        public static Section CreateSection(int index) { return(new Section(index, index) ); }

        /// <summary>
        /// Creates a BitVector.Section from an XML element.
        /// </summary>
        /// <param name="elem">An XML element containing "Index" or "High"  and "Low" attributes.</param>
        /// <returns>A BitVector.Section represented by the specified XML element.</returns>
        public static Section CreateSection(XElement elem) 
        {
            XAttribute index = elem.Attribute("Index");
            if (null != index) 
            {
                return (CreateSection((int)index));
            }
            else 
            {
                XAttribute high = elem.Attribute("High");
                XAttribute low  = elem.Attribute("Low");

                if (null != high && null != low ) 
                {
                    return (CreateSection((int)high, (int)low));
                }
                else 
                {
                    throw (new ArgumentException("Element must contain \"Index\" or \"High\" and \"Low\" attributes."));
                }
            }
        }

        #endregion

        #region Instance Methods

        /// <summary>
        /// Reverses the bit order of the BitVector.
        /// </summary>
        /// <returns>A BitVector with bit order reversed.</returns>
        public BitVector Reverse() { return (new BitVector(_bitLength, _ReverseBits(_value, _bitLength))); }
        /// <summary>
        /// Returns a byte array representation of the current instance.
        /// </summary>
        /// <remarks>Bytes are in little endian order. The least significant bit of this BitVector is the least significant bit of the first element of the returned array.</remarks>
        /// <returns>A byte array.</returns>
        public byte[] ToBytes()
        {
            byte[] buf = new byte[(int)Math.Ceiling(_bitLength / (double)_BYTE_BIT_LENGTH)];

            for (int i = 0, index = 0; i < _value.Length; i++, index += _ELEM_BYTE_LENGTH)
            {
                byte[] temp = BitConverter.GetBytes(_value[i]);
                Array.Copy(temp, 0, buf, index, Math.Min(buf.Length - index, _ELEM_BYTE_LENGTH));
            }

            return (buf);
        }

        #endregion

        #region Serialization Methods

        /// <summary>
        /// Converts the specified string representation of a bit array to its BitVector equivalent, given the base of the numbers in the string and the desired BitVector length.
        /// </summary>
        /// <remarks>
        /// <para>
        /// The <paramref name="bitLength"/> parameter determines the length of the resulting BitVector.
        /// </para>
        /// <para>
        /// If <paramref name="fromBase"/> is 2, each digit of <paramref name="valueString"/> is a single bit of the vector, and 
        /// <paramref name="valueString"/> is expected to only contain 0 and 1 characters. Any other characters result in an exception.
        /// </para>
        /// <para>
        /// If <paramref name="fromBase"/> is 16, each digit of <paramref name="valueString"/> is a hexadecimal digit, represented
        /// by a 4-bit number. Only "0123456789ABCDEF" are valid characters in <paramref name="valueString"/>.
        /// Any other characters result in an exception 
        /// </para>
        /// <para>
        /// When <paramref name="bitLength"/> is greater than the number of bits represented by <paramref name="valueString"/>, the higher 
        /// bits of the resulting BitVector are zero.
        /// </para>
        /// </remarks>
        /// <example>
        /// The following examples show correct calls to BitVector.Parse(string, int)
        /// <code>
        /// BitVector a;
        /// 
        /// a = BitVector.Parse("01", 2, 32);      // returns new BitVector(32, 0x00000001ul)
        /// a = BitVector.Parse("FFFFFFFF", 16);   // returns new BitVector(32, 0xfffffffful)
        /// a = BitVector.Parse("A7B0", 16, 32);   // returns new BitVector(32, 0x0000A7B0ul)
        /// </code>
        /// <para>
        /// The following examples will throw an exception.
        /// </para>
        /// <code>
        /// BitVector a;
        /// 
        /// a = BitVector.Parse("8ABF", 10, 32);    // ArgumentException thrown because fromBase is not 2 or 16.
        /// a = BitVector.Parse("22", 2, 32);       // FormatException thrown because base is 2 and string contains 2.
        /// a = BitVector.Parse("2T", 16);          // FormatException thrown because base is 16 and string contains T.
        /// </code>
        /// 
        /// </example>
        /// <param name="valueString">A string of 1's and 0's, or hexadecimal digits.</param>
        /// <param name="fromBase">The base of <paramref name="valueString"/>. Must be 2 or 16, or ArgumentException is thrown.</param>
        /// <param name="bitLength">The length of the resulting BitVector.</param>
        /// <returns>A new BitVector initialized by <paramref name="valueString"/>.</returns>
        public static BitVector Parse(string valueString, int fromBase, int bitLength) 
        {
            int elemLength;

            if (16 == fromBase) 
            {
                elemLength = 16;
            }
            else if (2 == fromBase) 
            {
                elemLength = _ELEM_BIT_LENGTH;
            }
            else 
            {
                throw (new ArgumentException(string.Format("BitVector does not support strings of base {0}. Base must be 2 or 16.", fromBase)));
            }

            BitVector b = new BitVector(bitLength);
            for (int i = 0, index = valueString.Length; i < b._value.Length && index > 0; i++) 
            {
                int length = Math.Min(elemLength, index);
                b._value[i] = Convert.ToUInt64(valueString.Substring(index - length, length), fromBase);
                index -= elemLength;
            }
            _Mask(b._value, b._mask);

            return (b);
        }
        /// <summary>
        /// Converts the specified string representation of a bit array to its BitVector equivalent,
        /// given the base of the numbers in the string.
        /// </summary>
        /// <remarks>
        /// <para>
        /// When <paramref name="fromBase"/> is 2, the length of the resulting
        /// BitVector equals the length of <paramref name="valueString"/>.
        /// </para>
        /// <para>
        /// When <paramref name="fromBase"/> is 16, the length of the resulting
        /// BitVector is the length of valueString times 4.
        /// </para>
        /// <para>
        /// See remarks of BitVector.Parse(string, int, int) for details of
        /// parsing <paramref name="valueString"/>
        /// </para>
        /// </remarks>
        /// <param name="valueString">A string of 1's and 0's, or hexadecimal digits.</param>
        /// <param name="fromBase">The base of <paramref name="valueString"/>. Must be 2 or 16, or ArgumentException is thrown.</param>
        /// <returns>A new BitVector initialized by <paramref name="valueString"/>.</returns>
        public static BitVector Parse(string valueString, int fromBase) 
        {
            int stringLen = valueString.Length;
            int bitLength = (16 == fromBase ? stringLen * 4 : stringLen);
            return ( Parse(valueString, fromBase, bitLength ) );
        }
        /// <summary>
        /// Converts the specified string representation of a bit array in base 16 to its BitVector equivalent.
        /// </summary>
        /// <remarks>
        /// The length of the resulting BitVector is the length of <paramref name="valueString"/> times 4.
        /// </remarks>
        /// <param name="valueString">A string of hexadecimal digits.</param>
        /// <returns>A new BitVector initialized by <paramref name="valueString"/>.</returns>
        public static BitVector Parse(string valueString) { return (Parse(valueString, 16)); }
        /// <summary>
        /// Converts the current BitVector to a string using the specified base.
        /// </summary>
        /// <remarks>
        /// The string contains only the digits, without a prefix.
        /// </remarks>
        /// <param name="toBase">The base for the string representation of the bit array. Must be 2 or 16, or ArgumentException is thrown.</param>
        /// <returns>A string representation of the BitVector.</returns>
        public string ToString(int toBase) 
        {
            int length;
            int elemLength;
            string ret = "";

            if (16 == toBase) 
            {
                length      = (int)Math.Ceiling(_bitLength / 4d);
                elemLength  = 16;
            }
            else if( 2 == toBase ) 
            {
                length      = _bitLength;
                elemLength  = _ELEM_BIT_LENGTH;
            }
            else 
            {
                throw( new ArgumentException( string.Format( "BitVector does not support strings of base {0}. Base must be 2 or 16.", toBase ) ) );
            }

            for (int i = 0; i < _value.Length; i++) 
            {
                string elem = Convert.ToString((long)_value[i], toBase).PadLeft(elemLength, '0');
                ret = string.Format( "{0}{1}", elem, ret );
            }
            return (ret.Substring(ret.Length - length, length).ToUpper());
        }
        /// <summary>
        /// Converts the current BitVector to its equivalent string representation.
        /// </summary>
        /// <remarks>
        /// The string representation is in hexadecimal.
        /// </remarks>
        /// <returns>A string representation of the BitVector.</returns>
        public override string ToString() { return (ToString(16)); }

        #endregion

        #region Inherited Methods

        /// <summary>
        /// Determines whether the specified object is a BitVector with the same value as the current instance.
        /// </summary>
        /// <param name="obj"></param>
        /// <returns>true if obj is a BitVector with the same value; otherwise, false.</returns>
        public override bool Equals(object obj) 
        {
            return (Equals(obj as BitVector));
        }
        /// <summary>
        /// Serves as a hash function for a particular type.
        /// </summary>
        /// <remarks>
        /// This method returns a constant value of 1.
        /// </remarks>
        /// <returns>Returns 1.</returns>
        public override int GetHashCode() { return (1); }

        #endregion

        #region Private Methods

        private static int _GetElementIndex(int bit) 
        {
            return ((int)Math.Floor(bit / (double)_ELEM_BIT_LENGTH)); 
        }
        private static int _GetElementBit(int bit) 
        {
            return (bit % _ELEM_BIT_LENGTH);
        }
        private static ulong _CreateElementMask(int high, int low) 
        {
            int length = high - low + 1;

            if (_ELEM_BIT_LENGTH == length)
            {
                return (0xffffffffffffffff);
            }

            return (((1ul << length) - 1) << low);
        }

        private static ulong[] _CreateMask(int high, int low) 
        {
            int indexHigh = _GetElementIndex(high);
            int indexLow  = _GetElementIndex(low);
            int bitHigh   = _GetElementBit(high);
            int bitLow    = _GetElementBit(low);

            ulong[] mask = new ulong[indexHigh + 1];

            if(indexHigh == indexLow) 
            {
                mask[indexLow] = _CreateElementMask(bitHigh, bitLow);
            }
            else 
            {
                mask[indexLow] = _CreateElementMask(_ELEM_BIT_LENGTH - 1, bitLow);

                for (int i = indexLow + 1; i < indexHigh; i++) 
                {
                    mask[i] = 0xffffffffffffffff;
                }

                mask[indexHigh] = _CreateElementMask(bitHigh, 0);
            }

            return (mask);
        }

        private static ulong[] _CloneElements(ulong[] source) 
        {
            ulong[] temp = new ulong[ source.Length ];
            Array.Copy( source, temp, temp.Length );
            return ( temp );
        }

        private static void _ShiftRight(ulong[] value, int amount) 
        {
            int elem     = amount / _ELEM_BIT_LENGTH;
            int bitShift = amount % _ELEM_BIT_LENGTH;

            if (elem > 0) 
            {
                for (int i = 0; i < value.Length - elem; i++) 
                {
                    value[i] = value[i + elem];
                }
                for (int i = value.Length - elem; i < value.Length; i++) 
                {
                    value[i] = 0;
                }
            }

            if (bitShift > 0) 
            {
                int bitCancel = _ELEM_BIT_LENGTH - bitShift;
                for (int i = 0; i < value.Length - 1; i++) 
                {
                    value[i] = ((value[i+1] << bitCancel) | (value[i] >> bitShift ) );
                    
                }

                value[value.Length - 1] >>= bitShift;
            }
        }

        private static void _ShiftLeft(ulong[] value, int amount) 
        {
            int elem     = amount / _ELEM_BIT_LENGTH;
            int bitShift = amount % _ELEM_BIT_LENGTH;

            if (elem > 0) 
            {
                for (int i = value.Length - 1; i >= elem; i--) 
                {
                    value[i] = value[i - elem];
                }
                for (int i = elem - 1; i >= 0; i--) 
                {
                    value[i] = 0;
                }
            }

            if (bitShift > 0) 
            {
                int bitCancel = _ELEM_BIT_LENGTH - bitShift;
                for (int i = value.Length - 1; i > 0; i--) 
                {
                    value[i] = ((value[i] << bitShift) | (value[i-1] >> bitCancel ));
                    
                }

                value[0] <<= bitShift;
            }
        }

        private static void _Mask(ulong[] value, ulong[] mask) 
        {
            int i = 0;
            int length = Math.Min(value.Length, mask.Length);
            for (; i < length; i++) 
            {
                value[i] &= mask[i];
            }
            for (; i < value.Length; i++) 
            {
                value[i] = 0;
            }
        }

        private static ulong[] _ReverseBits(ulong[] source, int bitLength) 
        {
            ulong[] reverse = new ulong[source.Length];
            
            int indexHigh = _GetElementIndex(bitLength - 1);
            int bitHigh   = _GetElementBit(bitLength - 1);
            int indexLow  = 0;
            int bitLow    = 0;
            
            while (indexHigh > indexLow) 
            {
                reverse[indexHigh] |= ((source[indexLow] >> bitLow) & 1ul ) << bitHigh;
                reverse[indexLow] |= ((source[indexHigh] >> bitHigh) & 1ul ) << bitLow;

                bitHigh = (bitHigh > 0 ? bitHigh - 1 : _ELEM_BIT_LENGTH - 1);
                bitLow = (bitLow + 1) % _ELEM_BIT_LENGTH;

                if (_ELEM_BIT_LENGTH - 1 == bitHigh) 
                {
                    indexHigh--;
                }
                if (0 == bitLow) 
                {
                    indexLow++;
                }
            }

            for (; bitHigh >= bitLow; bitHigh--, bitLow++) 
            {
                reverse[indexHigh] |= ((source[indexLow] >> bitLow) & 1ul ) << bitHigh;
                reverse[indexLow] |= ((source[indexHigh] >> bitHigh) & 1ul ) << bitLow;
            }

            return (reverse);
        }

        private static int _Compare(BitVector bv1, BitVector bv2) 
        {
            if (object.ReferenceEquals(bv1, bv2))
            {
                return ( 0 );
            }

            if (!object.ReferenceEquals(bv1, null) && !object.ReferenceEquals(bv2, null)) 
            {
                int length = Math.Min(bv1._value.Length, bv2._value.Length);
                if (bv1._value.Length > bv2._value.Length) 
                {
                    for (int i = bv1._value.Length - 1; i >= length; i--) 
                    {
                        if (bv1._value[i] != 0) 
                        {
                            return ( 1 );
                        }
                    }
                }
                else if (bv1._value.Length < bv2._value.Length) 
                {
                    for (int i = bv2._value.Length - 1; i >= length; i--) 
                    {
                        if (bv2._value[i] != 0) 
                        {
                            return (-1);
                        }
                    }
                }
                
                for (int i = length - 1; i >= 0; i--) 
                {
                    if( bv1._value[i] > bv2._value[i] ) 
                    {
                        return ( 1 );
                    }
                    if (bv1._value[i] < bv2._value[i])
                    {
                        return (-1);
                    }
                }
                return ( 0 );
            }

            if (object.ReferenceEquals(bv2, null))
            {
                return (1);
            }
            else 
            {
                return (-1);
            }
        }

        #endregion

        #region Operators

        /// <summary>
        /// Returns a new BitVector that is a bit-wise negation of the current instance. 
        /// </summary>
        public static BitVector operator ~(BitVector bv) 
        {
            BitVector temp = new BitVector(bv);

            for (int i = 0; i < temp._value.Length; i++) 
            {
                temp._value[i] = ((~temp._value[i]) & temp._mask[i]);
            }
            return (temp);
        }
        /// <summary>
        /// Returns a new BitVector that is the operand concatenated with itself.
        /// </summary>
        /// <remarks>
        /// The bit length of the returned BitVector is twice the bit length of the operand.
        /// </remarks>
        public static BitVector operator ++(BitVector bv) 
        {
            return (bv + bv);
        }
        /// <summary>
        /// Returns a new BitVector whose bits are set according to a bit-wise And of the specified BitVector values.
        /// </summary>
        /// <remarks>
        /// The returned BitVector has a length that is the greater of bv1.Length and bv2.Length.
        /// </remarks>
        public static BitVector operator &(BitVector bv1, BitVector bv2) 
        {
            BitVector large;
            int elemCount;

            if (bv1.Length > bv2.Length) 
            {
                large     = new BitVector(bv1.Length);
                elemCount = bv2._value.Length;
            }
            else 
            {
                large     = new BitVector(bv2.Length);
                elemCount = bv1._value.Length;
            }


            for (int i = 0; i < elemCount; i++) 
            {
                large._value[i] = bv1._value[i] & bv2._value[i];
            }

            return (large);
        }
        /// <summary>
        /// Returns a new BitVector whose bits are set according to a bit-wise Or of the specified BitVector values.
        /// </summary>
        /// <remarks>
        /// The returned BitVector has a length that is the greater of bv1.Length and bv2.Length.
        /// </remarks>
        public static BitVector operator |(BitVector bv1, BitVector bv2) 
        {
            BitVector large, small;
            if (bv1.Length > bv2.Length) 
            {
                large = new BitVector(bv1);
                small = bv2;
            }
            else 
            {
                large = new BitVector(bv2);
                small = bv1;
            }


            for (int i = 0; i < small._value.Length; i++) 
            {
                large._value[i] |= small._value[i];
            }

            return (large);
        }
        /// <summary>
        /// Returns a new BitVector whose bits are set according to a bit-wise Exclusive Or of the specified BitVector values.
        /// </summary>
        /// <remarks>
        /// The returned BitVector has a length that is the greater of bv1.Length and bv2.Length.
        /// </remarks>
        public static BitVector operator ^(BitVector bv1, BitVector bv2) 
        {
            BitVector large, small;
            if (bv1.Length > bv2.Length) 
            {
                large = new BitVector(bv1);
                small = bv2;
            }
            else 
            {
                large = new BitVector(bv2);
                small = bv1;
            }

            for (int i = 0; i < small._value.Length; i++) 
            {
                large._value[i] ^= small._value[i];
            }

            return (large);
        }
        /// <summary>
        /// Returns a new BitVector that is the concatenation of the specified BitVector values
        /// </summary>
        /// <remarks>
        /// Bit length of returned BitVector is the sum of bv1.Length and bv2.Length.
        /// </remarks>
        public static BitVector operator +(BitVector bv1, BitVector bv2) 
        {
            BitVector ret = new BitVector(bv1._bitLength + bv2._bitLength);

            ret[ret._bitLength - 1, bv2._bitLength] = bv1;
            ret[bv2._bitLength - 1, 0] = bv2;

            return (ret);
        }
        /// <summary>
        /// Returns a new BitVector that is the operand concatenated by itself amount - 1 number of times.
        /// </summary>
        /// <remarks>
        /// The bit length of the returned BitVector is the bit length of bv, multiplied by amount.
        /// </remarks>
        /// <param name="bv"></param>
        /// <param name="amount"></param>
        /// <returns></returns>
        public static BitVector operator *(BitVector bv, int amount) 
        {
            BitVector ret = new BitVector(bv._bitLength * amount);

            for (int i = 0; i < ret._bitLength; i += bv._bitLength) 
            {
                ret[i + bv._bitLength - 1, i] = bv;
            }

            return (ret);
        }
        /// <summary>
        /// Returns a new BitVector whose value is the result of a specified BitVector shifted amount bits to the right.
        /// </summary>
        /// <remarks>
        /// The length of the returned BitVector is the same as the operand. A negative amount shifts to the left.
        /// </remarks>
        public static BitVector operator >>(BitVector bv, int amount) 
        {
            
            if (amount >= 0) 
            {
                BitVector temp = new BitVector(bv);
                if (amount > 0) 
                {
                    if (amount >= temp._bitLength) 
                    {
                        Array.Clear(temp._value, 0, temp._value.Length);
                    }
                    else if(1 == temp._value.Length) 
                    {
                        temp._value[0] = ((temp._value[0] >> amount) & temp._mask[0]);
                    }
                    else 
                    {
                        _ShiftRight(temp._value, amount);
                        _Mask(temp._value, temp._mask); 
                    }
                }
                return (temp);
            }
            else
            {
                return (bv << Math.Abs(amount));
            }
        }
        /// <summary>
        /// Returns a new BitVector whose value is the result of a specified BitVector shifted amount bits to the left.
        /// </summary>
        /// <remarks>
        /// The length of the returned BitVector is the same as the operand. A negative amount shifts to the right.
        /// </remarks>
        public static BitVector operator <<(BitVector bv, int amount) 
        {
            if (amount >= 0) 
            {
                BitVector temp = new BitVector(bv);
                if (amount > 0) 
                {
                    if (amount >= temp._bitLength) 
                    {
                        Array.Clear(temp._value, 0, temp._value.Length);
                    }
                    else if (1 == temp._value.Length) 
                    {
                        temp._value[0] = ((temp._value[0] << amount) & temp._mask[0]);
                    }
                    else 
                    {
                        _ShiftLeft(temp._value, amount);
                        _Mask(temp._value, temp._mask); 
                    }
                    
                }
                return (temp);
            }
            else
            {
                return (bv >> Math.Abs(amount));
            }
        }
        /// <summary>
        /// Compares bv1 to bv2 returning true if their values are the same.
        /// </summary>
        public static bool operator ==(BitVector bv1, BitVector bv2) 
        {
            return (0 == _Compare(bv1, bv2));
        }
        /// <summary>
        /// Compares bv1 to bv2 returning true if their values are not the same. 
        /// </summary>
        public static bool operator !=(BitVector bv1, BitVector bv2) 
        {
            return (0 != _Compare(bv1, bv2));
        }
        /// <summary>
        /// Compares bv1 to bv2 returning true if bv1 is greater than or equal to bv2.
        /// </summary>
        public static bool operator >=(BitVector bv1, BitVector bv2) 
        {
            return (_Compare(bv1, bv2) >= 0);
        }
        /// <summary>
        /// Compares bv1 to bv2 returning true if bv1 is less than or equal to bv2.
        /// </summary>
        public static bool operator <=(BitVector bv1, BitVector bv2) 
        {
            return (_Compare(bv1, bv2) <= 0);
        }
        /// <summary>
        /// Compares bv1 to bv2 returning true if bv1 is greater than bv2.
        /// </summary>
        public static bool operator >(BitVector bv1, BitVector bv2) 
        {
            return (_Compare(bv1, bv2) > 0);
        }
        /// <summary>
        /// Compares bv1 to bv2 returning true if bv1 is less than bv2.
        /// </summary>
        public static bool operator <(BitVector bv1, BitVector bv2) 
        {
            return (_Compare(bv1, bv2) < 0);
        }

        /// <summary>
        /// Defines an explicit cast from BitVector to ulong.
        /// </summary>
        /// <exception cref="System.InvalidCastException"></exception>
        public static explicit operator ulong(BitVector bv) 
        {
            return ( ( ( IConvertible )bv ).ToUInt64( null ) );
        }
        /// <summary>
        /// Defines an explicit cast from BitVector to uint.
        /// </summary>
        /// <exception cref="System.InvalidCastException"></exception>
        public static explicit operator uint(BitVector bv) 
        {
            return (((IConvertible)bv).ToUInt32(null));
        }
        /// <summary>
        /// Defines an explicit cast from BitVector to ushort.
        /// </summary>
        /// <exception cref="System.InvalidCastException"></exception>
        public static explicit operator ushort(BitVector bv) 
        {
            return (((IConvertible)bv).ToUInt16(null));
        }
        /// <summary>
        /// Defines an explicit cast from BitVector to byte.
        /// </summary>
        /// <exception cref="System.InvalidCastException"></exception>
        public static explicit operator byte(BitVector bv) 
        {
            return (((IConvertible)bv).ToByte(null));
        }
        /// <summary>
        /// Defines an explicit cast from BitVector to long.
        /// </summary>
        /// <exception cref="System.InvalidCastException"></exception>
        public static explicit operator long(BitVector bv) 
        {
            return (((IConvertible)bv).ToInt64(null));
        }
        /// <summary>
        /// Defines an explicit cast from BitVector to int.
        /// </summary>
        /// <exception cref="System.InvalidCastException"></exception>
        public static explicit operator int(BitVector bv) 
        {
            return (((IConvertible)bv).ToInt32(null));
        }
        /// <summary>
        /// Defines an explicit cast from BitVector to short.
        /// </summary>
        /// <exception cref="System.InvalidCastException"></exception>
        public static explicit operator short(BitVector bv) 
        {
            return (((IConvertible)bv).ToInt16(null));
        }
        /// <summary>
        /// Defines an explicit cast from BitVector to sbyte.
        /// </summary>
        /// <exception cref="System.InvalidCastException"></exception>
        public static explicit operator sbyte(BitVector bv) 
        {
            return (((IConvertible)bv).ToSByte(null));
        }
        /// <summary>
        /// Defines an explicit cast from BitVector to char.
        /// </summary>
        /// <exception cref="System.InvalidCastException"></exception>
        public static explicit operator char(BitVector bv) 
        {
            return (((IConvertible)bv).ToChar(null));
        }
        /// <summary>
        /// Defines an explicit cast from BitVector to double.
        /// </summary>
        /// <exception cref="System.InvalidCastException"></exception>
        public static explicit operator double(BitVector bv) 
        {
            return (((IConvertible)bv).ToDouble(null));
        }
        /// <summary>
        /// Defines an explicit cast from BitVector to float.
        /// </summary>
        /// <exception cref="System.InvalidCastException"></exception>
        public static explicit operator float(BitVector bv) 
        {
            return (((IConvertible)bv).ToSingle(null));
        }
        /// <summary>
        /// Defines an explicit cast from BitVector to bool.
        /// </summary>
        /// <exception cref="System.InvalidCastException"></exception>
        public static explicit operator bool(BitVector bv) 
        {
            return (((IConvertible)bv).ToBoolean(null));
        }

        /// <summary>
        /// Defines an implicit cast from a ulong to BitVector.
        /// </summary>
        public static implicit operator BitVector(ulong value) 
        {
            return (new BitVector(_ELEM_BIT_LENGTH, value));
        }
        /// <summary>
        /// Defines an implicit cast from a uint to BitVector.
        /// </summary>
        public static implicit operator BitVector(uint value) 
        {
            return (new BitVector(sizeof(uint) * _BYTE_BIT_LENGTH, value));
        }
        /// <summary>
        /// Defines an implicit cast from a ushort to BitVector.
        /// </summary>
        public static implicit operator BitVector(ushort value) 
        {
            return (new BitVector(sizeof(ushort) * _BYTE_BIT_LENGTH, value));
        }
        /// <summary>
        /// Defines an implicit cast from a byte to BitVector.
        /// </summary>
        public static implicit operator BitVector(byte value) 
        {
            return (new BitVector(sizeof(byte) * _BYTE_BIT_LENGTH, value));
        }
        /// <summary>
        /// Defines an implicit cast from a long to BitVector.
        /// </summary>
        public static implicit operator BitVector(long value) 
        {
            return (new BitVector(_ELEM_BIT_LENGTH, value));
        }
        /// <summary>
        /// Defines an implicit cast from an int to BitVector.
        /// </summary>
        public static implicit operator BitVector(int value) 
        {
            return (new BitVector(sizeof(int) * _BYTE_BIT_LENGTH, value));
        }
        /// <summary>
        /// Defines an implicit cast from a short to BitVector.
        /// </summary>
        public static implicit operator BitVector(short value) 
        {
            return (new BitVector(sizeof(short) * _BYTE_BIT_LENGTH, value));
        }
        /// <summary>
        /// Defines an implicit cast from an sbyte to BitVector.
        /// </summary>
        public static implicit operator BitVector(sbyte value) 
        {
            return (new BitVector(sizeof(sbyte) * _BYTE_BIT_LENGTH, value));
        }
        /// <summary>
        /// Defines an implicit cast from char to BitVector.
        /// </summary>
        public static implicit operator BitVector(char value) 
        {
            return (new BitVector(sizeof(char) * _BYTE_BIT_LENGTH, value));
        }
        /// <summary>
        /// Defines an implicit cast from double to BitVector.
        /// </summary>
        public static implicit operator BitVector(double value) 
        {
            return (new BitVector(_ELEM_BIT_LENGTH, value));
        }
        /// <summary>
        /// Defines an implicit cast from float to BitVector.
        /// </summary>
        public static implicit operator BitVector(float value) 
        {
            return (new BitVector(sizeof(float) * _BYTE_BIT_LENGTH, value));
        }
        /// <summary>
        /// Defines an implicit cast from a bool to BitVector.
        /// </summary>
        public static implicit operator BitVector(bool value) 
        {
            return (new BitVector(1, value));
        }

        #endregion

        #region ICloneable

        object ICloneable.Clone() 
        {
            return (new BitVector(this));
        }

        #endregion

        #region IComparable

        int IComparable.CompareTo(object obj) 
        {
            return (this.CompareTo(obj as BitVector));
        }

        #endregion

        #region IComparable<T>

        /// <summary>
        /// Compares the current instance with another BitVector, returning an indication of their relative magnitude.
        /// </summary>
        public int CompareTo(BitVector other) 
        {
            return (_Compare(this, other));
        }

        #endregion

        #region IConvertible

        TypeCode IConvertible.GetTypeCode() 
        {
            return (TypeCode.Object);
        }

        bool IConvertible.ToBoolean(IFormatProvider provider) 
        {
            for (int i = 0; i < _value.Length; i++) 
            {
                if (_value[i] != 0) 
                {
                    return (true);
                }
            }
            return (false);
        }
        byte IConvertible.ToByte(IFormatProvider provider) 
        {
            if (_bitLength <= _BYTE_BIT_LENGTH) 
            {
                return ((byte)_value[0]);
            }
            else 
            {
                throw (new InvalidCastException(string.Format("BitVector of length {0} is too large to cast to a {1}", _bitLength, typeof(byte))));
            }
        }
        char IConvertible.ToChar(IFormatProvider provider) 
        {
            if (_bitLength <= sizeof(char) * _BYTE_BIT_LENGTH) 
            {
                return (BitConverter.ToChar(BitConverter.GetBytes(_value[0]), 0));
            }
            else 
            {
                throw (new InvalidCastException(string.Format("BitVector of length {0} is too large to cast to a {1}", _bitLength, typeof(char))));
            }
        }
        DateTime IConvertible.ToDateTime(IFormatProvider provider) 
        {
            throw (new InvalidCastException(string.Format("Cannot cast BitVector to a {0}", typeof(DateTime))));
        }
        decimal IConvertible.ToDecimal(IFormatProvider provider) 
        {
            throw (new InvalidCastException(string.Format("Cannot cast BitVector to a {0}", typeof(decimal))));
        }
        double IConvertible.ToDouble(IFormatProvider provider) 
        {
            if (_bitLength <= _ELEM_BIT_LENGTH) 
            {
                return (BitConverter.ToDouble(BitConverter.GetBytes(_value[0]), 0));
            }
            else 
            {
                throw (new InvalidCastException(string.Format("BitVector of length {0} is too large to cast to a {1}", _bitLength, typeof(double))));
            }
        }
        short IConvertible.ToInt16(IFormatProvider provider) 
        {
            if (_bitLength <= sizeof(short) * _BYTE_BIT_LENGTH) 
            {
                return (BitConverter.ToInt16(BitConverter.GetBytes(_value[0]), 0));
            }
            else 
            {
                throw (new InvalidCastException(string.Format("BitVector of length {0} is too large to cast to an {1}", _bitLength, typeof(short))));
            }
        }
        int IConvertible.ToInt32(IFormatProvider provider) 
        {
            if (_bitLength <= sizeof(int) * _BYTE_BIT_LENGTH) 
            {
                return (BitConverter.ToInt32(BitConverter.GetBytes(_value[0]), 0));
            }
            else 
            {
                throw (new InvalidCastException(string.Format("BitVector of length {0} is too large to cast to an {1}", _bitLength, typeof(int))));
            }
        }
        long IConvertible.ToInt64(IFormatProvider provider) 
        {
            if (_bitLength <= _ELEM_BIT_LENGTH) 
            {
                return (BitConverter.ToInt64(BitConverter.GetBytes(_value[0]), 0));
            }
            else 
            {
                throw (new InvalidCastException(string.Format("BitVector of length {0} is too large to cast to an {1}", _bitLength, typeof(long))));
            }
        }
        sbyte IConvertible.ToSByte(IFormatProvider provider) 
        {
            if (_bitLength <= sizeof(sbyte) * _BYTE_BIT_LENGTH) 
            {
                return ((sbyte)(_value[0] & 0xff));
            }
            else 
            {
                throw (new InvalidCastException(string.Format("BitVector of length {0} is too large to cast to a {1}", _bitLength, typeof(sbyte))));
            }
        }
        float IConvertible.ToSingle(IFormatProvider provider) 
        {
            if (_bitLength <= sizeof(float) * _BYTE_BIT_LENGTH) 
            {
                return (BitConverter.ToSingle(BitConverter.GetBytes(_value[0]), 0));
            }
            else 
            {
                throw (new InvalidCastException(string.Format("BitVector of length {0} is too large to cast to a {1}", _bitLength, typeof(float))));
            }
        }
        string IConvertible.ToString(IFormatProvider provider) 
        {
            return (ToString());
        }
        object IConvertible.ToType(Type conversionType, IFormatProvider provider) 
        {
            // ChangeType hands each type that it does not convert itself back to this method.
            if (conversionType.IsInstanceOfType(this)) 
            {
                return (this);
            }
            if (Type.GetTypeCode(conversionType) == TypeCode.Object || conversionType.IsEnum) 
            {
                throw (new InvalidCastException(string.Format("BitVector cannot be cast to a {0}", conversionType)));
            }
            return (Convert.ChangeType(this, conversionType, provider));
        }
        ushort IConvertible.ToUInt16(IFormatProvider provider) 
        {
            if (_bitLength <= sizeof(ushort) * _BYTE_BIT_LENGTH) 
            {
            return ((ushort)_value[0]);
            }
            else 
            {
                throw (new InvalidCastException(string.Format("BitVector of length {0} is too large to cast to a {1}", _bitLength, typeof(ushort))));
            }
        }
        uint IConvertible.ToUInt32(IFormatProvider provider) 
        {
            if (_bitLength <= sizeof(uint) * _BYTE_BIT_LENGTH) 
            {
                return ((uint)_value[0]);
            }
            else 
            {
                throw (new InvalidCastException(string.Format("BitVector of length {0} is too large to cast to a {1}", _bitLength, typeof(uint))));
            }
        }
        ulong IConvertible.ToUInt64(IFormatProvider provider) 
        {
            if (_bitLength <= _ELEM_BIT_LENGTH) 
            {
                return (_value[0]);
            }
            else 
            {
                throw (new InvalidCastException(string.Format("BitVector of length {0} is too large to cast to a {1}", _bitLength, typeof(ulong))));
            }
            
        }

        #endregion

        #region IEquatable<T>

        /// <summary>
        /// Returns a value indicating whether the value of a specified BitVector is equal to the current instance.
        /// </summary>
        /// <returns></returns>
        public bool Equals(BitVector other) { return(_Compare(this, other ) == 0); }

        #endregion

        #region IFormattable

        /// <summary>
        /// Returns a string representation of the BitVector, using the specified format and the specified culture-specific formatting information.
        /// </summary>
        /// <param name="format">A numeric format string.</param>
        /// <param name="formatProvider">An System.IFormatProvider object that supplies culture-specific formatting information.</param>
        /// <returns>A string representation of the BitVector as a string.</returns>
        public string ToString(string format, IFormatProvider formatProvider) 
        {
            ICustomFormatter formatter = (formatProvider == null ? null : formatProvider.GetFormat(typeof(ICustomFormatter)) as ICustomFormatter);
            if (formatter != null) 
            {
                return (formatter.Format(format, this, null));
            }
            return ( ToString() );
        }

        #endregion

    }
}
