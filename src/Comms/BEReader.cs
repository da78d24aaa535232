/*
 * Reads big-endian numbers, fixed-width text fields and raw bytes from a stream, one field at a
 * time in stream order. End of stream is not reported: ReadByte's -1 is cast to byte and becomes
 * 0xFF.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace Comms
{
    internal class BEReader
    {
        Stream input;

        public BEReader(Stream _input) {
            input = _input;
        }

        /// <summary>
        /// Each byte is shifted in from the right, so 00 00 01 2C gives 300.
        /// </summary>
        public uint read_uint32()
        {
            uint res = 0;

            for (int i = 0; i < 4; i++)
            {
                res <<= 8;
                res |= (byte)input.ReadByte();
            }

            return res;
        }

        public ushort read_uint16()
        {
            ushort res = 0;

            for (int i = 0; i < 2; i++)
            {
                res <<= 8;
                res |= (byte)input.ReadByte();
            }

            return res;
        }

        public byte read_byte()
        {
            return (byte)input.ReadByte();
        }

        /// <summary>
        /// Always consumes max bytes, so the stream ends up past the fixed-width field. Text stops
        /// at the first control byte (0x00-0x1F) or byte of 0x80 and above, and everything after it
        /// is dropped even if printable.
        /// </summary>
        public string read_string(int max)
        {
            bool inString = true;
            byte current;

            var str = new StringBuilder(max);

            for (int i = 0; i < max; i++)
            {
                current = (byte)input.ReadByte();
                if ((current <= 0x1f) || (current >= 0x80)) {
                    inString = false;
                }
                if (inString)
                {
                    str.Append((char)current);
                }
            }

            return str.ToString();
        }

        /// <summary>
        /// Works like read_string, except that a space also ends the text.
        /// </summary>
        public string read_sstring(int max)
        {
            bool inString = true;
            byte current;

            var str = new StringBuilder(max);

            for (int i = 0; i < max; i++)
            {
                current = (byte)input.ReadByte();
                if ((current <= 32) || (current >= 0x80))
                {
                    inString = false;
                }
                if (inString)
                {
                    str.Append((char)current);
                }
            }

            return str.ToString();
        }

        /// <summary>
        /// Consumes max bytes and keeps only those before the first zero byte.
        /// </summary>
        public byte[] read_zbytes(int max)
        {
            List<byte> str = new List<byte>();

            bool inString = true;
            byte current;

            for (int i = 0; i < max; i++)
            {
                current = (byte)input.ReadByte();
                if (current == 0) { 
                    inString = false;
                }
                if (inString)
                {
                    str.Add(current);
                }
            }

            return str.ToArray();
        }

        /// <summary>
        /// Storing the bytes in reverse turns the big-endian field into the layout BitConverter
        /// expects on a little-endian machine.
        /// </summary>
        public float read_float32()
        {
            byte[] bytes = new byte[4];

            for (int i = 3; i >= 0; i--)
            {
                bytes[i] = (byte)input.ReadByte();
            }

            return BitConverter.ToSingle(bytes, 0);
        }

        /// <summary>
        /// The cast reinterprets the 16 bits, so FF FE gives -2.
        /// </summary>
        public short read_int16()
        {
            ushort res = 0;

            for (int i = 0; i < 2; i++)
            {
                res <<= 8;
                res |= (byte)input.ReadByte();
            }

            return (short)(res);
        }

        public Int32 read_int32()
        {
            uint res = 0;

            for (int i = 0; i < 2; i++)
            {
                res <<= 8;
                res |= (byte)input.ReadByte();
            }

            return (Int32)(res);
        }

        /// <summary>
        /// Three bytes, so results range from 0 to 0xFFFFFF.
        /// </summary>
        public uint read_uint24()
        {
            uint res = 0;

            for (int i = 0; i < 3; i++)
            {
                res <<= 8;
                res |= (byte)input.ReadByte();
            }

            return res;
        }

        /// <summary>
        /// Makes a single Read call; if it returns fewer than max bytes, the rest of the array
        /// stays 0.
        /// </summary>
        public byte[] read_bytes(int max)
        {
            byte[] res = new byte[max];

            input.Read(res, 0, max);

            return res;
        }

        /// <summary>
        /// Moves relative to the current position; on a stream that cannot seek nothing happens and
        /// no bytes are consumed.
        /// </summary>
        public void skip(int amount)
        {
            if (input.CanSeek)
            {
                input.Seek(amount, System.IO.SeekOrigin.Current);
            }
        }

        /// <summary>
        /// Moves to the absolute offset amount from the start of the stream; does nothing if the
        /// stream cannot seek.
        /// </summary>
        public void seek(int amount)
        {
            if (input.CanSeek)
            {
                input.Seek(amount, System.IO.SeekOrigin.Begin);
            }
        }
    }
}
