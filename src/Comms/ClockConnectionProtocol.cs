namespace Comms
{
	/// <summary>Protocol values of listed clocks that are not connected to.</summary>
	static class ClockConnectionProtocol
	{
		/// <summary>An entry with no protocol bit: there is nothing to connect with.</summary>
		public const byte Password = 0;
	}
}
