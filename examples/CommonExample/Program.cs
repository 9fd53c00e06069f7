/*
 * Builds a 16-bit register from three named bit fields. It writes values into two of the fields
 * and prints the whole register, then writes the whole register and prints each field. Each print
 * shows the register in both binary and hex.
 */
using System;
using DortaTor.Common;
using DortaTor.Common.BitFields;

namespace CommonExample
{
    public static class Program
    {
        public static void Main()
        {
            // A 16-bit register at address 0x1A with three fields.
            PhysicalRegister register = new PhysicalRegister("CTRL", "Control register", 16, 0x1A);
            LogicalRegister enable = new LogicalRegister("Enable", "Output enable", 1);
            LogicalRegister gain = new LogicalRegister("Gain", "Gain step", 4);
            LogicalRegister mode = new LogicalRegister("Mode", "Operating mode", 8);
            // Sections are given high bit first, so the fields cover bit 0, bits 4 to 1 and bits
            // 15 to 8, and bits 7 to 5 belong to no field.
            register.Fields.Add(BitVector.CreateSection(0), enable);
            register.Fields.Add(BitVector.CreateSection(4, 1), gain);
            register.Fields.Add(BitVector.CreateSection(15, 8), mode);

            // Each field value has the same length as its field: 1 bit for Enable, and 4 bits
            // holding 0x5 for Gain.
            enable.Value = new BitVector(1, true);
            gain.Value = new BitVector(4, 0x5ul);
            Console.WriteLine("through the fields:   {0} = 0x{1}", register.Value.ToString(2), register.Value.ToString(16));

            // Cut by the sections above, 0xA5C3 gives 0xA5 in bits 15 to 8, 0x1 in bits 4 to 1
            // (bits 4 to 1 of 0xC3 are 0001) and 1 in bit 0.
            register.Value = BitVector.Parse("A5C3", 16);
            Console.WriteLine("through the register: {0} = 0x{1}", register.Value.ToString(2), register.Value.ToString(16));
            Console.WriteLine("Mode = 0x{0}, Gain = 0x{1}, Enable = {2}", mode.Value.ToString(16), gain.Value.ToString(16), enable.Value.ToString(2));
        }
    }
}
