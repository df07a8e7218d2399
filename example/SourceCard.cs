using System;
using Stubs;

namespace FormatBrush.Example
{
    /// <summary>
    /// A source card loaded with a full parameter set and firmware that fit the shipped V3.txt.
    /// </summary>
    public static class SourceCard
    {
        public static VirtualScanner Create(string ipAddress)
        {
            var random = new Random(1);
            var card = new VirtualScanner { IpAddress = ipAddress, OutputId = 1, Index = 0, ModelId = 0x1234 };
            // Bit 4 of byte 17 set: the 0x2000800 block is read and written.
            Block(card, random, 0x2000220, 64)[17] = 0x10;
            Block(card, random, 0x2000800, 0x100);
            byte[] config = Block(card, random, 0x2000000, 0x200);
            // 0x3000000: 0x100 units of 2 bytes.
            config[29] = 0x00;
            config[30] = 0x01;
            // 0x3004000: upper nibble of byte 33 zero, 4096 bytes.
            config[33] = 0x00;
            // 0x4000000: 2 × 16 × 2, times 2 as bit 4 of byte 251 is clear.
            config[34] = 2;
            config[31] = 16;
            config[32] = 0;
            config[13] = 2;
            config[251] = 0x00;
            // 0x2C000000: 4 × 4, times 4.
            config[23] = 4;
            config[24] = 0;
            config[25] = 4;
            config[26] = 0;
            Block(card, random, 0x3000000, 512);
            Block(card, random, 0x3004000, 4096);
            Block(card, random, 0x4000000, 128);
            Block(card, random, 0x2C000000, 64);
            Block(card, random, 0x6000200, 0x200);
            Image(card, random, 0x8000000, 0x400);
            Image(card, random, 0x9000000, 0x200);
            Block(card, random, 0x19000000, 8192);
            Block(card, random, 0x20000000, 1024 * 25);
            // Stage byte other than 0x05: the start commands carry the ModelId alone.
            Block(card, random, 0x3000780, 2)[0] = 0x01;
            return card;
        }

        private static byte[] Block(VirtualScanner card, Random random, uint address, int length)
        {
            var data = new byte[length];
            random.NextBytes(data);
            card.Blocks[address] = data;
            return data;
        }

        /// <summary>
        /// A firmware image: its size, low byte first, in the first four bytes of a 256-byte header.
        /// </summary>
        private static void Image(VirtualScanner card, Random random, uint address, int size)
        {
            byte[] data = Block(card, random, address, 256 + size);
            BitConverter.GetBytes(size).CopyTo(data, 0);
        }
    }
}
