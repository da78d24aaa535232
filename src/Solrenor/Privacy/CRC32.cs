using System.Security.Cryptography;

namespace Solrenor.Privacy
{
    /// <summary>
    /// The standard CRC-32 (reflected polynomial 0xEDB88320, initial value and final XOR
    /// 0xFFFFFFFF) as a 4-byte hash, most significant byte first: "123456789" gives CB F4 39 26.
    /// </summary>
    internal class CRC32 : HashAlgorithm
    {
        private static readonly uint[] table = MakeTable();
        private uint crc;

        public CRC32()
        {
            HashSizeValue = 32;
            Initialize();
        }

        public override void Initialize()
        {
            crc = 0xFFFFFFFF;
        }

        protected override void HashCore(byte[] array, int ibStart, int cbSize)
        {
            for (int i = ibStart; i < ibStart + cbSize; i++)
            {
                crc = table[(crc ^ array[i]) & 0xFF] ^ (crc >> 8);
            }
        }

        protected override byte[] HashFinal()
        {
            uint value = crc ^ 0xFFFFFFFF;
            return new byte[] { (byte)(value >> 24), (byte)(value >> 16), (byte)(value >> 8), (byte)value };
        }

        /// <summary>
        /// Checks data whose last 4 bytes are the CRC of the bytes before them.
        /// </summary>
        public bool HashTest(byte[] data)
        {
            if (data == null || data.Length < 4)
            {
                return false;
            }
            byte[] hash = ComputeHash(data, 0, data.Length - 4);
            for (int i = 0; i < 4; i++)
            {
                if (hash[i] != data[data.Length - 4 + i])
                {
                    return false;
                }
            }
            return true;
        }

        private static uint[] MakeTable()
        {
            uint[] t = new uint[256];
            for (uint n = 0; n < 256; n++)
            {
                uint c = n;
                for (int k = 0; k < 8; k++)
                {
                    c = (c & 1) != 0 ? 0xEDB88320 ^ (c >> 1) : c >> 1;
                }
                t[n] = c;
            }
            return t;
        }
    }
}
