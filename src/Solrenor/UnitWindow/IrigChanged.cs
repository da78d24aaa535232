/*
 * Event data carrying an index and a character, both read-only, where the constructor always
 * replaces the 'X' default of LastChar.
 */
using System;

namespace Solrenor.UnitWindow
{

	/// <summary>
	/// Description of IrigChanged.
	/// </summary>
	internal  class IrigChanged : EventArgs
	{
		int MyIndex;
		public int Index
		{
			get
			{
				return MyIndex;
			}
		}
		char MyLastChar = 'X';
		public char LastChar
		{
			get
			{
				return MyLastChar;
			}
		}
		public IrigChanged(int index, char lastChar)
		{
			MyIndex = index;
			MyLastChar = lastChar;
		}
	}
}
