/*
 * Binds WinForms controls on a panel to named configuration and live values held in KavSet
 * collections. It does this through UserElement entries kept in a static dictionary for
 * configuration fields and a dynamic dictionary for polled fields. Nearly every bulk operation,
 * from setup, offline mode, index rewriting and access rights to field availability and value
 * transfer, handles this panel's own elements first and then recurses into the nested panels in
 * MySubTabs. The Set and Get worker pairs match the NewDispatcher and NewFetcher delegate shapes:
 * a Set worker loads a value into a control and records it in OldValue unless UpdateOnly is true,
 * and a Get worker writes the control's value back only when FetchAll is true or the control's
 * text now differs from OldValue. Help text, metadata, the dispatcher and sibling tabs are all
 * reached by walking the Parent chain up to the enclosing UnitWind.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using ValvaVia.Controls;
using ValvaVia;
using IPAddressControlLib;
using ExtensionMethods;
using KAV;
using Comms;

namespace Solrenor.UnitWindow
{
    internal class UserTabControl : UserControl
    {
        internal delegate void AddTab(UserTabControl NewTabPage, bool add);
        /// <summary>
        /// Shape of the Set workers below: load the element's first variable name from NewData into
        /// its first control.
        /// </summary>
        internal delegate void NewDispatcher(UserElement me, KavSet NewData, bool UpdateOnly);
        /// <summary>
        /// Shape of the Get workers below: write the first control's value into data under the
        /// element's first variable name.
        /// </summary>
        internal delegate void NewFetcher(UserElement me, KavSet data, bool FetchAll);

        public delegate void NewSetFunct(KavSet NewData);
        public delegate void ParentWindowUpdate();
        public delegate void EnableCheck();
        /// <summary>
        /// Signature MyChangeFunct is called with: the element's variable names, the baseline
        /// OldValue and the control's current value as text.
        /// </summary>
        public delegate bool HasChanged(string name, string from, string too);
        public delegate string CanSetTimeFunct();

        public TabPage MyTabPage;
        public TabPage BaseTabPage;
        /// <summary>
        /// Source of every access answer used here (Accessable, Access, MinimumAccess,
        /// MaximumAccess); the private constructor leaves it null, and any method that queries it
        /// then throws NullReferenceException.
        /// </summary>
        public KavSet configNew;
        public string HelpSection;

        /// <summary>
        /// Index last applied by setIndex to this panel and its sub-tabs.
        /// </summary>
        internal int SlaveInd;
        internal ParentWindowUpdate WindowUpdater;
        /// <summary>
        /// When true, GetDispatcher returns null whatever the window's dispatcher state;
        /// SetOfflineMode pushes the flag down to sub-tabs.
        /// </summary>
        internal bool MyOfflineMode;
        /// <summary>
        /// The change handlers call it directly, so it must be assigned before any bound control
        /// raises an event; inside the Set workers a missing delegate ends in the empty catch after
        /// the control has already been updated.
        /// </summary>
        internal HasChanged MyChangeFunct;
        internal EnableCheck MyEnableCheck;
        /// <summary>
        /// Created only when SetToolTipHelp finds the first help text, so it stays null on panels
        /// without help.
        /// </summary>
        internal ToolTip MyToolTip;
        private bool MyEnabled;
        /// <summary>
        /// Set by Dispose so that repeated calls return at once.
        /// </summary>
        private bool MyDisposed;
        internal bool MyUsesIrig;
        internal string MyName;
        /// <summary>
        /// Keyed by the bound control's Name: the change handlers look up their element with the
        /// sender's Name.
        /// </summary>
        internal Dictionary<string, UserElement> MyStaticElements = new Dictionary<string, UserElement>();
        /// <summary>
        /// Polled fields; entries with no readable name are dropped by CheckFieldAvailability,
        /// except the one keyed "AllDone".
        /// </summary>
        internal Dictionary<string, UserElement> MyDynamicElements = new Dictionary<string, UserElement>();
        internal List<UserTabControl> MySubTabs = new List<UserTabControl>();
        /// <summary>
        /// Backing list for PrintExclude, consumed by GetPrintObjects.
        /// </summary>
        internal List<string> MyPrintExclude = new List<string>();
        /// <summary>
        /// Starts at 1 and is only read and written through MaxIRIG here.
        /// </summary>
        internal int MyMaxIRIG = 1;

        // Names under which callers compare UserElement.AccessRights entries: an absent or hidden field has access None.
        public static class AccessLevels { public const KavElement.AccessType None = KavElement.AccessType.None, NotPresent = KavElement.AccessType.None; }
        /// <summary>
        /// Hide maps to the same None value, so a hidden field and an absent one compare equal.
        /// </summary>
        public static class AccessRight { public const KavElement.AccessType Hide = KavElement.AccessType.None; }

        /// <summary>
        /// The base ignores the callback; WindowUpdater is left as it was.
        /// </summary>
        internal virtual void SetCallbackParentWindow(ParentWindowUpdate functobecalled) { }

        /// <summary>
        /// A list of fields that should be excluded from a print of the Window
        /// 
        /// An entry ending in "." excludes every field whose indexed name starts with it,
        /// otherwise only the field whose indexed name equals the entry is excluded
        /// </summary>
        public List<string> PrintExclude { get { return MyPrintExclude; } }

        #region constructor
        /// <summary>
        /// Leaves configNew null, so an instance built this way cannot answer access queries.
        /// </summary>
        private UserTabControl()
        {
            configNew = null;
        }


        /// <summary>
        /// Every later access query, print list and availability check reads this set.
        /// </summary>
        public UserTabControl(KavSet configNew)
        {

            this.configNew = configNew;
        }
        #endregion

        #region virtual functions sub-panel need to set

        /// <summary>
        /// Comma-separated names for CanBeVisible; the base returns null, which makes CanBeVisible
        /// return null too.
        /// </summary>
        internal virtual string CanBeVisableString
        {
            get { return null; }
        }

        /// <summary>
        /// Tooltips are keyed under HelpSection when it is set and under the control Name
        /// otherwise; GetHelp returns null until the panel sits under a UnitWind, and in that case
        /// no tooltip is assigned.
        /// </summary>
        protected override void OnLoad(EventArgs e)
        {
            if (HelpSection == null)
                SetToolTipHelp(this.Controls, Name);
            else                
                SetToolTipHelp(this.Controls, HelpSection);
            base.OnLoad(e);
        }

        /// <summary>
        /// A plain stored flag in the base; it does not change Enabled on any control.
        /// </summary>
        public virtual bool isEnabled
        {
            get
            {
                return MyEnabled;
            }
            set
            {
                MyEnabled = value;
            }
        }
        #endregion

        public bool UsesIrig
        {
            get { return MyUsesIrig; }
        }

        public int MaxIRIG
        {
            get { return MyMaxIRIG; }
            set { MyMaxIRIG = value;   }
        }

        /// <summary>
        /// Empty event handler in the base.
        /// </summary>
        internal virtual void MyLastIrigDigit(object sender, EventArgs e) { return; }

        /// <summary>
        /// MyDisposed is set before base.Dispose, so a re-entrant call returns at once. Sub-tabs
        /// are disposed here and the list is cleared, so a second pass has nothing left to dispose.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // A tab whose constructor never ran (its type failed to load) has no sub-tab list.
            if (MyDisposed || MySubTabs == null)
                return;

            if (MyToolTip != null)
                MyToolTip.Dispose();
            MyToolTip = null;

            foreach (UserTabControl utc in MySubTabs)
                utc.Dispose();
            MySubTabs.Clear();

            MyDisposed = true;
            base.Dispose(disposing);
        }

        public string PanelName
        {
            get { return MyName; }
        }

        #region Help
        /// <summary>
        /// Get the data accessor for the help
        /// </summary>
        public HelpDictionary.HelpAccessor GetHelp()
        {
            // Climbs Parent links until a UnitWind is found; a panel not yet placed under one gets
            // null.
            Control Work = Parent;
            while ((Work != null) && !(Work is UnitWind))
                Work = Work.Parent;
            if (Work != null)
                return (Work as UnitWind).help;
            return null;
        }
        #endregion

        /// <summary>
        /// Same Parent walk as GetHelp; null when there is no UnitWind ancestor.
        /// </summary>
        public Comms.ObjectMetadata GetMetadata()
        {
            Control Work = Parent;
            while ((Work != null) && !(Work is UnitWind))
                Work = Work.Parent;
            return (Work != null) ? (Work as UnitWind).MyMetadata : null;
        }

        /// <summary>
        /// Returns null, not an empty list, when no UnitWind ancestor exists, so callers must check
        /// before iterating.
        /// </summary>
        public List<T> FindTabs<T>(string name) where T : UserTabControl
        {
            Control Work = Parent;
            while ((Work != null) && !(Work is UnitWind))
                Work = Work.Parent;
            if (Work != null)
                return (Work as UnitWind).FindTabs<T>(name);
            return null;
        }

        public UnitWind GetWindow()
        {
            Control Work = Parent;
            while ((Work != null) && !(Work is UnitWind))
                Work = Work.Parent;
            return Work as UnitWind;
        }

        #region Dispatcher functions
        /// <summary>
        /// Yields null in three cases: offline mode, no UnitWind ancestor, or a window whose
        /// dispatcher is missing or reports Online false. A non-null result is therefore a
        /// dispatcher that was online at the moment of the call.
        /// </summary>
        public Comms.Dispatcher GetDispatcher()
        {
            if (!MyOfflineMode)
            {
                Control Work = Parent;
                while ((Work != null) && !(Work is UnitWind))
                    Work = Work.Parent;
                if (Work != null)
                {
                    Comms.Dispatcher dispatcher = (Work as UnitWind).MyDispatcher;
                    if ((dispatcher != null) && dispatcher.Online)
                        return dispatcher;
                }
            }
            return null;
        }

        /// <summary>
        /// Recurses so a whole tree of nested panels shares one mode.
        /// </summary>
        public virtual void SetOfflineMode(bool offline)
        {
            MyOfflineMode = offline;
            foreach (UserTabControl utc in MySubTabs)
                utc.SetOfflineMode(offline);
        }
        #endregion

        #region Set Metadata
        /// <summary>
        /// Indexer lookup: a name that is not a key throws KeyNotFoundException, and that includes
        /// names removed by CheckFieldAvailability.
        /// </summary>
        public UserElement GetStaticElement(string index)
        {
            return MyStaticElements[index];
        }

        /// <summary>
        /// Position follows Dictionary enumeration order, which the collection does not define; an
        /// index at or past Count throws ArgumentOutOfRangeException.
        /// </summary>
        public UserElement GetStaticElement(int index)
        {
            return MyStaticElements.ElementAt(index).Value;
        }
        #endregion

        #region SetControlStyles
        /// <summary>
        /// The base only forwards to sub-tabs, so an override that styles its own controls needs to
        /// call it to keep that recursion.
        /// </summary>
        public virtual void Setup()
        {
            foreach (UserTabControl subTab in MySubTabs)
                subTab.Setup();
        }
        #endregion

        #region Setup Help
        /// <summary>
        /// Looks each named control up under the key "section=controlName", for example
        /// "Network=tbPort" for a control tbPort with tabname "Network". It then recurses into that
        /// control's children with the same tabname. Nested UserTabControls and everything inside
        /// them are skipped, since their own OnLoad assigns their tooltips. A control with an empty
        /// name gets no tooltip, but its children are still searched.
        /// </summary>
        public virtual void SetToolTipHelp(System.Collections.IEnumerable top, string tabname)
        {
            HelpDictionary.HelpAccessor help = GetHelp();
            if (help == null)
                return;
            string wholepath;
            string tip;
            foreach (Control work in top)
            {
                if (!(work is UserTabControl))
                {
                    if (work.Name != null && work.Name.Length > 0)
                    {
                        wholepath = string.Format("{0}={1}", tabname, work.Name);
                        tip = help.GetHelpForControl(wholepath);
                        if (tip != null)
                        {
                            if (MyToolTip == null)
                                MyToolTip = new System.Windows.Forms.ToolTip();
                            MyToolTip.SetToolTip(work, tip);
                        }
                    }
                    this.SetToolTipHelp(work.Controls, tabname);
                }
            }
        }
        #endregion

        #region AdvancedOptions
        public virtual void AdvancedOptions(bool enable)
        {
            
        }
        #endregion

        /// <summary>
        /// Takes the last dot-separated part and parses the run from its first digit to its last.
        /// Example: "ptp.port12" gives "port12", start 4 and end 5, so "12" and the result 12. A
        /// part with no digit gives start -1, and Substring throws ArgumentOutOfRangeException.
        /// Digits split by other characters, as in "a1b2", give "1b2", and ToInt32 throws
        /// FormatException.
        /// </summary>
        public static int GetArrayIndex(string name)
        {
            string[] splitted = name.Split('.');
            string subind = splitted.Last();
            char[] numbers = { '0', '1', '2', '3', '4', '5', '6', '7', '8', '9' };
            int start = subind.IndexOfAny(numbers);
            int end = subind.LastIndexOfAny(numbers);
            return System.Convert.ToInt32(subind.Substring(start, end-start+1));
        }

        #region Dynamic Elements
        /// <summary>
        /// Gathers each dynamic variable name that configNew reports accessible, paired with its
        /// element's poll speed, then adds the sub-tabs' sets. The name "special.callback_only" is
        /// kept whatever its access, and elements with null VariableNames are skipped.
        /// </summary>
        public virtual HashSet<DynamicObject> GetDynamicObjects()
        {
            HashSet<DynamicObject> elements = new HashSet<DynamicObject>();
            foreach (KeyValuePair<string, UserElement> work in MyDynamicElements)
            {
                if (work.Value.VariableNames != null)
                {
                    foreach (string name in work.Value.VariableNames)
                    {
                        if (name == "special.callback_only" || configNew.Accessable(name))
                            elements.Add(new DynamicObject(name, work.Value.PollSpeed));
                    }
                }
            }
            foreach (UserTabControl utc in MySubTabs)
                elements.UnionWith(utc.GetDynamicObjects());
            return elements;
        }

        /// <summary>
        /// Null until MyName is set.
        /// </summary>
        public override string ToString()
        {
            return MyName;
        }

        /// <summary>
        /// BeginInvoke queues the update on the thread that owns the handle, so the controls are
        /// touched only from that thread. BeginInvoke throws InvalidOperationException when no
        /// handle exists, hence the check. Values that arrive before the handle is created or after
        /// it is destroyed are dropped.
        /// </summary>
        public void OnDynamicValue(object sender, NotificationEventArgs args)
        {
            if (!IsHandleCreated)
                return;
            this.BeginInvoke((MethodInvoker)(() =>
            {
                SetDynamicValues(args.values);
            }));
        }

        /// <summary>
        /// A null set is ignored. Every dynamic element gets UpdateOnly false, then each sub-tab
        /// receives the same set.
        /// </summary>
        public virtual void SetDynamicValues(KavSet NewData)
        {
            if (NewData == null)
                return;
            foreach (KeyValuePair<string, UserElement> work in MyDynamicElements)
            {
                work.Value.Dispatch(NewData, false);
            }
            foreach (UserTabControl utc in MySubTabs)
                utc.SetDynamicValues(NewData);
        }

        #endregion

        #region Static Elements
        /// <summary>
        /// Every element and every sub-tab writes into the same data set, so one call gathers the
        /// values of the whole tree.
        /// </summary>
        public virtual void GetStaticValues(KavSet data, bool FetchAll)
        {
            foreach (KeyValuePair<string, UserElement> work in MyStaticElements)
                work.Value.Fetch(data, FetchAll);
            foreach (UserTabControl utc in MySubTabs)
                utc.GetStaticValues(data, FetchAll);
        }

        /// <summary>
        /// A null set is ignored; otherwise each element dispatches, then each sub-tab, all with
        /// the same UpdateOnly.
        /// </summary>
        public virtual void SetStaticValues(KavSet NewData, bool UpdateOnly)
        {
            if (NewData == null)
                return;
            foreach (KeyValuePair<string, UserElement> work in MyStaticElements)
                work.Value.Dispatch(NewData, UpdateOnly);
            foreach (UserTabControl utc in MySubTabs)
                utc.SetStaticValues(NewData, UpdateOnly);
        }
        /// <summary>
        /// Get any additional configuration values (not shown in the UI) for printing
        /// </summary>
        public virtual void GetAdditionalPrintConfig(KavSet config) { }

        /// <summary>
        /// Exclusions match on the indexed name from ObjectName. Example: an entry "net." removes
        /// every name whose WithIndex starts with "net.", while "net.mask" removes only the name
        /// whose WithIndex equals it. An empty entry throws IndexOutOfRangeException when its last
        /// character is read.
        /// </summary>
        public virtual List<string> GetPrintObjects()
        {
            List<string> output = GetStaticObjects().ToList();
            foreach (string excludeinc in MyPrintExclude)
            {
                if (excludeinc[(excludeinc.Length - 1)] == '.')
                    output.RemoveAll((string x) => new ObjectName(x).WithIndex.StartsWith(excludeinc));
                else
                    output.RemoveAll((string x) => new ObjectName(x).WithIndex.Equals(excludeinc));
            }
            return output;
        }

        /// <summary>
        /// Collects the static names that configNew reports accessible, skipping elements with null
        /// VariableNames, then unions in the sub-tabs' names; a name shared by several elements
        /// appears once.
        /// </summary>
        public virtual HashSet<string> GetStaticObjects()
        {
            HashSet<string> elements = new HashSet<string>();
            foreach (KeyValuePair<string, UserElement> work in MyStaticElements)
            {
                if (work.Value.VariableNames != null)
                {
                    foreach (string name in work.Value.VariableNames)
                    {
                        if (configNew.Accessable(name) && !elements.Contains(name))
                            elements.Add(name);
                    }
                }
            }
            foreach (UserTabControl utc in MySubTabs)
                elements.UnionWith(utc.GetStaticObjects());
            return elements;
        }
        #endregion

        #region SetAccess
        /// <summary>
        /// HelpSection defaults to the panel Name, and a sub-tab without its own section inherits
        /// this one, so nested tooltips resolve under the parent's help keys. These loops read
        /// VariableNames with no null check, so every element must have a names array by the time
        /// this runs.
        /// </summary>
        public virtual void SetAccessRights()
        {
            if (HelpSection == null)
                HelpSection = this.Name;
            foreach (KeyValuePair<string, UserElement> work in MyDynamicElements)
                foreach (string item in work.Value.VariableNames)
                    work.Value.SetAccessRights(item, configNew.Access(item));
            foreach (KeyValuePair<string, UserElement> work in MyStaticElements)
                foreach (string item in work.Value.VariableNames)
                    work.Value.SetAccessRights(item, configNew.Access(item));
            foreach (UserTabControl utc in MySubTabs)
            {
                if (utc.HelpSection == null)
                    utc.HelpSection = HelpSection;
                utc.SetAccessRights();
            }
        }

        /// <summary>
        /// Each comma-separated name becomes a key with a null value; no trimming is done, so "a.b,
        /// c.d" yields the key " c.d" with its leading space.
        /// </summary>
        public virtual KavSet CanBeVisible()
        {
            if (CanBeVisableString == null)
                return null;
            KavSet output = new KavSet();
            foreach (string individual in CanBeVisableString.Split(','))
            {
                output.Set(individual, null);
            }
            return output;
        }

        /// <summary>
        /// Whether the user may change the named static element, as a PTP profile fills only those.
        /// </summary>
        protected bool CanSet(string element)
        {
            UserElement work;
            // Only the element's first variable name is checked, and a name missing from
            // MyStaticElements gives false.
            return MyStaticElements.TryGetValue(element, out work) && configNew.Access(work.VariableNames.First()) == KavElement.AccessType.ReadWrite;
        }

        /// <summary>
        /// True as soon as any element other than the one keyed "AllDone" has a minimum access
        /// above the enum's zero value. Sub-tabs are not consulted, so a panel whose own elements
        /// are all hidden reports false even when a sub-tab has something to show.
        /// </summary>
        public virtual bool CanShow()
        {
            foreach (KeyValuePair<string, UserElement> work in MyDynamicElements)
                if (work.Key != "AllDone")
                {
                    if (configNew.MinimumAccess(work.Value.VariableNames) > 0)
                        return true;
                }
            foreach (KeyValuePair<string, UserElement> work in MyStaticElements)
                if (work.Key != "AllDone")
                {
                    if (configNew.MinimumAccess(work.Value.VariableNames) > 0)
                        return true;
                }
            return false;
        }

        /// <summary>
        /// With false, read-only static fields stay visible but disabled.
        /// </summary>
        public void CheckFieldAvailability() { CheckFieldAvailability(false); }

        /// <summary>
        /// A dynamic element needs only one readable name (maximum access above zero). A static
        /// element needs every name readable (minimum access) and is enabled only at ReadWrite,
        /// unless ShowStatic is true, which enables anything readable. Failing elements have their
        /// controls hidden and are dropped from their dictionary, except the "AllDone" dynamic
        /// entry, which is kept. Removals are gathered first because a Dictionary cannot be changed
        /// while it is being enumerated.
        /// </summary>
        public virtual void CheckFieldAvailability(bool ShowStatic)
        {
            Dictionary<string, UserElement> RemoveElements = new Dictionary<string, UserElement>();
            foreach (KeyValuePair<string, UserElement> work in MyDynamicElements)
            {
                bool AbleToSet = configNew.MaximumAccess(work.Value.VariableNames) > 0;   // When using dynamic, <ReadOnly is the definition of read only
                if (!AbleToSet && work.Key != "AllDone")
                    RemoveElements.Add(work.Key, work.Value);
                if ((work.Value.Controls != null) && (work.Value.Controls.Count() > 0))
                {
                    foreach (Control item in work.Value.Controls)
                        if (item != null)
                        {
                            item.Visible = AbleToSet;
                            item.Enabled = AbleToSet;
                        }
                }
            }
            foreach (KeyValuePair<string, UserElement> work in RemoveElements)
                MyDynamicElements.Remove(work.Key);

            // Reused for the static pass after the dynamic removals have been applied.
            RemoveElements.Clear();
            foreach (KeyValuePair<string, UserElement> work in MyStaticElements)
            {
                // Static elements with null Controls are left in the dictionary whatever their
                // access.
                if (work.Value.Controls != null)
                {
                    KavElement.AccessType AbleToSet = configNew.MinimumAccess(work.Value.VariableNames);   // When using static, <readwrite allows reading
                    if (AbleToSet == KavElement.AccessType.NoAccess)
                        RemoveElements.Add(work.Key, work.Value);
                    if (work.Value.Controls.Count() > 0)
                    {
                        foreach (Control item in work.Value.Controls)
                            if (item != null)
                            {
                                item.Visible = AbleToSet > 0;
                                if (ShowStatic)
                                    item.Enabled = AbleToSet > 0;
                                else
                                    item.Enabled = (AbleToSet == KavElement.AccessType.ReadWrite);
                            }
                    }
                }
            }
            foreach (KeyValuePair<string, UserElement> work in RemoveElements)
                MyStaticElements.Remove(work.Key);
            foreach (UserTabControl utc in MySubTabs)
            {
                utc.CheckFieldAvailability(ShowStatic);
            }
        }
        #endregion

        #region Worker Functions without changed flag
        /// <summary>
        /// With UpdateOnly true the control changes but OldValue does not, so GetBool then sees the
        /// new value as a change to send. A value that fails to convert is swallowed by the catch.
        /// The CheckBox cast happens before the try, so a wrong control type still throws.
        /// </summary>
        internal virtual void SetBool(UserElement me, KavSet NewData, bool UpdateOnly)
        {
            KavElement work;
            if (NewData.TryGetValue(me.VariableNames.First(), out work))
            {
                CheckBox cb = (CheckBox)me.Controls.First();
                try
                {
                    bool checkbox = work.Bool;
                    if (!UpdateOnly)
                        me.OldValue = checkbox.ToString();
                    cb.Checked = checkbox;
                    MyChangeFunct(me.GetVariableNames, me.OldValue, cb.Checked.ToString());
                }
                 catch { }
            }
        }
        /// <summary>
        /// Only an exact CheckBox or RadioButton type is read; any other first control, subclasses
        /// included, counts as unchecked. Without FetchAll, a value is written only when a baseline
        /// exists and differs: OldValue "True" with the box now unchecked gives "False", so false
        /// is written, while a null OldValue writes nothing.
        /// </summary>
        internal virtual void GetBool(UserElement me, KavSet data, bool FetchAll)
        {
            bool currentvalue = false;
            if (me.Controls.First().GetType() == typeof(CheckBox))
                currentvalue = ((CheckBox)me.Controls.First()).Checked;
            else if(me.Controls.First().GetType() == typeof(RadioButton))
                currentvalue = ((RadioButton)me.Controls.First()).Checked;
            if (FetchAll ? true : me.OldValue == null ? false : me.OldValue != currentvalue.ToString())
                data.Set(me.VariableNames.First(), currentvalue);
        }

        /// <summary>
        /// The event fires after the change, so a missing baseline is taken as the opposite of the
        /// new state. Events raised before any static element is registered are ignored; after
        /// that, the sender's Name must be a key or the lookup throws.
        /// </summary>
        internal virtual void cbCheckedChanged(Object sender, EventArgs e)
        {
            CheckBox cb = (CheckBox)sender;
            if (MyStaticElements.Count == 0)
                return;
            UserElement thing = MyStaticElements[cb.Name];
            if (thing.OldValue == null)
                thing.OldValue = (!cb.Checked).ToString();
            MyChangeFunct(thing.GetVariableNames, thing.OldValue, cb.Checked.ToString());
        }

        // For use with negating the checked state.  ie. Data == true → control == false
        public void SetInvertedBool(UserElement me, KavSet NewData, bool UpdateOnly)
        {
            KavElement work;
            if (NewData.TryGetValue(me.VariableNames.First(), out work))
            {
                CheckBox cb = (CheckBox)me.Controls.First();
                try
                {
                    // OldValue stores the control-side state, which GetInvertedBool compares
                    // against the box rather than against the data.
                    bool checkbox = !work.Bool;
                    if (!UpdateOnly)
                        me.OldValue = checkbox.ToString();
                    cb.Checked = checkbox;
                    MyChangeFunct(me.GetVariableNames, me.OldValue, cb.Checked.ToString());
                }
                 catch { }
            }
        }
        /// <summary>
        /// Compares the box with the control-side OldValue and writes the negation, so a checked
        /// box sends false.
        /// </summary>
        public void GetInvertedBool(UserElement me, KavSet data, bool FetchAll)
        {
            CheckBox control = (CheckBox)me.Controls.First();
            if (FetchAll ? true : me.OldValue == null ? false : me.OldValue != control.Checked.ToString())
                data.Set(me.VariableNames.First(), !control.Checked);
        }

        /// <summary>
        /// Rewrites every element's names in place for the given index, in this panel and in all
        /// sub-tabs.
        /// </summary>
        public virtual void setIndex(int index)
        {
            SlaveInd = index;
            foreach (KeyValuePair<string, UserElement> work in MyDynamicElements)
                doSetIndex(work, index);
            foreach (KeyValuePair<string, UserElement> work in MyStaticElements)
                doSetIndex(work, index);
            foreach (UserTabControl utc in MySubTabs)
                utc.setIndex(index);
        }

        /// <summary>
        /// Array slots are replaced in place, so the element's own VariableNames change and every
        /// later lookup uses the indexed form; elements without names are skipped.
        /// </summary>
        internal virtual void doSetIndex(KeyValuePair<string, UserElement> work, int index)
        {
            if (work.Value.VariableNames != null)
            {
                for (int i = 0; i < work.Value.VariableNames.Length; i++)
                {
                    work.Value.VariableNames[i] = new ObjectName(work.Value.VariableNames[i], index).Full;
                }
            }
        }
        #endregion
        #region CheckBox functions that use grouping

        /// <summary>
        /// The first control is the checkbox; every later control in the group is shown only while
        /// it is checked.
        /// </summary>
        internal virtual void SetGroupedBool(UserElement me, KavSet NewData, bool UpdateOnly)
        {
            KavElement work;
            if (NewData.TryGetValue(me.VariableNames.First(), out work))
            {
                CheckBox cb = (CheckBox)me.Controls.First();
                try
                {
                    bool checkbox = work.Bool;
                    if (!UpdateOnly)
                        me.OldValue = checkbox.ToString();
                    cb.Checked = checkbox;
                    MyChangeFunct(me.GetVariableNames, me.OldValue, cb.Checked.ToString());
                    for (int i = 1; i < me.Controls.Count(); i++)
                        me.Controls[i].Visible = checkbox;
                }
                catch { }
            }
        }

        /// <summary>
        /// Shows or hides every control after the first to follow the box, then reports the change.
        /// </summary>
        internal virtual void cbGrouped_CheckedChanged(Object sender, EventArgs e)
        {
            CheckBox cb = (CheckBox)sender;
            if (MyStaticElements.Count == 0)
                return;
            UserElement thing = MyStaticElements[cb.Name];
            for (int i = 1; i < thing.Controls.Count(); i++)
                thing.Controls[i].Visible = cb.Checked;
            if (thing.OldValue == null)
                thing.OldValue = cb.Checked.ToString();
            MyChangeFunct(thing.GetVariableNames, thing.OldValue, cb.Checked.ToString());
        }
        #endregion


        #region IP Address worker functions
        /// <summary>
        /// OldValue holds the IPv4 string form, and later comparisons use the control's ToString,
        /// so change detection depends on both producing the same text. The cast sits outside the
        /// try, so a wrong control type throws.
        /// </summary>
        internal void SetIPAddress(UserElement me, KavSet NewData, bool UpdateOnly)
        {
            KavElement work;
            if (NewData.TryGetValue(me.VariableNames.First(), out work))
            {
                IPAddressControl cb = (IPAddressControl)me.Controls.First();
                try
                {
                    if (!UpdateOnly)
                        me.OldValue = work.IPv4.ToString();
                    cb.SetAddressBytes(work.IPv4.GetAddressBytes());
                    MyChangeFunct(me.GetVariableNames, me.OldValue, cb.ToString());
                }
                catch { }
            }
        }
        /// <summary>
        /// Writes the raw address bytes rather than the text form.
        /// </summary>
        internal void GetIPAddress(UserElement me, KavSet data, bool FetchAll)
        {
            IPAddressControl control = (IPAddressControl)me.Controls.First();
            if (FetchAll ? true : me.OldValue == null ? false : me.OldValue != control.ToString())
                data.Set(me.VariableNames.First(), control.GetAddressBytes());
        }

        /// <summary>
        /// There is no empty-dictionary or key check here, so the control's Name must be a static
        /// key.
        /// </summary>
        internal virtual void acIpAddress_Click(Object sender, EventArgs e)
        {
            IPAddressControl ac = (IPAddressControl)sender;
            UserElement work = MyStaticElements[ac.Name];
            if (work.OldValue == null)
                work.OldValue = ac.ToString();
            MyChangeFunct(work.GetVariableNames, work.OldValue, ac.ToString());
        }
        #endregion

        #region TextBox worker functions
        /// <summary>
        /// The value reported to MyChangeFunct is the control's Text after ControlText ran, not the
        /// raw string from the data.
        /// </summary>
        internal virtual void SetText(UserElement me, KavSet NewData, bool UpdateOnly)
        {
            KavElement work;
            if (NewData.TryGetValue(me.VariableNames.First(), out work))
            {
                try
                {
                    string text = work.String;
                    if (!UpdateOnly)
                        me.OldValue = text;
                    me.Controls.First().ControlText(text);
                    MyChangeFunct(me.GetVariableNames, me.OldValue, me.Controls.First().Text);
                }
                catch { }
            }
        }
        /// <summary>
        /// The control-count guard applies only when FetchAll is false; with FetchAll the first
        /// control must exist or First throws.
        /// </summary>
        internal void GetText(UserElement me, KavSet data, bool FetchAll)
        {
            if (FetchAll ? true : (me.Controls.Count() > 0) && (me.OldValue == null ? false : me.OldValue != me.Controls.First().Text))
                data.Set(me.VariableNames.First(), me.Controls.First().Text);
        }

        /// <summary>
        /// Shared by any control whose value travels as its Text.
        /// </summary>
        internal virtual void ctrlTextChanged(Object sender, EventArgs e)
        {
            Control utcb = (Control)sender; //Any with dispatched text only interactions
            if (MyStaticElements.Count == 0)
                return;
            UserElement thing = MyStaticElements[utcb.Name];
            if (thing.OldValue == null)
                thing.OldValue = utcb.Text;
            MyChangeFunct(thing.GetVariableNames, thing.OldValue, utcb.Text);
        }
        #endregion

        #region Numeric Up Down
        /// <summary>
        /// NumericUpDown.Value throws ArgumentOutOfRangeException outside Minimum..Maximum, so the
        /// value is clamped first and OldValue records the clamped figure. Example: a range of 0 to
        /// 100 and data of 250 give 100, so the control shows 100 and OldValue is "100".
        /// </summary>
        internal virtual void SetNumeric(UserElement me, KavSet NewData, bool UpdateOnly)
        {
            KavElement work;
            if (NewData.TryGetValue(me.VariableNames.First(), out work))
            {
                try
                {
                    long value = work.Int64;
                    NumericUpDown nud = (NumericUpDown)me.Controls.First();
                    if (value < nud.Minimum)
                        value = (long)nud.Minimum;
                    else if (value > nud.Maximum)
                        value = (long)nud.Maximum;
                    if (!UpdateOnly)
                        me.OldValue = value.ToString();
                    nud.Value = value;
                    MyChangeFunct(me.GetVariableNames, me.OldValue, nud.Value.ToString());
                }
                catch { }
            }
        }

        /// <summary>
        /// The decimal Value is cast to long, dropping any fractional part.
        /// </summary>
        internal virtual void GetNumeric(UserElement me, KavSet data, bool FetchAll)
        {
            NumericUpDown control = (NumericUpDown)me.Controls.First();
            if (FetchAll ? true : me.OldValue == null ? false : me.OldValue != control.Value.ToString())
                data.Set(me.VariableNames.First(),(long)control.Value);
        }

        /// <summary>
        /// When no baseline exists, it is taken from the displayed Text, while the new value is
        /// passed as Value's string form.
        /// </summary>
        internal virtual void nudValueChanged(Object sender, EventArgs e)
        {
            NumericUpDown cb = (NumericUpDown)sender;
            if (MyStaticElements.Count == 0)
                return;
            UserElement thing = MyStaticElements[cb.Name];
            if (thing.OldValue == null)
                thing.OldValue = cb.Text;
            MyChangeFunct(thing.GetVariableNames, thing.OldValue, cb.Value.ToString());
        }
        #endregion
        #region ComboBox
        /// <summary>
        /// Data is one-based: 1 selects the first item. The value is clamped to 1..Count, so with
        /// three items, 0 selects index 0 and 7 selects index 2. An empty list makes the item
        /// lookup throw, and the catch leaves the combo untouched.
        /// </summary>
        internal void SetComboBoxInt(UserElement me, KavSet NewData, bool UpdateOnly)
        {
            KavElement work;
            if (NewData.TryGetValue(me.VariableNames.First(), out work))
            {
                try
                {
                    int index = work.Int32;
                    ComboBox combo = (ComboBox)me.Controls.First();
                    int Min = 1;
                    int Max = combo.Items.Count;

                    if (index > Max)
                        index = Max;
                    else if (index < Min)
                        index = Min;
                    if (!UpdateOnly)
                        me.OldValue = combo.Items[index-1].ToString();
                    combo.SelectedIndex = index - 1;
                    MyChangeFunct(me.GetVariableNames, me.OldValue, combo.Text);
                }
                catch { }
            }
        }

        /// <summary>
        /// With no selection, 0 is sent only on FetchAll; otherwise the one-based position is
        /// written when the Text differs from the baseline item text.
        /// </summary>
        internal void GetComboBoxInt(UserElement me, KavSet data, bool FetchAll)
        {
            ComboBox control = (ComboBox)me.Controls.First();
            if (control.SelectedIndex == -1)
            {
                if (FetchAll) // Only when fetching current configuration
                    data.Set(me.VariableNames.First(), 0);  // None
                return;
            }
            if (FetchAll ? true : me.OldValue == null ? false : me.OldValue != control.Text)
                data.Set(me.VariableNames.First(), control.SelectedIndex+1);
        }

        /// <summary>
        /// Zero-based over the whole item list; an empty list passes -1 as the maximum.
        /// </summary>
        internal void SetComboBox(UserElement me, KavSet NewData, bool UpdateOnly)
        {
            SetComboBox(me, NewData, UpdateOnly, 0, (me.Controls.First() as ComboBox).Items.Count-1);
        }
        /// <summary>
        /// Example: bounds 0 and 4 with data 9 select index 4, and data -2 selects 0. OldValue
        /// stores the item's text, which GetComboBox compares with the combo's Text.
        /// </summary>
        internal void SetComboBox(UserElement me, KavSet NewData, bool UpdateOnly, int MinValue, int MaxValue)
        {
            KavElement work;
            if (NewData.TryGetValue(me.VariableNames.First(), out work))
            {
                try
                {
                    int index = work.Int32;
                    if (index > MaxValue)
                        index = MaxValue;
                    else if (index < MinValue)
                        index = MinValue;
                    ComboBox combo = (ComboBox)me.Controls.First();
                    if (!UpdateOnly)
                        me.OldValue = combo.Items[index].ToString();
                    combo.SelectedIndex = index;
                    MyChangeFunct(me.GetVariableNames, me.OldValue, combo.Text);
                }
                catch { }
            }
        }

        /// <summary>
        /// With no selection, FetchAll sends 0, the same number the first item sends.
        /// </summary>
        internal void GetComboBox(UserElement me, KavSet data, bool FetchAll)
        {
            ComboBox control = (ComboBox)me.Controls.First();
            if (control.SelectedIndex == -1)
            {
                if (FetchAll)
                    data.Set(me.VariableNames.First(), 0);
                return;
            }
            if (FetchAll ? true : me.OldValue == null ? false : me.OldValue != control.Text)
                data.Set(me.VariableNames.First(), control.SelectedIndex);
        }
        #endregion

        /// <summary>
        /// Unlike the other handlers, a sender whose Name is not a static key is ignored rather
        /// than throwing.
        /// </summary>
        internal virtual void cbSelectedIndexChanged(Object sender, EventArgs e)
        {
            ComboBox cb = (ComboBox)sender;
            if (MyStaticElements.Count == 0)
                return;
            if (!MyStaticElements.ContainsKey(cb.Name))
                return;
            UserElement thing = MyStaticElements[cb.Name];
            if (thing.OldValue == null)
                thing.OldValue = cb.Text;
            MyChangeFunct(thing.GetVariableNames, thing.OldValue, cb.Text);
        }

        /// <summary>
        /// True selects item 1 and false selects item 0, so the list needs at least two items;
        /// otherwise the lookup throws and the catch leaves the combo as it was.
        /// </summary>
        internal void SetComboBool(UserElement me, KavSet NewData, bool UpdateOnly)
        {
            KavElement work;
            if (NewData.TryGetValue(me.VariableNames.First(), out work))
            {
                try
                {
                    int index = work.Bool?1:0;
                    ComboBox combo = (ComboBox)me.Controls.First();
                    if (!UpdateOnly)
                        me.OldValue = combo.Items[index].ToString();
                    combo.SelectedIndex = index;
                    MyChangeFunct(me.GetVariableNames, me.OldValue, combo.Text);
                }
                catch { }
            }
        }

        /// <summary>
        /// Index 1 means true; index 0 or any later index means false.
        /// </summary>
        internal void GetComboBool(UserElement me, KavSet data, bool FetchAll)
        {
            ComboBox control = (ComboBox)me.Controls.First();
            if (control.SelectedIndex == -1)
            {
                if (FetchAll)
                    data.Set(me.VariableNames.First(), false);
                return;
            }
            if (FetchAll ? true : me.OldValue == null ? false : me.OldValue != control.Text)
                data.Set(me.VariableNames.First(), (control.SelectedIndex == 1));
        }
        #region  Log Combo Box
        /// <summary>
        /// OldValue comes from the combo's GetString for the data value, and GetLogComboBox later
        /// compares it with the combo's Text.
        /// </summary>
        internal virtual void SetLogComboBox(UserElement me, KavSet NewData, bool UpdateOnly)
        {
            KavElement work;
            if (NewData.TryGetValue(me.VariableNames.First(), out work))
            {
                try
                {
                    int index = work.Int32;
                    LogComboBox combo = (LogComboBox)me.Controls.First();
                    if (!UpdateOnly)
                        me.OldValue = combo.GetString(index);
                    combo.Value = index;
                    MyChangeFunct(me.GetVariableNames, me.OldValue, combo.Text);
                }
                catch { }
            }
        }

        /// <summary>
        /// Sends Value when FetchAll is set or when the Text differs from the baseline string.
        /// </summary>
        internal virtual void GetLogComboBox(UserElement me, KavSet data, bool FetchAll)
        {
            LogComboBox control = (LogComboBox)me.Controls.First();
            if (FetchAll ? true : me.OldValue == null ? false : me.OldValue != control.Text)
                data.Set(me.VariableNames.First(), control.Value);
        }
        #endregion

        private void InitializeComponent()
        {
            this.Name = "UserTabControl";
        }
    }
}
