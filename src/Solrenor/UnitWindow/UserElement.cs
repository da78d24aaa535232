/*
 * Binds one or more named configuration variables to UI controls and to the callbacks that apply
 * incoming values (dispatcher) and write values out (fetcher). Constructors taking an index expand
 * each name with string.Format, and optional short names map to variables by position. Access
 * rights are kept in a list parallel to the variable names; SetAccessRights builds it lazily, and
 * AnyVisable and AnyEnabled read it, both reporting true while it is unset. Add merges another
 * element's names into this one.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Linq;
using System.Windows.Forms;
using KAV;

namespace Solrenor.UnitWindow
{

    internal class UserElement
    {
        /// <summary>
        /// Static is 0, and the extra names share the values of Slow and Fast, so they compare
        /// equal to them.
        /// </summary>
        public enum pollSpeed
        {
            Static = 0,
            Slow = 1,
            Fast = 2,
            // Names the callers use: UnitWind polls Slow in the SLOW group and every other speed in the FAST group.
            SL = Slow, SLOW = Slow, Medium = Fast, MEDIUM = Fast, Normal = Fast
        };

        UserTabControl.NewDispatcher NewDispatcher;
		UserTabControl.NewFetcher NewFetcher;
		string[] MyVariableNames; 
		string[] MyShortNames;
        System.Windows.Forms.Control[] MyControls;

		List < KavElement.AccessType > MyAccessRights;

        string MyOldValue;
        pollSpeed MyPollSpeed;

        public pollSpeed PollSpeed
        {
            get
            {
                return MyPollSpeed;
            }
        }

		public UserElement(UserTabControl.NewDispatcher Dispatcher, pollSpeed pollspeed, string[] VariableNames, params Control[] controls)
		{
			NewDispatcher = Dispatcher; NewFetcher = null; 
            MyPollSpeed = pollspeed;
			MyVariableNames = VariableNames; 
			MyShortNames = null; 
			MyControls = controls;
		}
		public UserElement(UserTabControl.NewDispatcher Dispatcher,  pollSpeed pollspeed, string[] VariableNames, string[] ShortNames, params Control[] controls)
		{
			NewDispatcher = Dispatcher; NewFetcher = null; 
            MyPollSpeed = pollspeed;
			MyVariableNames = VariableNames; 
			MyShortNames = ShortNames; 
			MyControls = controls;
		}
		/// <summary>
		/// Each name is a format string whose {0} is replaced by index, so "input.{0}.enable" with
		/// index 2 becomes "input.2.enable", and names without a placeholder stay unchanged.
		/// </summary>
		public UserElement(int index, UserTabControl.NewDispatcher Dispatcher, pollSpeed pollspeed, string[] VariableNames, params Control[] controls)
		{
			NewDispatcher = Dispatcher; NewFetcher = null; 
            MyPollSpeed = pollspeed;
			MyShortNames = null; 
			MyControls = controls;
			MyVariableNames = new string[VariableNames.Length];
			for(int a = 0; a < VariableNames.Length; a++)
				MyVariableNames[a] = string.Format( VariableNames[a] , index); 
		}
		/// <summary>
		/// Constructors that take a fetcher always use Static poll speed.
		/// </summary>
		public UserElement(UserTabControl.NewDispatcher Dispatcher, 
                    UserTabControl.NewFetcher Fetcher, 
                    string[] VariableNames,
		            string[] ShortNames, params Control[] controls)
		{
			NewDispatcher = Dispatcher; NewFetcher = Fetcher; 
            MyPollSpeed = pollSpeed.Static;
			MyVariableNames = VariableNames; 
			MyShortNames = ShortNames; 
			MyControls = controls;
		}
		public UserElement(int index, 
                    UserTabControl.NewDispatcher Dispatcher, 
                    UserTabControl.NewFetcher Fetcher, 
                    string[] VariableNames, 
                    string[] ShortNames, params Control[] controls)
		{
			NewDispatcher = Dispatcher; NewFetcher = Fetcher; 
            MyPollSpeed = pollSpeed.Static;
			MyControls = controls;
			MyVariableNames = new string[VariableNames.Length];
			for(int a = 0; a < VariableNames.Length; a++)
				MyVariableNames[a] =  string.Format(VariableNames[a] , index).Substring(0);
			// With no short names given, MyShortNames stays null and FindShortName returns null
			// for every name.
			if (ShortNames.Length > 0)
			{
				MyShortNames = new string[ShortNames.Length];
				for(int a = 0; a < ShortNames.Length; a++)
					MyShortNames[a] = string.Format(ShortNames[a] , index).Substring(0);
			}
		}

		public string FindShortName(string name)
		{
			// Returns the short name at the first matching variable's position, or the last short
			// name when there are fewer; with variables {a, b, c} and short names {x}, "c" gives
			// "x", while unknown names, or no short names, give null.
			for(int a = 0; a < MyVariableNames.Length; a++)
			{
				if (MyShortNames != null && MyVariableNames[a] == name && MyShortNames.Length != 0)
				{
					if (MyShortNames.Length > a)
						return MyShortNames[a];
					else
						return MyShortNames.Last();
				}
			}
			return null;
		}

        public string OldValue
        {
            get
            {
                return MyOldValue;
            }

            set
            {
                MyOldValue = value;
            }
        }

        public void Dispatch(KavSet NewData, bool UpdateOnly)
		{
			if (NewDispatcher != null)
				NewDispatcher(this, NewData, UpdateOnly);
		}

		/// <summary>
		/// Returns false without calling anything when no fetcher was given, so callers can tell
		/// whether the element wrote values.
		/// </summary>
		public bool Fetch(KavSet data, bool FetchAll)
		{
			if (NewFetcher == null)
				return false;
			NewFetcher(this, data, FetchAll);
			return true;
		}

		public List<KavElement.AccessType> AccessRights
		{
			get
			{
				return MyAccessRights;
			}
		}

        public Control[] Controls
		{
			get
			{
				return MyControls;
			}
		}
		
		public string[] VariableNames
		{
			get
			{
				return MyVariableNames;
			}
		}
		public string[] ShortNames
		{
			get
			{
				return MyShortNames;
			}
		}
		public bool AnyVisable
		{
			get
			{
				// Null means rights were never set, so the element counts as visible; otherwise
				// any right other than NotVisible is enough.
				if (MyAccessRights == null) return true;
				foreach(KavElement.AccessType x in MyAccessRights)
				{
					if (x != KavElement.AccessType.NotVisible) return true;
				}
				return false;
			}
		}

		public bool AnyEnabled
		{
			get
			{
				// Only ReadWrite counts, so a list holding only None or NotVisible gives false.
				if (MyAccessRights == null) return true;
				foreach(KavElement.AccessType x in MyAccessRights)
				{
					if (x == KavElement.AccessType.ReadWrite) return true;
				}
				return false;
			}
		}

        /// <summary>
        /// Joins the names with commas and no spaces, such as
        /// "input.irig.monitor,input.event_recording.enable", which BPAPulseInputPort passes to its
        /// change callback.
        /// </summary>
        public string GetVariableNames
        {
            get
            {
                StringBuilder b = new StringBuilder();
                foreach (string s in MyVariableNames)
                {
                    if (b.Length != 0)
                        b.Append(',');
                    b.Append(s);
                }
                return b.ToString();
            }
        }


		public void SetAccessRights(string name, KavElement.AccessType value)
		{
			if (MyAccessRights == null)
				MyAccessRights = new List<KavElement.AccessType>();
			// Pads the list with None up to one entry per variable, so rights stay aligned by
			// position; a name that is not found still leaves the padding in place.
			while(MyVariableNames.Length > MyAccessRights.Count)
				MyAccessRights.Add(KavElement.AccessType.None);
			for(int a = 0; a < MyVariableNames.Length; a++)
			{
				// Only the first matching position is set, so later duplicates of the name keep
				// their old right.
				if (MyVariableNames[a] == name)
				{
					MyAccessRights[a] = value;
					return;
				}
			}

		}

		/// <summary>
		/// Appends the other element's short names and variable names after this one's; when this
		/// one has none, it takes the other's array itself rather than a copy. Controls, access
		/// rights and callbacks are not merged.
		/// </summary>
		public void Add(UserElement Element)
		{

			if (Element.MyShortNames != null)
			{
				if (MyShortNames != null)
				{
					//Become Larger
					string[] temp = new string[MyShortNames.Length + Element.MyShortNames.Length];
					MyShortNames.CopyTo(temp, 0);
					Element.MyShortNames.CopyTo(temp, MyShortNames.Length);
					MyShortNames = temp;
				}
				else
					MyShortNames = Element.MyShortNames;
			}

			if (Element.MyVariableNames != null)
			{
				if (MyVariableNames != null)
				{
					//Become Larger
					string[] temp = new string[MyVariableNames.Length + Element.MyVariableNames.Length];
					MyVariableNames.CopyTo(temp, 0);
					Element.MyVariableNames.CopyTo(temp, MyVariableNames.Length);
					MyVariableNames = temp;
				}
				else
					MyVariableNames = Element.MyVariableNames;
			}
		}
	}
}
