using System;
using System.IO;
using System.Text;

namespace Comms
{
    /// <summary>
    /// Writes fixed-width big-endian fields into a stream; the writing twin of BEReader.
    /// </summary>
    internal class BEWriter
    {
        Stream output;

        public BEWriter(Stream _output) {
            output = _output;
        }

        private void write_be(ulong value, int count)
        {
            for (int i = count - 1; i >= 0; i--)
            {
                output.WriteByte((byte)(value >> (8 * i)));
            }
        }

        public void write_uint32(uint value) { write_be(value, 4); }

        public void write_int32(int value) { write_be((uint)value, 4); }

        public void write_uint24(uint value) { write_be(value, 3); }

        public void write_uint16(ushort value) { write_be(value, 2); }

        public void write_int16(short value) { write_be((ushort)value, 2); }

        public void write_byte(byte value) { output.WriteByte(value); }

        public void write_sbyte(sbyte value) { output.WriteByte((byte)value); }

        /// <summary>
        /// Always writes exactly max bytes: a shorter (or null) array is padded with zeros, a
        /// longer one is cut.
        /// </summary>
        public void write_bytes(byte[] value, int max)
        {
            for (int i = 0; i < max; i++)
            {
                output.WriteByte(value != null && i < value.Length ? value[i] : (byte)0);
            }
        }

        /// <summary>
        /// Space-padded text of exactly max bytes, as read_sstring reads it.
        /// </summary>
        public void write_sstring(string value, int max)
        {
            var text = Encoding.ASCII.GetBytes((value ?? "").PadRight(max));
            write_bytes(text, max);
        }

        /// <summary>
        /// Zero-padded text of exactly max bytes, as read_string reads it.
        /// </summary>
        public void write_zstring(string value, int max)
        {
            write_bytes(Encoding.ASCII.GetBytes(value ?? ""), max);
        }

        /// <summary>
        /// Takes an absolute offset from the start of the stream.
        /// </summary>
        public void seek(int amount)
        {
            output.Seek(amount, SeekOrigin.Begin);
        }
    }
}
