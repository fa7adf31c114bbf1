/*
 * Each static field is built before first use by one of three helpers, each filling a new 512-byte
 * array: Repeat tiles a value, Sequential counts up, and Random uses a seeded generator.
 */
using System;

namespace Zalmetra.Core.Utilities
{
    /// <summary>
    /// One 512-byte block of each data pattern that DataMemory256K writes, with the values that
    /// EnumDataPattern's descriptions name. Wider values repeat little-endian.
    /// </summary>
    public static class Constants
    {
        const int BlockSize = 512;

        public static readonly byte[] ZerosData = Repeat(0x00, 1);
        public static readonly byte[] OnesData = Repeat(0xFF, 1);
        public static readonly byte[] SequantialData = Sequential();
        // The random patterns are fixed, so a transfer can be checked against them.
        public static readonly byte[] RandomData1 = Random(1);
        public static readonly byte[] RandomData2 = Random(2);
        public static readonly byte[] BinaryData1 = Repeat(0x55, 1);
        public static readonly byte[] BinaryData2 = Repeat(0xAA, 1);
        public static readonly byte[] BinaryData3 = Repeat(0x33, 1);
        public static readonly byte[] BinaryData4 = Repeat(0xCC, 1);
        public static readonly byte[] BinaryData5 = Repeat(0x0F, 1);
        public static readonly byte[] BinaryData6 = Repeat(0xF0, 1);
        public static readonly byte[] BinaryData7 = Repeat(0x00FF, 2);
        public static readonly byte[] BinaryData8 = Repeat(0xFF00, 2);
        /// <summary>
        /// Width 4 repeats four bytes: 0x0000FFFF gives FF FF 00 00 in each group.
        /// </summary>
        public static readonly byte[] BinaryData9 = Repeat(0x0000FFFF, 4);
        public static readonly byte[] BinaryData10 = Repeat(0xFFFF0000, 4);

        static byte[] Repeat(ulong value, int width)
        {
            byte[] data = new byte[BlockSize];
            for (int i = 0; i < BlockSize; i++)
            {
                // Byte i takes byte i mod width of value, lowest first: for 0xFF00 with width 2,
                // even bytes get 0x00 and odd bytes get 0xFF.
                data[i] = (byte)(value >> (8 * (i % width)));
            }
            return data;
        }

        static byte[] Sequential()
        {
            byte[] data = new byte[BlockSize];
            for (int i = 0; i < BlockSize; i++)
            {
                // The cast keeps the low eight bits, so the count wraps every 256 bytes: byte 256
                // is 0x00.
                data[i] = (byte)i;
            }
            return data;
        }

        static byte[] Random(int seed)
        {
            byte[] data = new byte[BlockSize];
            // A new generator per call ties each pattern to its own seed, not to the order of
            // calls.
            new Random(seed).NextBytes(data);
            return data;
        }
    }
}
