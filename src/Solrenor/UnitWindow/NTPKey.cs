/*
 * Holds a key as raw bytes and renders it as text, using UTF-8 when the decoded characters contain
 * no control characters and space-separated hex otherwise.
 */
using System;
using System.Text;

namespace Solrenor.UnitWindow
{
	/// <summary>
	/// Description of NTPKey.
	/// </summary>
	internal class NTPKey
	{
		byte[] key;

        public NTPKey(byte[] key_)
		{
			key = key_;
		}

        public bool IsAscii
        {
            get
            {
                try
                {
                    // A null key is treated as text, which sends ToString down the ToAscii path.
                    if (key == null)
                        return true;

                    UTF8Encoding encoder = new UTF8Encoding();

                    foreach (char c in encoder.GetChars(key))
                    {
                        // One control character, such as a byte 0x0A decoding to a line feed,
                        // makes the whole key show as hex.
                        if (char.IsControl(c))
                            return false;
                    }

                    return true;
                }
                catch (Exception)
                {
                    return false;
                }
            }
        }

        public bool CurrentHex
        {
            set; get;
        }

        public byte[] Raw
        {
            get
            {
                return key;
            }

            set
            {
                key = value;
                // Longer keys are cut to their first 16 bytes, and shorter ones are kept as given.
                if (key.Length > 16)
                    Array.Resize(ref key, 16);
            }
        }     

        public string ToHex()
		{
            // Bytes {0x0A, 0xFF} give "0A-FF" from BitConverter, which then becomes "0A FF".
            return (key != null) ? BitConverter.ToString(key).Replace('-', ' ') : "";
		}

        public string ToAscii()
        {
            if (key != null)
            {
                UTF8Encoding encoder = new UTF8Encoding();
                Char[] chars = encoder.GetChars(key);
                return new string(chars);
            }
            else
                return "";
        }

        public override string ToString()
		{
			if (IsAscii)
				return ToAscii();
			else
				return ToHex();
		}
	}
}
