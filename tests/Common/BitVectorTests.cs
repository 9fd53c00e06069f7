/*
 * Exercises BitVector, a fixed-length bit value, with xUnit facts. Each fact builds vectors and
 * passes them through parsing, indexing, shifting, logic operators, concatenation, conversion or
 * byte export. It then asserts exact hex or binary strings, values and thrown exception types. The
 * facts share no state, so they can run in any order.
 */
using System;
using System.Xml.Linq;
using DortaTor.Common;
using Xunit;

namespace DortaTor.Common.Tests
{
    public class BitVectorTests
    {
        [Fact]
        public void ParsesAndFormatsInBothBases()
        {
            // The explicit length of 32 pads the four hex digits with leading zeros to eight.
            // ToString without a base, string.Format and Convert.ToString all give that same hex
            // form.
            BitVector hex = BitVector.Parse("A7B0", 16, 32);
            Assert.Equal(32, hex.Length);
            Assert.Equal("0000A7B0", hex.ToString(16));
            Assert.Equal("00000000000000001010011110110000", hex.ToString(2));
            Assert.Equal("0000A7B0", hex.ToString());
            Assert.Equal("0000A7B0", string.Format("{0}", hex));
            Assert.Equal("0000A7B0", Convert.ToString(hex));

            // Without a length, each hex digit counts as 4 bits, so 18 digits give 72 bits even
            // though the top digit is only 1.
            BitVector wide = BitVector.Parse("1FEDCBA9876543210F");
            Assert.Equal(72, wide.Length);
            Assert.Equal("1FEDCBA9876543210F", wide.ToString(16));
            Assert.Equal(wide, BitVector.Parse(wide.ToString(2), 2));

            Assert.Equal("101", BitVector.Parse("101", 2).ToString(2));
            // A length of 2 keeps only the low bits of 0xFF, binary 11, which is 3.
            Assert.Equal(new BitVector(2, 3ul), BitVector.Parse("FF", 16, 2));
            Assert.Throws<ArgumentException>(() => BitVector.Parse("12", 10));
            Assert.Throws<ArgumentException>(() => hex.ToString(8));
            // Base 2 is supported, but the digit 2 is not valid in it, so this throws
            // FormatException, not the ArgumentException given for an unsupported base.
            Assert.Throws<FormatException>(() => BitVector.Parse("12", 2));
        }

        [Fact]
        public void IndexersReadAndWriteBitsAndSectionsAcrossElements()
        {
            BitVector v = new BitVector(100);
            v[99] = true;
            v[70, 60] = new BitVector(11, 0x7FFul);
            v[BitVector.CreateSection(3, 0)] = new BitVector(4, 0xFul);

            // Traced by hex digit: bit 99 puts 8 at the top. Bits 70 to 60 give 7FF in digits 17
            // to 15, and bits 3 to 0 give the final F, which makes 25 digits in total.
            Assert.Equal("80000007FF00000000000000F", v.ToString(16));
            Assert.Equal(new BitVector(11, 0x7FFul), v[70, 60]);
            Assert.True((bool)v[99]);
            Assert.False((bool)v[98]);
            // Bits 65 to 60 lie inside the 0x7FF run, so the 6-bit slice is 0x3F.
            Assert.Equal(new BitVector(6, 0x3Ful), v[65, 60]);
            Assert.Throws<ArgumentException>(() => v[100]);
            // The high index must not be below the low one, and no index may be negative.
            Assert.Throws<ArgumentException>(() => BitVector.CreateSection(2, 3));
            Assert.Throws<ArgumentException>(() => BitVector.CreateSection(-1));
        }

        [Fact]
        public void ShiftsAndMasksStayWithinTheLength()
        {
            BitVector one = new BitVector(128, 1ul);
            BitVector high = one << 100;
            Assert.True((bool)high[100]);
            Assert.Equal(one, high >> 100);
            // A negative count shifts the other way, so >> -100 equals << 100.
            Assert.Equal(high, one >> -100);
            // Bit 100 moved up by 28 reaches 128, one past the last bit, and is dropped, which
            // leaves all zeros.
            Assert.Equal(new BitVector(128), high << 28);
            Assert.Equal(new BitVector(128), one << 128);

            BitVector small = new BitVector(12, 0x801ul);
            // In 12 bits, 0x801 << 1 loses bit 11 and moves bit 0 up, which leaves 0x002.
            Assert.Equal(new BitVector(12, 0x002ul), small << 1);
            Assert.Equal("7FE", (~small).ToString(16));
            // The complement stays within the length: 76 bits give exactly 19 hex digits of F.
            Assert.Equal(new string('F', 19), (~new BitVector(76)).ToString(16));

            // The 8-bit operand is widened with zeros, and the result takes the 70-bit length:
            // 0x0FF0 & 0xF0 = 0x00F0, and 0x0FF0 ^ 0xFF = 0x0F0F.
            Assert.Equal(new BitVector(70, 0x00F0ul), new BitVector(70, 0x0FF0ul) & new BitVector(8, 0xF0ul));
            Assert.Equal(new BitVector(70, 0x0F0Ful), new BitVector(70, 0x0FF0ul) ^ new BitVector(8, 0xFFul));
        }

        [Fact]
        public void ConcatenatesRepeatsAndCompares()
        {
            // The left operand becomes the high bits, so 0xA joined with 0x5C gives 0xA5C in 4 + 8
            // = 12 bits.
            BitVector joined = new BitVector(4, 0xAul) + new BitVector(8, 0x5Cul);
            Assert.Equal(12, joined.Length);
            Assert.Equal("A5C", joined.ToString(16));

            BitVector nibble = new BitVector(4, 0x9ul);
            Assert.Equal("999", (nibble * 3).ToString(16));
            BitVector doubled = nibble;
            // Incrementing appends a copy of the vector to itself, so the 4-bit 9 becomes the
            // 8-bit 99, just as * 3 gives 999.
            doubled++;
            Assert.Equal("99", doubled.ToString(16));

            BitVector big = new BitVector(80, 1ul) << 70;
            BitVector small = new BitVector(8, 0xFFul);
            // Comparison goes by value and not by length: 1 << 70 in 80 bits is greater, and 0xFF
            // is equal whether it is held in 80 bits or in 8.
            Assert.True(big > small);
            Assert.True(small < big);
            Assert.True(new BitVector(80, 0xFFul) == small);
            Assert.True(new BitVector(8, 0xFEul) != small);
            Assert.True(small >= new BitVector(4, 0xFul));
            Assert.Equal(-1, new BitVector(4, 0x1ul).CompareTo(new BitVector(4, 0x2ul)));
            Assert.Equal(1, small.CompareTo(null));
        }

        [Fact]
        public void ConvertsValuesThatFitAndRefusesOthers()
        {
            Assert.Equal(0x1234, (int)new BitVector(16, 0x1234ul));
            Assert.Equal(-1, (int)(BitVector)(-1));
            Assert.Equal(0xFFul, (ulong)(BitVector)(byte)0xFF);
            Assert.Equal(2.5, (double)(BitVector)2.5);
            Assert.Equal(1.25f, (float)(BitVector)1.25f);
            Assert.Equal('Q', (char)(BitVector)'Q');
            Assert.True((bool)(BitVector)true);
            Assert.Equal(16, ((BitVector)(short)5).Length);
            Assert.Equal(7L, Convert.ToInt64(new BitVector(40, 7ul)));

            // Casts are refused on length, not on value: 1 in 9 bits does not fit a byte, and the
            // same holds for 33 bits to int and 65 bits to ulong.
            Assert.Throws<InvalidCastException>(() => (byte)new BitVector(9, 1ul));
            Assert.Throws<InvalidCastException>(() => (int)new BitVector(33, 1ul));
            Assert.Throws<InvalidCastException>(() => (ulong)new BitVector(65, 1ul));
            Assert.Throws<InvalidCastException>(() => Convert.ToDateTime(new BitVector(8)));
            Assert.Throws<InvalidCastException>(() => Convert.ChangeType(new BitVector(8), typeof(Guid)));
        }

        [Fact]
        public void ToBytesRoundTripsAndReverseFlipsBitOrder()
        {
            // The 72 parsed bits are cut to 70. ToBytes rounds up to 9 bytes and puts the most
            // significant byte, 0x12, first.
            BitVector v = BitVector.Parse("123456789ABCDEF012", 16, 70);
            byte[] bytes = v.ToBytes();
            Assert.Equal(9, bytes.Length);
            Assert.Equal(0x12, bytes[0]);
            Assert.Equal(new BitVector(70, v), new BitVector(72, bytes));

            Assert.Equal("0011", BitVector.Parse("1100", 2).Reverse().ToString(2));
            Assert.Equal("10100", BitVector.Parse("00101", 2).Reverse().ToString(2));
            // Reverse mirrors bits within the length, so bit 0 of a 70-bit vector moves to bit 69.
            Assert.Equal(new BitVector(70, 1ul) << 69, new BitVector(70, 1ul).Reverse());
        }

        [Fact]
        public void CreatesSectionsFromXml()
        {
            // An Index attribute gives a one-bit section, while High and Low give a range: 70 to
            // 60 is 11 bits. High without Low is rejected.
            BitVector.Section bit = BitVector.CreateSection(XElement.Parse("<Field Index=\"5\"/>"));
            BitVector.Section range = BitVector.CreateSection(XElement.Parse("<Field High=\"70\" Low=\"60\"/>"));

            Assert.Equal(5, bit.High);
            Assert.Equal(5, bit.Low);
            Assert.Equal(11, range.Length);
            Assert.Throws<ArgumentException>(() => BitVector.CreateSection(XElement.Parse("<Field High=\"7\"/>")));
        }
    }
}
