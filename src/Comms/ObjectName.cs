using System;
using System.Linq;

namespace Comms
{
	/// <summary>
	/// A setting's name as the code writes it: "[prefix.][deviceN.]name[.index]". The sub-device
	/// part is written only for sub-devices above 0; a "default" prefix alone selects the default
	/// scope (SubDeviceIndex below 0). Two names are equal when their Full forms are.
	/// </summary>
	public class ObjectName
	{
		const string DevicePart = "device";
		string prefix;
		string withIndex = "";

		public ObjectName() { }

		public ObjectName(string name)
		{
			var parts = name.Split('.').ToList();
			if (parts.Count > 1 && parts[0] == "default") {
				prefix = parts[0];
				parts.RemoveAt(0);
				SubDeviceIndex = -1;
			}
			int dev;
			if (parts.Count > 1 && parts[0].StartsWith(DevicePart) && int.TryParse(parts[0].Substring(DevicePart.Length), out dev)) {
				SubDeviceIndex = dev;
				parts.RemoveAt(0);
			}
			withIndex = string.Join(".", parts);
		}

		public ObjectName(string name, int index) : this(name)
		{
			SubDeviceIndex = index;
		}

		public static implicit operator ObjectName(string name)
		{
			return new ObjectName(name);
		}

		public int SubDeviceIndex { get; set; }

		public string Prefix
		{
			set { prefix = string.IsNullOrEmpty(value) ? null : value; }
		}

		/// <summary>The name with its array index and without prefix or sub-device.</summary>
		public string WithIndex
		{
			get { return withIndex; }
			set { withIndex = value ?? ""; }
		}

		/// <summary>The trailing numeric segment of the name, or 0 when there is none.</summary>
		public int ArrayIndex
		{
			get
			{
				int index;
				int dot = withIndex.LastIndexOf('.');
				return dot >= 0 && int.TryParse(withIndex.Substring(dot + 1), out index) ? index : 0;
			}
		}

		/// <summary>The name without its array index; setting it keeps the index.</summary>
		public string NameOnly
		{
			get { return ArrayIndex == 0 ? withIndex : withIndex.Substring(0, withIndex.LastIndexOf('.')); }
			set
			{
				int index = ArrayIndex;
				withIndex = index == 0 ? value : string.Format("{0}.{1}", value, index);
			}
		}

		public string Full
		{
			get
			{
				string name = SubDeviceIndex > 0 ? string.Format("{0}{1}.{2}", DevicePart, SubDeviceIndex, withIndex) : withIndex;
				return prefix == null ? name : prefix + "." + name;
			}
		}

		/// <summary>True when the name starts with any of the given first segments.</summary>
		public bool HasPrefix(params string[] prefixes)
		{
			string first = withIndex.Split('.').First();
			return prefixes.Contains(first);
		}

		/// <summary>The letter that names a sub-device to the user: 0 is A, 1 is B and so on.</summary>
		public static string subDeviceID(int index)
		{
			return ((char)('A' + index)).ToString();
		}

		public override bool Equals(object obj)
		{
			var other = obj as ObjectName;
			return other != null && other.Full == Full;
		}

		public override int GetHashCode()
		{
			return Full.GetHashCode();
		}

		public override string ToString()
		{
			return Full;
		}
	}
}
