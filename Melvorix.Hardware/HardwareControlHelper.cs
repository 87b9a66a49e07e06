using System;
using System.Collections;

namespace Melvorix.Hardware
{
    /// <summary>
    /// Provides helper functions to aide in hardware control.
    /// </summary>
    internal static class HardwareControlHelper
    {
        /// <summary>
        /// Allows bit level access to a byte.
        /// </summary>
        /// <param name="data">The given data to be altered.</param>
        /// <param name="index">The index of the bit.</param>
        /// <param name="value">The new value of the bit.</param>
        /// <returns>The new byte after modification.</returns>
        public static byte SetBit(byte data, Int32 index, Boolean value)
        {
            // A one-byte BitArray only allows indexes 0-7; index 0 is the least significant bit.
            if (index < 0 || index > 7)
            {
                throw new ArgumentOutOfRangeException("Bit index must be between 0-7.");
            }

            Byte[] srcdata = new Byte[1];
            byte[] repdata = new Byte[1];
            srcdata[0] = data;

            // BitArray maps bit 0 to the low bit of the byte, so SetBit(0x01, 3, true) returns
            // 0x09.
            BitArray bits = new BitArray(srcdata);
            bits[index] = value;
            bits.CopyTo(repdata, 0);

            return repdata[0];
        }

        /// <summary>
        /// Gets an individual bit from a byte.
        /// </summary>
        /// <param name="data">The raw byte to look into.</param>
        /// <param name="index">The index of the bit; zero-based.</param>
        /// <returns>True or false representing the bit on or off.</returns>
        public static bool GetBit(byte data, Int32 index)
        {
            byte[] bytedata = new byte[1];
            bytedata[0] = data;

            BitArray bits = new BitArray(bytedata);

            // There is no range check here. An index outside 0-7 makes the BitArray indexer throw
            // ArgumentOutOfRangeException.
            return bits[index];
        }
    }
}
