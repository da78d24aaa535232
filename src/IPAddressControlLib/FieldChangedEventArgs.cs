/*
 * Event data that carries a field index and its text, both freely settable with no validation.
 */
using System;

namespace IPAddressControlLib;

public class FieldChangedEventArgs : EventArgs
{
	private int _fieldIndex;

	private string _text;

	public int FieldIndex
	{
		get
		{
			return _fieldIndex;
		}
		set
		{
			_fieldIndex = value;
		}
	}

	public string Text
	{
		get
		{
			return _text;
		}
		set
		{
			_text = value;
		}
	}
}
