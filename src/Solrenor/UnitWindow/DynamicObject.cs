/*
 * Pairs a monitored variable name with the speed at which it is polled.
 */
using System.Collections.Generic;

namespace Solrenor.UnitWindow
{
	/// <summary>
	/// A dynamic object listed to be monitored each poll.
	/// </summary>
	internal class DynamicObject : IEqualityComparer<DynamicObject>
	{
		public string name;
        public UserElement.pollSpeed pollSpeed;
		
		public DynamicObject(string name, UserElement.pollSpeed pollSpeed)
		{
			this.name = name;
            this.pollSpeed = pollSpeed;
        }

		#region IEqualityComparer implementation
		/// <summary>
		/// Two entries are equal when their names match, whatever their poll speeds are.
		/// </summary>
		public bool Equals(DynamicObject d1, DynamicObject d2)
		{
			return d1.name == d2.name;
		}
		
		public int GetHashCode(DynamicObject d1)
		{
			return name.GetHashCode();
		}
		#endregion
	}
}
