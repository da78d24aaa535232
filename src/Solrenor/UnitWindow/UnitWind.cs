/*
 * Edits one unit's configuration in a tabbed window, keeping two sets: currentConfig holds what
 * the unit last reported and newConfig holds the copy the tabs edit. The Load handler copies
 * currentConfig into newConfig, then InitialiseUnitSettings and InitialiseTabs build the tabs over
 * newConfig and subscribe their live values through the Dispatcher. Each edit reaches
 * ChildChanged, which records it in MyChanges and enables Store. Store collects the tab values,
 * diffs them against currentConfig, and then sends the changes to the unit, writes them to a file,
 * or lists them. Load reads a file into a ChangeWindow whose Accept runs SaveAccept, and Refresh
 * reloads everything from the unit and rebuilds the tabs.
 */
using ApplicationBranding;
using Comms;
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Windows.Forms;
using System.Drawing;
using KAV;
using System.Text;
using Solrenor.Windows;
using Solrenor.Config;
using ValvaVia;
using ExtensionMethods;

namespace Solrenor.UnitWindow
{
  internal partial class UnitWind : Form
  {
    
    
    /// <summary>
    /// Top-level tabs, including those whose CanShow was false (these keep Enabled false and get no
    /// page). InitialiseTabs disposes and replaces the whole list, and Dispose disposes whatever it
    /// holds.
    /// </summary>
    List<UserTabControl> AllTabControls = new List<UserTabControl>();
    /// <summary>
    /// Keys treated as static configuration: the three session keys added by
    /// InitialiseUnitSettings, plus every key a shown tab reports from GetStaticObjects. Loading a
    /// file keeps only these keys in some cases, and Save starts from them.
    /// </summary>
    HashSet<string> MyStaticValues = new HashSet<string>();
    /// <summary>
    /// Progress callback. It receives a running percentage-like count, and a value of 100 marks the
    /// end of an operation.
    /// </summary>
    public delegate void CallBack(int value);
    CallBack MyProgress;
    /// <summary>
    /// Kept in a field so that SaveAccept, which runs from the window's Accept button, can read the
    /// accepted changes and then close and dispose it.
    /// </summary>
    ChangeWindow MyChangeListViewer;
    /// <summary>
    /// Per-control change record fed by ChildChanged. Its Count drives the Store button,
    /// SetOfflineMode and ChangesPending.
    /// </summary>
    ChangeDetect MyChanges = new ChangeDetect();

    public Dispatcher MyDispatcher;
    public ObjectMetadata MyMetadata;

    System.Drawing.Icon icon;
    /// <summary>
    /// Set to true after a successful file write and back to false by the next new change in
    /// ChildChanged. Together with MyChanges it decides ChangesPending.
    /// </summary>
    private bool changesSaved = false;
    /// <summary>
    /// Configuration last read from the unit, or passed to the constructor. Diffs for Store and
    /// Load are taken against it, and password fields are read from it.
    /// </summary>
    private KavSet currentConfig = null;
    /// <summary>
    /// Working copy edited by the tabs. Every tab gets this same instance in InitialiseTabs.
    /// </summary>
    private KavSet newConfig = new KavSet();
    /// <summary>
    /// Raised around bulk writes into newConfig so that config_value_changed ignores them.
    /// </summary>
    private bool ignoreChanges = false;
    /// <summary>
    /// Created on the first InitialiseUnitSettings with the satellite count, then shared with the
    /// GPS tab, with printing and with CanClose.
    /// </summary>
    private GPSDataLogger gpsDataLogger = null;
    internal ValvaVia.HelpDictionary.HelpAccessor help = new ValvaVia.HelpDictionary.HelpAccessor(Program.MyHelpDict);
    /// <summary>
    /// Changed only through SetOfflineMode, which compares against it to decide whether the toolbar
    /// needs updating.
    /// </summary>
    private bool MyOfflineMode;
    /// <summary>
    /// Set when PostStoreProcessing asks the unit to restart. The next matching ConnectionMade
    /// clears it and runs a refresh.
    /// </summary>
    private bool requireRefresh = false;
    /// <summary>
    /// Last user name seen. Dispatcher_ConnectionMade compares the session's user against it to
    /// decide between a full refresh and a merge.
    /// </summary>
    private string username;
    /// <summary>
    /// Filled, together with taiUTCOffset, by Helpers.LeapSeconds in the constructor.
    /// BuildGeneralList writes both into saved files when online.
    /// </summary>
    public DateTime timeAtClock;
    public int taiUTCOffset = 35;
    /// <summary>
    /// Set by CanClose once the user confirms the exit, so that UnitWind_Closing does not ask a
    /// second time.
    /// </summary>
    private bool closeAccept = false;

    /// <summary>
    /// Separate from the requireRefresh field. Both refresh paths set it to false after permissions
    /// update successfully.
    /// </summary>
    public bool RequireRefresh
    {
      get;
      set;
    }

    //Constructor
    public UnitWind(Dispatcher dispatcher, KavSet data, CallBack callback)
    {
            // Only stored here. newConfig stays empty until UnitWindowLoad copies this set into
            // it.
            currentConfig = data;

            // LeapSeconds returns the offset, which replaces the initial 35, and also sets
            // timeAtClock. This happens only once, when the window is built.
            taiUTCOffset = Helpers.LeapSeconds(DateTime.Now, out timeAtClock);

      MyProgress = callback;
      MyDispatcher = dispatcher;
      // Without a dispatcher the window works offline on its own copy of the program-wide
      // metadata. With one, it shares the dispatcher's metadata.
      if (MyDispatcher != null)
      {
        MyMetadata = MyDispatcher.Metadata;
      }
      else
      {
                MyMetadata = new ObjectMetadata(Program.MyMetadata);
      }
      // Adds extra objects to the metadata before any control or tab is created.
      MyMetadata.AddFakeObjects();
      InitializeComponent();
    }

    /// <summary>
    /// Builds a short label as model[name]. The name is system.unitname unless that is missing,
    /// empty or "TNC01"; in that case the serial is used, with host.serial_number taking priority
    /// over system.serial_number. Example: model "M", unitname "TNC01", host serial "123" gives
    /// "M[123]". A serial of "*****" gives just "M". With no model but a name present, the result
    /// is "[name]", because a null value formats as empty.
    /// </summary>
    public static string UnitIdentifier(KavSet data)
    {
      KavElement ke;
      string serial = null;
      string unitname = null;
      string model = null;

      if (data.TryGetValue("host.serial_number", out ke))
      {
        serial = ke.String;
      }
      else if (data.TryGetValue("system.serial_number", out ke))
      {
        serial = ke.String;
      }
      if (data.TryGetValue("system.unitname", out ke))
      {
        unitname = ke.String;
      }
      if (data.TryGetValue("system.model", out ke))
      {
        model = ke.String;
      }

      // "TNC01" is handled the same way as a missing name, so the serial takes its place.
      if (unitname == null || unitname.Length == 0 || unitname == "TNC01")
      {
        unitname = serial;
        if (unitname == "*****")
        {
          unitname = null;
        }
      }
      if (unitname != null && unitname.Length > 0)
      {
        return string.Format("{0}[{1}]", model, unitname);
      }
      return model;
    }

    private void UpdateWindowTitle(KavSet data)
    {
      // "???" marks fields that are missing from data, and the final test compares against this
      // marker.
      string descr = "???";
      string name = "???";
      string serial = "???";
      string host_serial = "???";
      string username = "???";

      bool insecure = true;

      // Protocol version 1 counts as legacy, and legacy is the default for insecure unless
      // system.security_policy.insecure is present.
      bool legacy = false;
      KavElement ke;
      if (data.TryGetValue("system.protocol_version", out ke))
      {
        legacy = (ke.Int32 == 1);
      }

      if (data.TryGetValue("host.serial_number", out ke))
      {
        host_serial = ke.String;
      }
      if (data.TryGetValue("system.serial_number", out ke))
      {
        serial = data["system.serial_number"].String;
      }

      if (data.TryGetValue("system.unitname", out ke))
      {
        name = data["system.unitname"].String;
      }
      if (data.TryGetValue("snmp.sysDescr", out ke))
      {
        descr = data["snmp.sysDescr"].String;
      }
      if (data.TryGetValue("user.own.name", out ke))
      {
        username = data["user.own.name"].String;
      }

      insecure = legacy;
      if (data.TryGetValue("system.security_policy.insecure", out ke))
      {
        insecure = data["system.security_policy.insecure"].Bool;
      }

      //backwards comapt
      if (name.Trim().Length == 0 && descr != null)
      {
        // When the unit name is blank, a name is derived from the device part of the SNMP
        // description, with underscores turned into hyphens.
        name = new ClockConnectionInfo.NewVersionBreakdown(descr).device.ToString().Replace("_", "-");
      }

      // Remembered so that a reconnection under a different user can be detected.
      this.username = username;

      // The user is named in the title only when a user name was read and the unit is not
      // insecure. Otherwise the title shows only the connection. In both forms the host serial is
      // preferred to the system serial.
      if (username != "???" && !insecure)
      {
        // A user is logged in and the unit is in secure mode.
        this.Text = string.Format("{0} Config {1} - User {2} Editing {3} (S.N. {4}).", ApplicationBranding.Branding.Name, Application.ProductVersion, username, name, host_serial == "???" ? serial : host_serial);
      }
      else
      {
        this.Text = string.Format("{0} Config {1} - Connected to {2} (S.N. {3}).", ApplicationBranding.Branding.Name, Application.ProductVersion, name, host_serial == "???" ? serial : host_serial);
      }
    }

    //Create all Tab Pages
    private int InitialiseTabs(CallBack progress = null, int percentDone = 0)
    {
      SuspendLayout();
      // Page removal comes before the old controls are disposed, so no page still hosts a disposed
      // tab.
      tcConfig.Controls.Clear();
      if (MyDispatcher != null)
      {
        // Drops this window's dispatcher subscriptions, so the old tabs' OnDynamicValue handlers
        // receive no more updates once they are disposed.
        MyDispatcher.RemoveSubscriptions(this);
      }
      if (AllTabControls != null)
      {
        foreach (var tab in AllTabControls)
        {
          tab.Dispose();
        }
        AllTabControls.Clear();
      }
      GC.Collect();
      if (MyDispatcher != null)
      {
        MyDispatcher.RemoveSubscriptions(this);
      }

      AllTabControls = new List<UserTabControl>();
      // All tabs share newConfig and the ChildChanged callback. The order added here is the page
      // order.
      AllTabControls.Add(new TimeTab("Clock", newConfig, ChildChanged));
      if (progress != null)
      {
        progress(++percentDone);
      }
      AllTabControls.Add(new PortsTab("I/O", newConfig, ChildChanged));
      if (progress != null)
      {
        progress(++percentDone);
      }
      AllTabControls.Add(new NetworkTab("Network", newConfig, ChildChanged));
      if (progress != null)
      {
        progress(++percentDone);
      }
      AllTabControls.Add(new BpaTab("BPA", newConfig, ChildChanged));
      if (progress != null)
      {
        progress(++percentDone);
      }
      AllTabControls.Add(new MaintenanceTab("Maintenance", newConfig, ChildChanged));
      if (progress != null)
      {
        progress(++percentDone);
      }
      AllTabControls.Add(new UserTab("User", newConfig, ChildChanged));
      if (progress != null)
      {
        progress(++percentDone);
      }
      AllTabControls.Add(new AccessTabView("Access Control", newConfig, ChildChanged));
      if (progress != null)
      {
        progress(++percentDone);
      }
      // Without WPF (Mono) the GPS tab's signal bars cannot load, and only that tab is left out.
      try { AllTabControls.Add(new GpsTab("GPS", newConfig, gpsDataLogger, ChildChanged)); } catch (TypeLoadException) { }
      if (progress != null)
      {
        progress(++percentDone);
      }
      
      //IF YOU NEED TO ADD OR AMEND A TAB, DO THAT IN THE FUNCTION ABOVE TO MAINTAIN THE PROGRESS BAR.
      Rectangle newsize = tcConfig.DisplayRectangle;
      foreach (var tabControl in AllTabControls)
      {
        // Setup runs before CanShow is asked, then the current offline state is applied to each
        // tab.
        tabControl.Setup();
        tabControl.Size = new Size(newsize.Width, newsize.Height);
        tabControl.SetOfflineMode(MyOfflineMode);
        if (progress != null)
        {
          progress(++percentDone);
        }

        // A tab that cannot be shown stays in AllTabControls with Enabled false. Load, Store and
        // Save test Enabled to skip it.
        if (tabControl.CanShow())
        {
          tabControl.Enabled = true;
          TabPage tabPage = new TabPage(tabControl.PanelName);
          tabPage.Controls.Add(tabControl);
          tabControl.BaseTabPage = tabPage;
          this.tcConfig.Controls.Add(tabPage);

          // Merges this tab's static keys into MyStaticValues, which InitialiseUnitSettings has
          // just reset.
          foreach (var item in tabControl.GetStaticObjects())
          {
            if (!MyStaticValues.Contains(item))
            {
              MyStaticValues.Add(item);
            }
          }

          // Live values are subscribed only when there is a dispatcher. The tab's OnDynamicValue
          // is the handler for both rates, grouped under the tab's name.
          if (MyDispatcher != null)
          {
            var dynamicObjs = tabControl.GetDynamicObjects();
            if (dynamicObjs != null && dynamicObjs.Count > 0)
            {
              string tabName = tabControl.PanelName;
              List<string> fastSubs = new List<string>();
              List<string> slowSubs = new List<string>();
              var action = new EventHandler<NotificationEventArgs>(tabControl.OnDynamicValue);
              foreach (var obj in dynamicObjs)
              {
                // This marker entry is never subscribed.
                if (obj.name == "special.callback_only")
                {
                  continue;
                }
                // Only entries marked Slow go to the slow group. Every other poll speed is polled
                // fast.
                if (obj.pollSpeed == UserElement.pollSpeed.Slow)
                {
                  slowSubs.Add(obj.name);
                }
                else
                {
                  fastSubs.Add(obj.name);
                }
              }

              if (slowSubs.Count > 0)
              {
                MyDispatcher.AddSubscription(this, tabName, Subscription.Rate.SLOW, action, slowSubs.ToArray());
              }
              if (fastSubs.Count > 0)
              {
                MyDispatcher.AddSubscription(this, tabName, Subscription.Rate.FAST, action, fastSubs.ToArray());
              }
              // The poll group is enabled whenever the tab listed any dynamic object, even if all
              // of them were the callback-only marker.
              MyDispatcher.EnablePollGroup(this, tabName);
            }
          }
          if (progress != null)
          {
            progress(++percentDone);
          }
        }
        else
        {
          tabControl.Enabled = false;
        }

        if (progress != null)
        {
          progress(++percentDone);
        }
      }

      // check for maintinence readwriteonly
      if (tcConfig.TabCount == 1)
      {
        // When only one page is shown and the Clock tab's gbTime group is hidden, the file and
        // refresh buttons are disabled and the Clock tab's tlpNoAccess panel is shown in its
        // place.
        var time = AllTabControls.Find(tab => tab.PanelName == "Clock");
        if (time != null)
        {
          var labelsx = time.Controls.Find("gbTime", false);
          if (labelsx != null && !labelsx.First().Visible)
          {
            pbRefresh.Enabled = false;
            pbSave.Enabled = false;
            pbLoad.Enabled = false;
            pbPrint.Enabled = false;

            var errorLabelx = time.Controls.Find("tlpNoAccess", false);
            if (errorLabelx != null)
            {
              errorLabelx.First().Enabled = true;
              errorLabelx.First().Visible = true;
            }
          }
        }
      }

      ResumeLayout();

      return percentDone;
    }
    /// <summary>
    /// Depth-first search over a tab and its MySubTabs. A tab is returned when it is of type T and
    /// either name is null or name equals its control Name. The starting tab comes before its
    /// descendants.
    /// </summary>
    private List<T> FindTabs<T>(UserTabControl bse, string name) where T : UserTabControl
    {
      var ret = new List<T>();
      if (bse is T)
      {
        if (name == null || name == bse.Name)
        {
          ret.Add(bse as T);
        }
      }

      foreach (var sub in bse.MySubTabs)
      {
        var matches = FindTabs<T>(sub, name);
        if (matches != null)
        {
          ret.AddRange(matches);
        }
      }

      return ret;
    }

    /// <summary>
    /// Searches every top-level tab, hidden ones included, and concatenates the matches in list
    /// order.
    /// </summary>
    internal List<T> FindTabs<T>(string name) where T : UserTabControl
    {
      var ret = new List<T>();
      foreach (var tab in AllTabControls)
      {
        var matches = FindTabs<T>(tab, name);
        if (matches != null)
        {
          ret.AddRange(matches);
        }
      }

      return ret;
    }

    //called by creation of window and when new connection made
    private int InitialiseUnitSettings(CallBack progress = null, int percentDone = 0)
    {
      UpdateWindowTitle(currentConfig);

      if (progress != null)
      {
        percentDone += 5;
        progress(percentDone);
      }

      //Update Change Password Button
      if (currentConfig.MaximumAccess("user.own.auth_key_change", "rcm.security.password.new") == KavElement.AccessType.ReadWrite)
      {
        pbPassword.Enabled = true;
      }
      else
      {
        pbPassword.Enabled = false;
      }

      // 14 is the satellite count used when newConfig has no MaxSats. Any larger count switches
      // the help text from GPS to GNSS, for example a MaxSats of 32.
      int maxSat = 14;
      if (newConfig.ContainsKey("MaxSats"))
      {
        maxSat = newConfig["MaxSats"].Int32;
      }

      if (maxSat > 14)
      {
        help.Set("SatSystem", "GNSS");
      }
      else
      {
        help.Set("SatSystem", "GPS");
      }

      // The logger is built once and reset only when the channel count changes. This keeps
      // collected data across refreshes that report the same count.
      if (gpsDataLogger == null)
      {
        gpsDataLogger = new GPSDataLogger(maxSat);
      }
      else if (maxSat != gpsDataLogger.channelInfo.Length)
      {
        gpsDataLogger.reset(maxSat);
      }

      // Static Tags
      MyStaticValues.Clear();
      MyStaticValues.Add("config.supervisor_mode");
      MyStaticValues.Add("user.own.supervisor");
      MyStaticValues.Add("user.own.name");

      lSupervisor.Visible = (CheckIsSupervisor() == IS_SUPER.SuperEnabled);
      return percentDone;
    }

    /// <summary>
    /// Form Load handler, so it runs once after the constructor. It applies branding and help text,
    /// fills newConfig, decides the offline state, builds the settings and tabs, hooks the
    /// connection events and pushes values into the enabled tabs. Progress starts at 5, then
    /// follows the counts returned by the two initialisers, plus one per tab, and ends at 100.
    /// </summary>
    private void UnitWindowLoad(object sender, EventArgs e)
    {
      int percent_done = 0;
      if (MyProgress != null)
      {
        percent_done += 5;
        MyProgress(percent_done);
      }

      if (Program.MyHelpDict != null)
      {
        foreach (ToolStripItem item in pbToolbar.Items)
        {
          // Help entries for toolbar items are looked up as "Toolbar=" followed by the item's
          // Name, and only a found entry replaces the designer tooltip.
          string ident = string.Format("Toolbar={0}", item.Name);
          var helpText = help.GetHelpForControl(ident);
          if (helpText != null)
          {
            item.ToolTipText = helpText;
          }
        }
      }

      // The branding image list is read by position, and positions 0 to 6 must follow this button
      // order.
      Image btnRefreshclock = ApplicationBranding.Branding.ButtonImages[0];
      Image btnStoretoclock = ApplicationBranding.Branding.ButtonImages[1];
      Image btnLoadfromafile = ApplicationBranding.Branding.ButtonImages[2];
      Image btnSavetoafile = ApplicationBranding.Branding.ButtonImages[3];
      Image btnChangepassword = ApplicationBranding.Branding.ButtonImages[4];
      Image btnPrint = ApplicationBranding.Branding.ButtonImages[5];
      Image btnAbout = ApplicationBranding.Branding.ButtonImages[6];

      icon = ApplicationBranding.Branding.WindowIcon;
      if (icon != null)
      {
        Icon = icon;
      }

      this.pbRefresh.Image = btnRefreshclock;
      this.pbStore.Image = btnStoretoclock;
      this.pbSave.Image = btnSavetoafile;
      this.pbLoad.Image = btnLoadfromafile;
      this.pbPassword.Image = btnChangepassword;
      this.pbPrint.Image = btnPrint;
      this.pbAbout.Image = btnAbout;
      this.logo.BackgroundImage = ApplicationBranding.Branding.Logo;

      //fetch data from connected device
      newConfig.Set(currentConfig, false);
      // The handler is attached after the initial copy, so that copy is not reported as a change.
      newConfig.ValueChanged += config_value_changed;

      // MyOfflineMode starts false, so this call flips it. The tabs built next read it through
      // InitialiseTabs.
      if (MyDispatcher == null || !MyDispatcher.Online)
      {
        SetOfflineMode(true);
      }

      percent_done = InitialiseUnitSettings(MyProgress, percent_done);
      percent_done = InitialiseTabs(MyProgress, percent_done);

      if (MyDispatcher != null)
      {
        MyDispatcher.Associate(this);
        // Removing the handlers before adding them leaves exactly one subscription of each, even
        // if they were attached before.
        MyDispatcher.ConnectionMade -= Dispatcher_ConnectionMade;
        MyDispatcher.ConnectionLost -= Dispatcher_ConnectionLost;

        MyDispatcher.ConnectionMade += Dispatcher_ConnectionMade;
        MyDispatcher.ConnectionLost += Dispatcher_ConnectionLost;
      }

      // When no tab was enabled, the user is told, progress is completed and the window closes
      // through this class's Close, which also detaches the dispatcher.
      if(AllTabControls.Where(x => x.Enabled).Count() == 0)
      {
        CommonForms.frmSimpleMessage.Show(SystemIcons.Exclamation, "Error", "No settings are accessible to this user.", "Ok");
        if (MyProgress != null)
        {
          MyProgress(100);
        }
        Close();
        return;
      }

      foreach (var tab in AllTabControls)
      {
        if (tab.Enabled)
        {
          // Dynamic values go in first, then static values, and only for tabs that were given a
          // page.
          tab.SetDynamicValues(newConfig);
          tab.SetStaticValues(newConfig, false);
        }
        if (MyProgress != null)
        {
          MyProgress(++percent_done);
        }
      }

      if (MyProgress != null)
      {
        MyProgress(100);
      }
    }

    /// <summary>
    /// Updates the offline label and buttons only when the state actually changes, but always
    /// forwards the state to every tab. Going offline disables Refresh and Password and keeps Store
    /// enabled only if it already was and supervision is SuperEnabled. Going online re-enables both
    /// and enables Store exactly when MyChanges is non-empty.
    /// </summary>
    private void SetOfflineMode(bool offline)
    {
      if (offline != MyOfflineMode)
      {
        if (offline)
        {
          lOffline.Visible = true;
          pbRefresh.Enabled = false;
          pbPassword.Enabled = false;
          pbStore.Enabled = pbStore.Enabled && CheckIsSupervisor() == IS_SUPER.SuperEnabled;
        }
        else
        {
          lOffline.Visible = false;
          pbRefresh.Enabled = true;
          pbPassword.Enabled = true;
          pbStore.Enabled = (MyChanges.Count != 0);
        }
        MyOfflineMode = offline;
      }
      foreach (var tab in AllTabControls)
      {
        tab.SetOfflineMode(offline);
      }
    }

    private void Dispatcher_ConnectionLost(object sender, ConnectionLostEventArgs args)
    {
      // BeginInvoke queues the update on the form's thread without blocking the dispatcher's
      // caller.
      BeginInvoke((MethodInvoker)(() =>
      {
        //update offline settings and gui status
        SetOfflineMode(true);
      }));
    }

    private void Dispatcher_ConnectionMade(object sender, ConnectionMadeEventArgs args)
    {
      // The session objects are read before switching to the form's thread, and the marshalled
      // code only uses the filled set.
      Dispatcher dispatcher = sender as Dispatcher;
      if (dispatcher != null)
      {
        KavSet sessionInfo = new KavSet();
        dispatcher.UpdateSessionObjects(sessionInfo);
        BeginInvoke((MethodInvoker)(() =>
        {
          // A different user means a new login, so the window goes online and performs a full
          // refresh, which can prompt about pending changes. The same user only merges the session
          // values into both sets.
          if (sessionInfo["user.own.name"].String != username)
          {
            username = sessionInfo["user.own.name"].String;
            SetOfflineMode(false);
            pbRefresh_Click(sender, args);
            return;
          }
          else
          {
            //ignore connection made while the supervisor is setting pending changes.
            //update settings once supervisor has stored
            currentConfig.Set(sessionInfo, false);
            // The merge into newConfig is flagged as ignored, so it is not treated as an edit.
            ignoreChanges = true;
            newConfig.Set(sessionInfo, false);
            ignoreChanges = false;
            SetOfflineMode(false);
            // A refresh postponed by PostStoreProcessing after a restart request runs here, once
            // the unit is reachable again.
            if (requireRefresh)
            {
              requireRefresh = false;
              pbRefresh_Click(sender, new EventArgs());
            }
          }
        }));
      }
    }

    private void config_value_changed(object sender, KavSetChangeEventArgs e)
    {
      // Bulk writes wrapped in ignoreChanges skip the difference computation.
      if (!ignoreChanges)
      {
        currentConfig.Difference(newConfig);
      }
    }

    /// <summary>
    /// Reloads from the unit without asking about pending changes, and does nothing when andUpdate
    /// is false. It updates permissions, then fetches all values and the login banner into res,
    /// then sets the session timeout. On the form's thread it replaces currentConfig, refills
    /// newConfig, rebuilds the tabs and repopulates the shown ones. Any failure reports through the
    /// progress dialog instead of closing it.
    /// </summary>
    public void refresh_settings(bool andUpdate)
    {
      if (!andUpdate)
      {
        return;
      }
            tcConfig.Focus();
            if (MyDispatcher != null)
            {
                KavSet res = new KavSet();
                // The progress dialog shown below stays modal while the chained tasks run
                // elsewhere. Invoke relies on that dialog's message loop to reach the form's
                // thread.
                using(var store = new CommsActionInProgress(MyDispatcher, "Refresh", "Refresh Settings"))
                {
                    MyDispatcher.UpdatePermissions().ContinueWith(perms_res =>
                    {
                        if (perms_res.Result == Result.SUCCESS)
                        {
                            RequireRefresh = false;
                            MyDispatcher.GetAll(res).ContinueWith(get_res =>
                            {
                                if (get_res.Result != Result.SUCCESS)
                                {
                                    store.Result("Refresh Settings: Failed.");
                                    return;
                                }
                                //get banner
                                if (currentConfig.ContainsKey("system.login_banner"))
                                {
                                    // The banner is fetched separately, and only when the previous
                                    // configuration already had that key.
                                    var b = new KavSet(new string[] { "system.login_banner" });
                                    if (MyDispatcher.Get(b).Result == Result.SUCCESS)
                                    {
                                        res.Set(b, false);
                                    }
                                }
                                // The timeout is 0 on an insecure connection, otherwise
                                // session_timeout seconds times 1000. For example, 300 gives
                                // 300000. It is read from currentConfig, which at this point still
                                // holds the previous configuration.
                                if (MyDispatcher.ConnectionInfo.Insecure)
                                {
                                    MyDispatcher.SetTimeout(this, 0);
                                }
                                else if (currentConfig.TryGetValue("user.own.session_timeout", out KavElement timeout))
                                {
                                    MyDispatcher.SetTimeout(this, timeout.Int32 * 1000);
                                }

                                this.Invoke((MethodInvoker)(() =>
                                {
                                    if (res != null)
                                    {
                                        currentConfig = res;

                                        if (andUpdate)
                                        {
                                            ignoreChanges = true;
                                            newConfig.Clear();
                                            newConfig.Set(currentConfig, false);
                                            ignoreChanges = false;

                                            // Called without a callback, so the rebuild reports no
                                            // progress.
                                            InitialiseUnitSettings();
                                            InitialiseTabs();

                                            // Under the modal dialog below a tab's Enabled reads false (Mono).
                                            foreach (var tab in AllTabControls)
                                            {
                                                if (tab.CanShow())
                                                {
                                                    tab.SetDynamicValues(newConfig);
                                                    tab.SetStaticValues(newConfig, false);
                                                }
                                            }
                                        }
                                        store.Close();
                                    }
                                    else
                                    {
                                        store.Result("Refresh Settings: Failed.");
                                    }
                                }));
                            });
                        }
                        else
                        {
                            store.Result("Refresh Settings: Failed.");
                        }
                    });
                    store.ShowDialog(this);
                }
            }
        }

        /// <summary>
        /// Reloads everything from the unit after asking for confirmation when ChangesPending is
        /// true, and does nothing without a dispatcher. The chain is the same as in
        /// refresh_settings: permissions, then GetAll, then the banner, then the timeout, then a
        /// rebuild on the form's thread. Failures are reported in the progress dialog. It is also
        /// called after a user change on reconnect and after a proxy store from a loaded file.
        /// </summary>
        private void pbRefresh_Click(object sender, EventArgs e)
    {
            tcConfig.Focus();
            //get data from device
            StringBuilder sb;
            if (MyDispatcher != null)
            {
                //check if unsaved or stored data, warn dialog for unsaved change message
                if (ChangesPending)
                {
                    sb = new StringBuilder();
                    sb.Append("Your changes have neither been stored nor saved.");
                    sb.Append(Environment.NewLine);
                    sb.Append("Are you sure you want to refresh?");
                    DialogResult result = MessageBoxEx.Show(this, sb.ToString(), "Caution", MessageBoxButtons.YesNo, MessageBoxIcon.Warning);
                    if (result != DialogResult.Yes)
                    {
                        return;
                    }
                }

                // The fetch continuation fills this set, and the Invoke block then makes it the
                // new currentConfig.
                KavSet res = new KavSet();
                using (var store = new CommsActionInProgress(MyDispatcher, "Refresh", "Refresh Settings"))
                {
                    MyDispatcher.UpdatePermissions().ContinueWith( perms_res =>
                    {
                        if (perms_res.Result == Result.SUCCESS)
                        {
                            RequireRefresh = false;
                            MyDispatcher.GetAll(res).ContinueWith(get_res =>
                            {
                                if (get_res.Result != Result.SUCCESS)
                                {
                                    store.Result("Refresh Settings: Failed.");
                                    return;
                                }
                                if (currentConfig.ContainsKey("system.login_banner"))
                                {
                                    //get banner
                                    var b = new KavSet(new string[] { "system.login_banner" });
                                    if (MyDispatcher.Get(b).Result == Result.SUCCESS)
                                    {
                                        res.Set(b, false);
                                    }
                                }

                                if (MyDispatcher.ConnectionInfo.Insecure)
                                {
                                    MyDispatcher.SetTimeout(this, 0);
                                }
                                else if (currentConfig.TryGetValue("user.own.session_timeout", out KavElement timeout))
                                {
                                    MyDispatcher.SetTimeout(this, timeout.Int32 * 1000);
                                }

                                // Invoke runs the rebuild on the UI thread, while the dialog shown
                                // below stays modal until Close or Result. Mono disables this window
                                // meanwhile, so each tab's Enabled reads false: CanShow, which set it,
                                // picks the tabs.
                                this.Invoke((MethodInvoker)(() =>
                                {
                                    if (res != null)
                                    {
                                        currentConfig = res;

                                        ignoreChanges = true;
                                        newConfig.Clear();
                                        newConfig.Set(currentConfig, false);
                                        ignoreChanges = false;

                                        InitialiseUnitSettings();
                                        InitialiseTabs();

                                        foreach (var tab in AllTabControls)
                                        {
                                            if (tab.CanShow())
                                            {
                                                tab.SetDynamicValues(newConfig);
                                                tab.SetStaticValues(newConfig, false);
                                            }
                                        }
                                        store.Close();
                                    }
                                    else
                                    {
                                        store.Result("Refresh Settings: Failed.");
                                    }
                                }));
                            });
                        }
                        else
                        {
                            store.Result("Refresh Settings: Failed.");
                        }
                    });
                     // Blocks until the continuation closes the dialog or the user dismisses a
                     // failure. The using block then disposes it.
                     store.ShowDialog(this);
                }
            }
        }

    /// <summary>
    /// True for the administrator's plaintext passwords and for key-change values, for example
    /// "user.admin.auth_password.3" or "user.admin.priv_key_change.1". It is false for "user.own."
    /// keys. AgeConfig uses the same four prefixes in its own lambda.
    /// </summary>
    public bool IsPasswordKey(string x)
    {

      return
          x.StartsWith("user.admin.auth_password.")
          || x.StartsWith("user.admin.priv_password.")
          || x.StartsWith("user.admin.priv_key_change.")
          || x.StartsWith("user.admin.auth_key_change.");
    }

    /// <summary>
    /// Collects edits and stores them. Each enabled tab writes its values into newConfig, with
    /// progress rising by 2 per tab. The difference from currentConfig is then taken. The result
    /// goes either to a change list, to a signed file under supervision, or to the unit after a
    /// confirmation. Only an OK answer continues past the dialogs, and every other path ends
    /// progress at 100.
    /// </summary>
    private void pbStore_Click(object sender, EventArgs e)
    {
            tcConfig.Focus();
      int percentDone = 0;
      if (MyProgress != null)
      {
        MyProgress(percentDone);
      }

      // Tab writes are bulk updates, so they are kept from triggering config_value_changed.
      ignoreChanges = true;
      foreach (var tab in AllTabControls)
      {
        if (tab.Enabled)
        {
          if (MyProgress != null)
          {
            percentDone += 2;
            MyProgress(percentDone);
          }
          tab.GetStaticValues(newConfig, true);
        }
      }
      ignoreChanges = false;

      var changes = currentConfig.Difference(newConfig);
      // Item1 of the difference is merged into Item3, and Item3 is the set used for the rest of
      // the method.
      changes.Item3.Set(changes.Item1, false);
      // A read-write must-change-password flag that is true joins the changes when an admin change
      // key ends with the flag's last segment, which is the user index. Example:
      // "user.must_change_password.2" goes with "user.admin.auth_password.2".
      foreach (var change_element in from x in newConfig
                                     where x.Key.StartsWith("user.must_change_password.") && x.Value.Bool && x.Value.Access == KavElement.AccessType.ReadWrite
                                     select x)
      {
        if (changes.Item3.Where(y => y.Key.StartsWith("user.admin.")
                                  && y.Key.EndsWith(change_element.Key.Split('.').Last())
                                  ).Count() > 0)
        {
          changes.Item3.Set(change_element.Key, change_element.Value);
        }
      }

      //Change Window
      if (MyOfflineMode && CheckIsSupervisor() != IS_SUPER.SuperEnabled || (ModifierKeys & Keys.Control) != 0)
      {
        MyChangeListViewer = new ChangeWindow();
        MyChangeListViewer.ShowChanges(currentConfig, MyMetadata, changes.Item3, (ModifierKeys & Keys.Alt) != 0);
        if (MyProgress != null)
        {
          MyProgress(100);
        }
        MyChangeListViewer.ShowDialog();
        return;
      }

      // The indexer assumes system.protocol_version is present. Version 1 selects the password
      // handling for units with rcm.security settings.
      bool is_rcm = currentConfig["system.protocol_version"].Int32 == 1;
      bool super_enabled = false;
      DialogResult answer;
      // SuperEnabled means supervision is on and the current user is not the supervisor. Changes
      // then go to a file for verification instead of to the unit.
      if (CheckIsSupervisor() == IS_SUPER.SuperEnabled)
      {
        answer = MessageBoxEx.Show(this, "Supervisor mode enabled.\r\nYou will need to send the changes to the supervisor for verification!", "attention", MessageBoxButtons.OKCancel, MessageBoxIcon.Warning);
        super_enabled = true;
      }
      else if (MyDispatcher == null)
      {
        answer = MessageBoxEx.Show(this, "Not currently connected, Ubable to store changes to clock.", "warning", MessageBoxButtons.OK, MessageBoxIcon.Warning);
        // Without a connection the warning's answer is replaced by Cancel, so nothing is stored.
        answer = DialogResult.Cancel;
      }
      else
      {
        answer = MessageBoxEx.Show(this, "Are you sure you want to store the configuration to the unit?", "caution", MessageBoxButtons.OKCancel, MessageBoxIcon.Warning);
        if (is_rcm)
        {
          // A plain legacy unit has no security options, so no password.
          bool password_enabled = currentConfig.TryGetValue("rcm.security.enable", out KavElement security) && security.Bool;
          if (password_enabled)
          {
            //see if password changed trigger
            ConfigPassword pw = new ConfigPassword();
            answer = pw.ShowDialog();
            if (answer != DialogResult.Cancel)
            {
              changes.Item3.Set("rcm.security.password.current", ClockConnectionRCM.string_to_byte_array(pw.Password, 20));
            }
          }
        }
      }

      if (answer == DialogResult.OK)
      {
        // Plaintext admin passwords are turned into key-change values before the changes are
        // written anywhere.
        PreStoreProcessing(changes.Item3);
        if (super_enabled)
        {
          //save to file
          SaveFileDialog saveFile = new SaveFileDialog();
          saveFile.InitialDirectory = Application.ExecutablePath.ToString();
          saveFile.Title = "Save Configuration...";

          /* - only plain text format!!!*/
          saveFile.Filter = "config files (*.xml)|*.xml";
          saveFile.CheckFileExists = false;

          if (saveFile.ShowDialog() == DialogResult.OK)
          {
            Stream outputFile = saveFile.OpenFile();

            // sign is true, so SaveObjects attaches proxy data from currentConfig. This is the
            // data pbLoad_Click later hands to SaveAccept for a proxy store.
            SaveObjects(changes.Item3, true, outputFile);

            outputFile.Close();
            changesSaved = true;
          }
          if (MyProgress != null)
          {
            MyProgress(100);
          }
        }
        else if (MyDispatcher != null)
        {
          //send to clock
          using (var store = new CommsActionInProgress(MyDispatcher))
          {
            // Polling is paused while the set is in flight, and the success branch resumes it.
            MyDispatcher.Paused = true;
            MyDispatcher.Set(changes.Item3).ContinueWith((res) =>
              {
                this.Invoke((MethodInvoker)(() =>
                {
                  if (res.Result == Result.SUCCESS)
                  {
                    if (MyProgress != null)
                    {
                      MyProgress(100);
                    }
                    store.Result("Changes Saved.");
                    store.Close();
                    // After a successful set, PostStoreProcessing handles any security change,
                    // refreshes the session values, ages the configuration and disables Store.
                    PostStoreProcessing(changes.Item3);

                    MyDispatcher.Paused = false;
                  }
                  else
                  {
                    store.Result("Unable to store settings to clock.");
                  }
                }));
              });
            store.ShowDialog(this);
          }
        }
      }
      else
      {
        if (MyProgress != null)
        {
          MyProgress(100);
        }
      }
    }

    /// <summary>
    /// Rewrites ChangeList in place. Each plaintext admin password whose key ends in an integer
    /// index becomes a key-change value, but only when that user's auth protocol in newConfig is
    /// not NONE. The password is localised with the unit's engine id and wrapped by
    /// GeneratePasswordChange using the current user's auth or priv secret. Example:
    /// "user.admin.priv_password.4" is removed and "user.admin.priv_key_change.4" is added. Any
    /// other password entry is left unchanged.
    /// </summary>
    private void PreStoreProcessing(KavSet ChangeList)
    {
      List<KeyValuePair<string, KavElement>> Passwords = new List<KeyValuePair<string, KavElement>>(from x in ChangeList
                                                     where x.Key.StartsWith("user.admin.auth_password.") || x.Key.StartsWith("user.admin.priv_password.")
                                                     select x);

      if (Passwords.Count() > 0)
      {
        // These three values are read with the indexer, so they must exist in currentConfig
        // whenever a password is in the list.
        byte[] engine_id = currentConfig["system.engine_id.auth"].ByteArray;
        byte[] auth_secret = currentConfig["user.own.auth_secret"].ByteArray;
        byte[] priv_secret = currentConfig["user.own.priv_secret"].ByteArray;

        foreach (var user_pass in Passwords)
        {

          int user_index;
          //localise the password
          if (int.TryParse(user_pass.Key.Split('.').Last(), out user_index))
          {
            var method = ObjectMetadata.OIDToAuthMethod(newConfig[string.Format("user.auth_protocol.{0}", user_index)].OID);
            if (method != AuthenticationMethod.NONE)
            {
              var localised_pass = ClockConnectionTNC.LocalisePassword(method, user_pass.Value.String, engine_id);
              byte[] signed = null;
              // Auth keys pass false and the auth secret. Priv keys pass true and the priv secret.
              if (user_pass.Key.Contains("auth"))
              {
                signed = ClockConnectionTNC.GeneratePasswordChange(false, method, auth_secret, localised_pass);
                //convert from auth_password+index to auth_key_change + index
                ChangeList.Remove(user_pass.Key);
                ChangeList.Set(string.Format("user.admin.auth_key_change.{0}", user_index), signed, MyMetadata);
              }
              else
              {
                signed = ClockConnectionTNC.GeneratePasswordChange(true, method, priv_secret, localised_pass);
                //convert from priv_password+index to priv_key_change + index
                ChangeList.Remove(user_pass.Key);
                ChangeList.Set(string.Format("user.admin.priv_key_change.{0}", user_index), signed, MyMetadata);
              }
            }
          }
        }
      }
      //if static dhcp enabled, than also send ip address even if no change currently.  This is a known bug so workaroudn for it here
      if (ChangeList.ContainsKey("ipv4.dhcp.enable") && !ChangeList["ipv4.dhcp.enable"].Bool)
      {
        if (!ChangeList.ContainsKey("ipv4.address"))
        {
          ChangeList.Set("ipv4.address", currentConfig["ipv4.address"], MyMetadata);
        }
      }
    }

    /// <summary>
    /// Applies a stored change set to both currentConfig and newConfig. Every admin password and
    /// key-change entry is then removed from both sets, so those values are not diffed, saved or
    /// resent later. Finally each enabled tab is redrawn from newConfig. The newConfig updates are
    /// wrapped in ignoreChanges.
    /// </summary>
    private void AgeConfig(KavSet ChangeList)
    {
      //current password change list is cleared
      Func<string, bool> isPasswordKey = (x) =>
      {
        return x.StartsWith("user.admin.auth_password.")
            || x.StartsWith("user.admin.priv_password.")
            || x.StartsWith("user.admin.priv_key_change.")
            || x.StartsWith("user.admin.auth_key_change.");
      };

      currentConfig.Set(ChangeList, true);

      // ToList takes a snapshot of the keys, so removing entries does not disturb the enumeration.
      foreach (var to_remove in (from x in currentConfig.Keys where isPasswordKey(x) select x).ToList())
      {
        currentConfig.Remove(to_remove);
      }

      ignoreChanges = true;
      newConfig.Set(ChangeList, true);
      foreach (var to_remove in (from x in newConfig.Keys where isPasswordKey(x) select x).ToList())
      {
        newConfig.Remove(to_remove);
      }
      ignoreChanges = false;

      foreach (var tab in AllTabControls)
      {
        if (tab.Enabled)
        {
          tab.SetStaticValues(newConfig, false);
        }
      }
    }

    /// <summary>
    /// Runs after the unit accepted ChangeList. When the change set carries a valid security-policy
    /// value, the user is told and offered a power reset. Accepting sends system.restart and waits,
    /// and flags a refresh for the next connection. In every case the session values, the session
    /// timeout and both configurations are then updated and Store is disabled. It returns false
    /// only when the security policy changed.
    /// </summary>
    private bool PostStoreProcessing(KavSet ChangeList)
    {
      //rcm & v1 security settings have changed,
      KavElement ke;
      bool ret = true;
      if (ChangeList.TryGetValue("system.security_policy.insecure", out ke) && ke.IsValid)
      {
        // A true value means the insecure policy was turned on, so the message reports security as
        // disabled.
        bool disable = ke.Bool;
        StringBuilder sb = new StringBuilder();
        CustomMessageBox msg = new CustomMessageBox();
        sb.AppendLine("Configuration sucessfully sent to the unit");
        sb.AppendLine();
        sb.AppendLine("The Enable Security setting has been " + (disable ? "disabled." : "enabled."));
        sb.AppendLine("To " + (disable ? "leave" : "enter") + " secure mode the power to the clock needs to be reset.");
        sb.AppendLine();
        if (!disable)
        {
          sb.AppendLine("The new login details are,");
          sb.AppendLine();
          sb.AppendLine("Username: admin    Password: Password");
          sb.AppendLine();
        }
        sb.AppendLine("Would you like to reset the power now?");
        if (msg.Show(this, sb.ToString(), "Reset Clock", "Reset Now", "Cancel", SystemIcons.Information) == DialogResult.OK)
        {
          // Set before the restart request, so the ConnectionMade that follows the reset runs a
          // refresh.
          requireRefresh = true;
          KavSet transact = new KavSet();
          transact.Set("system.restart", (byte)255);
          MyDispatcher.Set(transact).Wait();
        }
        ret = false;
      }

      //update username
      MyDispatcher.UpdateSessionObjects(ChangeList);

      //refresh timeout
      if (MyDispatcher.ConnectionInfo.Insecure)
      {
        MyDispatcher.SetTimeout(this, 0);
      }
      else if (ChangeList.TryGetValue("user.own.session_timeout", out ke))
      {
        MyDispatcher.SetTimeout(this, ke.Int32 * 1000);
      }

      AgeConfig(ChangeList);
      pbStore.Enabled = false;

      return ret;
    }

    /// <summary>
    /// Builds the header set written with every file. Six identity keys are copied when present,
    /// along with the PC's local time formatted as day, short month name, four-digit year and
    /// 24-hour time. The unit's UTC time and the TAI-UTC offset are added only when online. Both
    /// come from the constructor, not from the moment of saving.
    /// </summary>
    private KavSet BuildGeneralList()
    {
      string[] StaticList =
      {
          "system.unitname",
          "system.product_code",
          "system.model",
          "system.version",
          "system.serial_number",
          "user.own.name"
        };

      KavSet Retval = new KavSet();
      foreach (String k in StaticList)
      {
        if (currentConfig.TryGetValue(k, out KavElement e))
        {
          Retval.Add(k, e);
        }
      }
      Retval.Set("system.local_time_at_pc", DateTime.Now.ToLocalTime().ToString("dd MMM yyyy, HH:mm:ss"));
      if (!MyOfflineMode)
      {
        Retval.Set("system.utc_time_at_clock", timeAtClock.ToString("dd MMM yyyy, HH:mm:ss"));
      
        Retval.Set("system.tai_utc_offset", taiUTCOffset);
      }
      return Retval;
    }

    /// <summary>
    /// The supervision state worked out by CheckIsSupervisor from two configuration keys.
    /// </summary>
    private enum IS_SUPER { Unknown, None, IsSuper, SuperEnabled }

    /// <summary>
    /// Reads supervision from currentConfig. A missing or false config.supervisor_mode gives None.
    /// Otherwise a true user.own.supervisor gives IsSuper, and false gives SuperEnabled, meaning
    /// the current user's changes need a supervisor. An exception while reading the second key
    /// gives Unknown.
    /// </summary>
    private IS_SUPER CheckIsSupervisor()
    {
      try
      {
        if (!currentConfig["config.supervisor_mode"].Bool)
        {
          return IS_SUPER.None;
        }
      }
      catch
      {
        return IS_SUPER.None;
      }
      try
      {
        if (currentConfig["user.own.supervisor"].Bool)
        {
          return IS_SUPER.IsSuper;
        }
        return IS_SUPER.SuperEnabled;
      }
      catch
      {
        return IS_SUPER.Unknown;
      }
    }

    /// <summary>
    /// Loads a configuration file and shows its differences from newConfig in a ChangeWindow whose
    /// Accept runs SaveAccept. .tcf files are read by SimpleConfig and .xml files by
    /// AdvancedConfig, falling back to XMLconfig. Other extensions leave fileData null and end with
    /// an error. Files for a different model are rejected, and files without a model are cut down
    /// to the static keys.
    /// </summary>
    private void pbLoad_Click(object sender, EventArgs e)
    {
            tcConfig.Focus();
      //load from file
      OpenFileDialog loadFile = new OpenFileDialog();
      loadFile.InitialDirectory = Application.ExecutablePath.ToString();
      loadFile.Title = "Select a Configuration...";
      /* - only plain text format!!!*/
      loadFile.Filter = "config files (.tcf;*.xml)|*.tcf;*.xml";

      if (loadFile.ShowDialog() == DialogResult.OK)
      {
        string fileName = loadFile.FileName;

        KavSet fileData = null;
        AdvancedConfig.ProxyData pd = null;

        string format = System.IO.Path.GetExtension(fileName).ToLower();
        switch (format)
        {
          case ".tcf":
            SimpleConfig sc = new SimpleConfig();

            fileData = sc.Load(loadFile.FileName);


            break;
          case ".xml":
            {
              AdvancedConfig ac = new AdvancedConfig();
              Stream config = loadFile.OpenFile();


              AdvancedConfig.ReadResult arr = AdvancedConfig.ReadResult.BAD_DATA;

              // Each pass re-reads the file from the start. A missing or wrong key prompts for a
              // password, and Cancel sets SkipEncrypted so that the next pass reads without the
              // encrypted parts. Any other result ends the loop and keeps the proxy data.
              while (true)
              {
                fileData = new KavSet();
                config.Seek(0, System.IO.SeekOrigin.Begin);
                arr = ac.Read(MyMetadata, fileData, config, false);

                ConfigPassword pw = null;

                switch (arr)
                {
                  case AdvancedConfig.ReadResult.NEED_KEY:
                    pw = new ConfigPassword("Some sections of this file are encrypted," + Environment.NewLine + "Please enter password for decryption.", "Encryption Password");
                    break;
                  case AdvancedConfig.ReadResult.BAD_KEY:
                    pw = new ConfigPassword("An incorrect password was supplied," + Environment.NewLine + "Please enter password for decryption.", "Encryption Password");
                    break;
                }

                if (pw == null)
                {
                  pd = ac.proxyData;
                  break;
                }
                else
                {
                  switch (pw.ShowDialog(this))
                  {
                    case DialogResult.Cancel:
                      ac.SkipEncrypted = true;
                      break;
                    case DialogResult.OK:
                      ac.EncryptionPassword = pw.Password;
                      break;
                  }
                  pw.Dispose();
                }
              }
              config.Close();

              // A result other than OK falls back to the XMLconfig reader, which replaces whatever
              // AdvancedConfig produced.
              if (arr != AdvancedConfig.ReadResult.OK)
              {
                var translater = new XMLconfig(MyMetadata, currentConfig);

                fileData = translater.ReadConfig(loadFile.FileName);

              }

              break;
            }
          default:
            break;
        }

        if (fileData == null)
        {
          MessageBoxEx.Show(this, "Unable to read config from supplied file.", "File Error", MessageBoxButtons.OK, MessageBoxIcon.Stop);
          return;
        }

        string oldModel = null, model = null;
        KavElement ke;
        if (currentConfig.TryGetValue("system.model", out ke))
        {
          oldModel = ke.String;
        }

        // A file without a model keeps only keys in MyStaticValues, takes their access from
        // currentConfig, and is treated as the connected unit's model.
        if (fileData.TryGetValue("system.model", out ke))
        {
          model = ke.String;
        }
        else
        {
          //remove uneeded settings.
          List<string> RemoveTheseObjects = new List<string>();
          foreach (var obj in fileData)
          {
            if (!MyStaticValues.Contains(obj.Key))
            {
              RemoveTheseObjects.Add(obj.Key);
            }
            else
            {
              obj.Value.Access = currentConfig.Access(obj.Key);
            }
          }

          foreach (var obj in RemoveTheseObjects)
          {
            fileData.Remove(obj);
          }
          model = oldModel;
        }

        var connectedUnitModel = ClockConnectionInfo.ModelFromString(oldModel);
        var fileUnitModel = ClockConnectionInfo.ModelFromString(model);

        // Models are compared after ModelFromString parsing, not as raw strings.
        if (connectedUnitModel != fileUnitModel)
        {
          MessageBoxEx.Show(this, string.Format("Config for {0} incompatable with connected clock {1}", model, oldModel), "stop", MessageBoxButtons.OK, MessageBoxIcon.Stop);
          return;
        }

        // A serial of "Offline" marks a file made without a unit. Its identity keys and every
        // non-static key are dropped. Any other file is stamped with the current user under
        // change.username.
        if (fileData.TryGetValue("system.serial_number", out ke) && ke.String == "Offline")
        {
          fileData.Remove("system.serial_number");
          fileData.Remove("system.product_code");
          fileData.Remove("system.version");
          fileData.Remove("change.username");

          foreach (var remove in (from x in fileData where !MyStaticValues.Contains(x.Key) select x.Key).ToList())
          {
            fileData.Remove(remove);
          }
        }
        else
        {
          fileData.Set("change.username", currentConfig["user.own.name"]);
        }

        // Here super_enabled means the current user is the supervisor (IsSuper), unlike in
        // pbStore_Click, where it means SuperEnabled.
        bool super_enabled = CheckIsSupervisor() == IS_SUPER.IsSuper;

        ConfigTranslator Parse = new ConfigTranslator(MyMetadata, Program.ObjectFormatters());
        KavSet Changes = null;

        // interpret_changes compares newConfig with the file and fills Changes. The returned list
        // is grouped before display.
        var thingsThatChanged = Parse.interpret_changes(newConfig, fileData, out Changes, super_enabled);
        Parse.groupChanges(thingsThatChanged);

        MyChangeListViewer = new ChangeWindow();
        MyChangeListViewer.ProxyInfo = pd;
        MyChangeListViewer.ShowChanges(newConfig, fileData, Changes, thingsThatChanged, super_enabled);
        // SaveAccept reads the viewer through the MyChangeListViewer field, so the field must stay
        // set until it runs.
        MyChangeListViewer.bAccept.Click += SaveAccept;
        MyChangeListViewer.ShowDialog();
      }
    }

    /// <summary>
    /// Applies the changes accepted in the ChangeWindow, with read-only keys removed. A supervisor
    /// with a file that carried proxy data sends them to the unit by ProxySet, then post-processes
    /// and refreshes. In every other case the changes go only into newConfig, limited to keys that
    /// are read-write there, and the enabled tabs are redrawn. The viewer is always closed,
    /// disposed and cleared at the end.
    /// </summary>
    private void SaveAccept(object sender, EventArgs e)
    {
      KavSet ConfigList = MyChangeListViewer.GetChangedConfig();
      // Read-only status comes from metadata, not from the access flags stored in the file.
      ConfigList = new KavSet(from x in ConfigList where !MyMetadata.GetReadOnly(x.Key) select x);

      if (CheckIsSupervisor() == IS_SUPER.IsSuper && MyChangeListViewer.ProxyInfo != null)
      {
        if (MyDispatcher != null)
        {
          using (var store = new CommsActionInProgress(MyDispatcher))
          {
            MyDispatcher.ProxySet(MyChangeListViewer.ProxyInfo, ConfigList).ContinueWith((res) =>
            {
              this.Invoke((MethodInvoker)(() =>
              {
                if (res.Result == Result.SUCCESS)
                {
                  PostStoreProcessing(ConfigList);
                  if (MyProgress != null)
                  {
                    MyProgress(100);
                  }
                  store.Close();
                  // A full reload follows the proxy store. It can prompt about pending changes
                  // first.
                  pbRefresh_Click(sender, e);
                  return;
                }
                else
                {
                  store.Result("Unable to store settings to clock.");
                }
              }));
            }
            );
            store.ShowDialog(this);
          }
        }
        else
        {
          MessageBoxEx.Show(this, "Clock connection unavailable, changes not stored.", "Warning", MessageBoxButtons.OK, MessageBoxIcon.Warning);
        }
      }
      else
      {
        // Only keys that are already read-write in newConfig are accepted from the list, so new or
        // restricted keys from the file are ignored.
        newConfig.Set(ConfigList, newConfig.Where(x => x.Value.Access == KavElement.AccessType.ReadWrite).Select(x => x.Key));
        foreach (var tab in AllTabControls)
        {
          if (tab.Enabled)
          {
            tab.SetStaticValues(newConfig, true);
          }
        }
      }
      MyChangeListViewer.Close();
      MyChangeListViewer.Dispose();
      MyChangeListViewer = null;
    }

    /// <summary>
    /// Writes the header from BuildGeneralList plus objects to dest as an AdvancedConfig file. Keys
    /// under the three listed prefixes are written encrypted. When sign is true, proxy data from
    /// currentConfig is attached. A NEED_KEY result prompts for a password, or for skipping the
    /// encrypted sections on Cancel, and Write is called again with the same stream. Any other
    /// result ends the loop.
    /// </summary>
    private void SaveObjects(KavSet objects, bool sign, Stream dest)
    {
      string[] proprietarySections ={
            "user.password_changes.",
            "group.group_access.",
            "ntp.keys."};
      AdvancedConfig config = new AdvancedConfig();

      if (sign)
      {
        config.SetProxyData(currentConfig);
      }

      config.encryptedSections = proprietarySections.ToList();

      bool keepTrying = true;

      while (keepTrying)
      {
        AdvancedConfig.WriteResult wr = config.Write(MyMetadata, BuildGeneralList(), objects, dest);
        switch (wr)
        {
          case AdvancedConfig.WriteResult.NEED_KEY:
            using (ConfigPassword pw = new ConfigPassword("Please enter a password that will be used to encrypt sensitive settings or press 'Cancel' to save as unencrypted.", "Encrypt Config"))
            {
              switch (pw.ShowDialog(this))
              {
                case DialogResult.OK:
                  config.EncryptionPassword = pw.Password;
                  break;
                case DialogResult.Cancel:
                  config.SkipEncrypted = true;
                  break;
              }
            }
            continue;
          default:
            keepTrying = false;
            break;
        }
      }
    }

    /// <summary>
    /// Saves the current edits to a file. It takes the static keys present in newConfig, overlays
    /// the enabled tabs' current values, and removes live status, key-change and hardware entries.
    /// All fields of user rows whose status is not 1 are then dropped. Only the .xml branch writes
    /// anything, and a successful write sets changesSaved.
    /// </summary>
    private void pbSave_Click(object sender, EventArgs e)
    {
            tcConfig.Focus();
      //save to file
      SaveFileDialog saveFile = new SaveFileDialog();
      saveFile.InitialDirectory = Application.ExecutablePath.ToString();
      saveFile.Title = "Save Configuration...";

      /* - only plain text format!!!*/
      saveFile.Filter = "config files (*.xml)|*.xml";
      saveFile.CheckFileExists = false;

      string[] dontIncludeLiveStatusList = {
          "alarms.active.",
          "user.own.group",
          "user.admin.auth_key_change.",
          "user.admin.priv_key_change.",
          "system.hardware.",
          "system.restart",
          "system.licenses."
        };

      if (saveFile.ShowDialog() == DialogResult.OK)
      {
        KavSet su = new KavSet();
        foreach (String k in MyStaticValues)
        {
          if (newConfig.ContainsKey(k))
          {
            su.Set(k, newConfig[k]);
          }
        }


        foreach (var tab in AllTabControls.Where(x => x.Enabled == true))
        {
          tab.GetStaticValues(su, true);
        }

        //temp mod settings
        foreach (var dontIncludeLiveStatus in dontIncludeLiveStatusList)
        {
          // Prefixes are matched with StartsWith, so an entry such as "user.own.group" also
          // removes any key that begins with it.
          foreach (var removeKey in su.Keys.Where(x => x.StartsWith(dontIncludeLiveStatus)).ToList())
          {
            su.Remove(removeKey);
          }
        }

        // The row key's ArrayIndex minus one is the index passed to the UF field-name helpers. For
        // example, ArrayIndex 3 removes the seven fields at index 2.
        foreach (var tabRows in su.Where(x => x.Key.StartsWith("user.row_status.") && (x.Value.Int32 != 1)).ToList())
        {
          int tabIndex = new ObjectName(tabRows.Key).ArrayIndex - 1;
          su.Remove(Solrenor.Config.UserManager.UF.name(tabIndex));
          su.Remove(Solrenor.Config.UserManager.UF.group(tabIndex));
          su.Remove(Solrenor.Config.UserManager.UF.authMethod(tabIndex));
          su.Remove(Solrenor.Config.UserManager.UF.privMethod(tabIndex));
          su.Remove(Solrenor.Config.UserManager.UF.authPassword(tabIndex));
          su.Remove(Solrenor.Config.UserManager.UF.privPassword(tabIndex));
          su.Remove(Solrenor.Config.UserManager.UF.mustChangePassword(tabIndex));
        }

        string fileName = saveFile.FileName;
        switch (System.IO.Path.GetExtension(fileName).ToLower())
        {

          case ".xml":
            {
              Stream outputFile = saveFile.OpenFile();
              SaveObjects(su, false, outputFile);
              outputFile.Close();
              changesSaved = true;


              break;
            }
          case ".txt":
            break;
        }
      }
    }

    /// <summary>
    /// Printing uses currentConfig, not the unsaved edits in newConfig, together with the sections
    /// built from every tab and the GPS logger.
    /// </summary>
    private void pbPrint_Click(object sender, EventArgs e)
    {
            tcConfig.Focus();
      PrintSections sections = PrintConfig.GeneratePrintSections(AllTabControls, currentConfig, MyMetadata);
      var printer = new PrintConfig(sections, currentConfig, gpsDataLogger);
      printer.ConfigureAndPrint(this);
    }

    private void pbAbout_Click(object sender, EventArgs e)
    {
            tcConfig.Focus();
      using (AboutBox box = new AboutBox())
      {
        box.ShowDialog();
      }
    }

    /// <summary>
    /// Callback given to every tab. When both from and too are non-null, it records the change,
    /// clears changesSaved if the change is new, updates Store and reports activity. It always
    /// returns whether name is now tracked. Store is enabled when there are changes and the window
    /// is online or supervision is SuperEnabled. A call with nulls, such as ChildChanged("x", null,
    /// null), only queries MyChanges.Contains.
    /// </summary>
    public bool ChildChanged(string name, string from, string too)
    {
      bool ret = false;
      if (from != null && too != null)
      {
        bool save = MyChanges.Add(name, from, too);
        if (save)
        {
          changesSaved = false;
        }
        pbStore.Enabled = (MyChanges.Count > 0) && (!MyOfflineMode || CheckIsSupervisor() == IS_SUPER.SuperEnabled);
        if (MyDispatcher != null)
        {
          MyDispatcher.RegisterActivity(this);
        }
      }
      ret = MyChanges.Contains(name);
      return ret;
    }

    /// <summary>
    /// Changes the current user's password and sends it to the unit. Protocol 1 uses the
    /// RCMPasswordChange dialog with 20-byte passwords and asks for the current password when
    /// security was already enabled. Other units copy six policy keys and use a single or dual
    /// password dialog, whose entries are checked by localising the current password and comparing
    /// it with the stored secret. A successful set merges the new session values into both
    /// configurations.
    /// </summary>
    private void pbPassword_Click(object sender, EventArgs e)
    {
      bool is_rcm = (currentConfig["system.protocol_version"].Int32 == 1);
      KavSet changes = new KavSet();


      byte[] new_password = null;
      byte[] new_priv_key = null;

      if (MyDispatcher == null)
      {
        return;
      }

      if (is_rcm)
      {
        bool enable_rcm = currentConfig["rcm.security.enable"].Bool;
        //change password window
        using (var change = new RCMPasswordChange(enable_rcm))
        {
          if (change.ShowDialog() == DialogResult.OK)
          {
            string passwd = change.NewPassword;
            bool enabled = change.PasswordEnabled;
            // Nothing is queued unless a new password was typed or the enabled state was toggled.
            // Cancelling the current-password prompt empties the change set.
            if (passwd.Length > 0 || enabled != enable_rcm)
            {
              changes.Clear();
              if (!enabled)
              {
                changes.Set("rcm.security.enable", false);
              }
              else
              {
                changes.Set("rcm.security.enable", true);
                changes.Set("rcm.security.change", true);
                changes.Set("rcm.security.password.new", ClockConnectionRCM.string_to_byte_array(passwd, 20));
              }

              if (enable_rcm)
              {
                using (ConfigPassword pw = new ConfigPassword())
                {
                  if (pw.ShowDialog() != DialogResult.Cancel)
                  {
                    changes.Set("rcm.security.password.current", ClockConnectionRCM.string_to_byte_array(pw.Password, 20));
                  }
                  else
                  {
                    changes.Clear();
                  }
                }
              }
            }
          }
        }
      }
      else
      {
        //old security
        byte[] engine_id = currentConfig["system.engine_id.auth"].ByteArray;
        byte[] current_auth_secret = currentConfig["user.own.auth_secret"].ByteArray;
        byte[] current_priv_secret = currentConfig["user.own.priv_secret"].ByteArray;

        AuthenticationMethod method = (AuthenticationMethod)currentConfig["user.own.new_auth_method"].Int32;

        KavSet sys_data = new KavSet();
        string[] needed = new string[]{
                                          "system.security_policy.password_count"
                                          ,"system.security_policy.password.min_length"
                                          ,"system.security_policy.password.max_length"
                                          ,"system.security_policy.password.n_of_four"
                                          ,"system.security_policy.password.cant_contain_username"
                                          ,"user.own.name"
                                      };

        // Set returns how many keys were copied. The dialogs open only when all six exist.
        if (sys_data.Set(currentConfig, needed) == needed.Length)
        {
          int pass_count = sys_data["system.security_policy.password_count"].Int32;

          Form pwForm;
          if (pass_count == 2)
          {
            pwForm = new CommonForms.frmDualPasswordChange(sys_data, true, true);
          }
          else
          {
            pwForm = new CommonForms.frmPasswordChange(sys_data, true, true);
          }
          var pwRes = pwForm.ShowDialog(this);
          pwForm.Dispose();
          if (pwRes == DialogResult.OK)
          {
            byte[] currentKey;

            if (sys_data.ContainsKey("password.auth.current") && sys_data.ContainsKey("password.auth.new"))
            {
              currentKey = ClockConnectionTNC.LocalisePassword(method, sys_data["password.auth.current"].String, engine_id);
              // The current password is accepted only when its localised key equals the stored
              // secret. A mismatch warns and returns before anything is sent.
              if (currentKey.Compare(current_auth_secret))
              {
                new_password = ClockConnectionTNC.LocalisePassword(method, sys_data["password.auth.new"].String, engine_id);
                var temp = ClockConnectionTNC.GeneratePasswordChange(false, method, currentKey, new_password);
                changes.Set("user.own.auth_key_change", temp);
                if (pass_count == 1)
                {
                  new_priv_key = new_password; // configure privatepass
                }
              }
              else
              {
                MessageBoxEx msg = new MessageBoxEx();
                msg.Show("Current authentication password incorrect.", "Warning", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
              }
            }

            if (sys_data.ContainsKey("password.priv.current") && sys_data.ContainsKey("password.priv.new"))
            {
              currentKey = ClockConnectionTNC.LocalisePassword(method, sys_data["password.priv.current"].String, engine_id);
              if (currentKey.Compare(current_priv_secret))
              {
                new_priv_key = ClockConnectionTNC.LocalisePassword(method, sys_data["password.priv.new"].String, engine_id);
                var temp = ClockConnectionTNC.GeneratePasswordChange(true, method, currentKey, new_priv_key);
                changes.Set("user.own.priv_key_change", temp);
              }
              else
              {
                MessageBoxEx msg = new MessageBoxEx();
                msg.Show("Current password incorrect.", "Warning", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
              }
            }
          }
        }
      }

      if (changes.Count > 0 && MyDispatcher != null)
      {
        using (var store = new CommsActionInProgress(MyDispatcher))
        {
          // The set runs off the form's thread. Invoke closes the dialog and reports on the form's
          // thread, while ShowDialog keeps the window modal until then.
          MyDispatcher.Set(changes).ContinueWith((res) =>
          {
            this.Invoke((MethodInvoker)(() =>
            {
              store.Close();

              if (res.Result == Result.SUCCESS)
              {
                KavSet data = new KavSet();
                MyDispatcher.UpdateSessionObjects(data);
                currentConfig.Set(data, false);
                // Session values such as the new secrets go into newConfig without being treated
                // as edits.
                ignoreChanges = true;
                newConfig.Set(data, false);
                ignoreChanges = false;
                MessageBoxEx msg = new MessageBoxEx();
                msg.Show("Password change successful.", "Password change", MessageBoxButtons.OK, MessageBoxIcon.Information);
              }
              else
              {
                MessageBoxEx msg = new MessageBoxEx();
                msg.Show("Password change failed.", "Warning", MessageBoxButtons.OK, MessageBoxIcon.Warning);
              }
            }));
          });
          store.ShowDialog(this);
        }
      }
    }

    /// <summary>
    /// Hides Form.Close, so it runs only when called through a UnitWind reference. The dispatcher
    /// is detached and cleared first, with any exception ignored, and the base Close then raises
    /// FormClosing, which finds no dispatcher left.
    /// </summary>
    public void Close()
    {
      try
      {
        if (MyDispatcher != null)
        {
          MyDispatcher.Disassociate(this);
          MyDispatcher = null;
        }
      }
      catch { }
      base.Close();
    }

    /// <summary>
    /// True when changes were recorded and no file has been written since the last new change.
    /// </summary>
    public bool ChangesPending
    {
      get
      {
        return MyChanges.Count != 0 && !changesSaved;
      }
    }

    /// <summary>
    /// Asks for confirmation when a GPS statistics run with a set end time is in progress or
    /// changes are pending, and returns false if the user declines. A confirmed exit sets
    /// closeAccept. gpsDataLogger is created during Load, so this must not run before Load.
    /// </summary>
    public bool CanClose()
    {
      StringBuilder sb = new StringBuilder();
      if (gpsDataLogger.TestInProgress && gpsDataLogger.testEnd != DateTime.MinValue)
      {
        sb.Append("A statistics gathering operation is in progress.");
      }
      //check if unsaved or stored data, warn dialog for unsaved change message
      if (ChangesPending)
      {
        sb.Append("Your changes have neither been stored nor saved.");
      }
      if (sb.Length > 0)
      {
        sb.Append(Environment.NewLine);
        sb.Append("Are you sure you want to exit?");
        DialogResult result = MessageBoxEx.Show(this, sb.ToString(), "Caution", MessageBoxButtons.YesNo, MessageBoxIcon.Warning);
        if (result != DialogResult.Yes)
        {
          closeAccept = false;
          return false;
        }
        closeAccept = true;
      }
      return true;
    }

    private void UnitWind_Closing(object sender, FormClosingEventArgs e)
    {
      // Skips the question when CanClose was already confirmed, and cancels the close when it is
      // declined.
      if (!closeAccept && !CanClose())
      {
        e.Cancel = true;
        return;
      }

      if (MyDispatcher != null)
      {
        MyDispatcher.Disassociate(this);
        MyDispatcher = null;
      }
    }

    private void MainTabClick(object sender, MouseEventArgs e)
    {
      // A click on the tabs counts as activity for the dispatcher, as do toolbar clicks and edits
      // in ChildChanged.
      if (MyDispatcher != null)
      {
        MyDispatcher.RegisterActivity(this);
      }
    }

    private void pbToolbar_ItemClicked(object sender, ToolStripItemClickedEventArgs e)
    {
      if (MyDispatcher != null)
      {
        MyDispatcher.RegisterActivity(this);
      }
    }

    private void tcConfig_SelectedIndexChanged(object sender, EventArgs e)
    {
      if (tcConfig.TabPages.Count > tcConfig.TabIndex)
      {
        var tab = tcConfig.TabPages[tcConfig.TabIndex].Controls[0] as UserTabControl;
        if (tab != null)
        {
          string ident = tab.PanelName;
        }
      }
    }

    /// <summary>
    /// Disposes every tab in AllTabControls, including those never given a page. Hidden tabs are
    /// not in the form's control tree, so disposing the form would not reach them. The tab control
    /// is hidden first, then the designer components are disposed.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
      if (disposing)
      {
        tcConfig.Visible = false;
        if (components != null)
          components.Dispose();
        foreach (var tab in AllTabControls)
        {
          tab.Dispose();
        }
        AllTabControls.Clear();
      }
      base.Dispose(disposing);
    }
  }
}
