/*
 * Describes one setting and derives from it the access each sub-device has and the .NET type that
 * holds its values. The copy constructor gives the copy its own access array and enum list, so
 * changing either in the copy leaves the source untouched.
 */
using System;
using System.Collections.Generic;
using System.Net;
using KAV;

namespace Comms
{
	/// <summary>
	/// What is known of one setting: its id (Ordering), type, rights per sub-device, flag parent
	/// and enum labels.
	/// </summary>
	class ObjectInfo
	{
		public uint Ordering { get; set; }
		public uint Parent { get; set; }
		public uint Bit { get; set; }
		public KavElement.Base BaseType { get; set; }
		public bool ReadOnly { get; set; }
		/// <summary>Rights per sub-device; null when only ReadOnly is known.</summary>
		public KavElement.AccessType[] access;
		public List<Tuple<int, string>> enumValues;

		public ObjectInfo() { }

		public ObjectInfo(ObjectInfo copy)
		{
			Ordering = copy.Ordering;
			Parent = copy.Parent;
			Bit = copy.Bit;
			BaseType = copy.BaseType;
			ReadOnly = copy.ReadOnly;
			access = copy.access == null ? null : (KavElement.AccessType[])copy.access.Clone();
			enumValues = copy.enumValues == null ? null : new List<Tuple<int, string>>(copy.enumValues);
		}

		public KavElement.AccessType GetAccess(int subDevice)
		{
			if (access == null) {
				// Without a per-sub-device array, every index, even one out of range, gets the
				// answer of the ReadOnly flag.
				return ReadOnly ? KavElement.AccessType.ReadOnly : KavElement.AccessType.ReadWrite;
			}
			// An index outside the array, such as -1, gets None.
			return subDevice >= 0 && subDevice < access.Length ? access[subDevice] : KavElement.AccessType.None;
		}

		public Type ManagedType
		{
			get
			{
				switch (BaseType) {
				case KavElement.Base.Boolean: return typeof(bool);
				case KavElement.Base.Integer: return typeof(int);
				case KavElement.Base.Unsigned: return typeof(uint);
				case KavElement.Base.Integer64: return typeof(long);
				case KavElement.Base.Unsigned64: return typeof(ulong);
				case KavElement.Base.Decimal: return typeof(decimal);
				case KavElement.Base.String:
				// OID values are held as text, like String.
				case KavElement.Base.OID: return typeof(string);
				case KavElement.Base.Binary: return typeof(byte[]);
				case KavElement.Base.IPAddress: return typeof(IPAddress);
				// Any base type not listed yields null rather than a type.
				default: return null;
				}
			}
		}
	}
}
