using System;

namespace Comms
{
	/// <summary>
	/// The scrambling of legacy packets (discovery protocol bit 8). The clocks' own algorithm is not
	/// in this source, so this is the plainest keyed, reversible, length-preserving transform that
	/// fits its callers: every byte but byte 7 (where the callers put the key) is XOR-ed with a
	/// stream made from the key and the byte's position. Clocks that scramble another way will not
	/// be understood.
	/// </summary>
	internal class Scrambler
	{
		public byte[] Scramble(byte[] data, int key)
		{
			var output = (byte[])data.Clone();
			for (int i = 0; i < output.Length; i++)
			{
				if (i != 7)
				{
					output[i] ^= (byte)((key * 0x9D) ^ (i * 0x3B));
				}
			}
			return output;
		}

		public byte[] DeScramble(byte[] data, byte key)
		{
			return Scramble(data, key);
		}
	}
}
