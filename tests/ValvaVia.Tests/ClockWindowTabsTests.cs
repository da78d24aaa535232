using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using ClockStandIn;
using Comms;
using KAV;
using Solrenor.Controls;
using Solrenor.UnitWindow;
using Solrenor.Windows;
using Xunit;

namespace ValvaVia.Tests
{
    /// <summary>
    /// The tabs of the clock window, opened as the main window's Configure opens it, against the
    /// stand-in clock: each shows the clock's values, and a change is held by the clock after
    /// Store. WinForms: run under xvfb-run.
    /// </summary>
    [Collection("StandIn")]
    public class ClockWindowTabsTests
    {
        /// <summary>
        /// The one clock held by the collection fixture, so all tests in the collection share its
        /// state. Tests read its stored values with Value and reset them with SetValue and
        /// SetPassword, without going through the window.
        /// </summary>
        readonly StandInClock clock;

        /// <summary>
        /// xUnit passes in the "StandIn" collection's fixture, so every test class in that
        /// collection sees the same clock instance.
        /// </summary>
        public ClockWindowTabsTests(StandInFixture fixture)
        {
            clock = fixture.Clock;
        }

        /// <summary>
        /// As MainWind.pbConfigure_Click: ping, log in, banner, GetAll, then the window and its
        /// timeout. The window is shown; the action runs and the window is closed unprompted.
        /// </summary>
        static void WithWindow(Action<UnitWind> action)
        {
            var disco = new ClockDiscovery();
            // Finds the clock at the loopback address with a 5000 timeout and an unspecified
            // protocol. Blocking on Result keeps the test on the thread that will own the window.
            ClockConnectionInfo info = disco.QueryClock((byte)ClockDiscovery.ProtocolMask.Unspecified, "127.0.0.1", 5000).Result;
            // The ping's reply fills in the login details that GetClockConnection and Login depend
            // on, so it must come before either.
            info.update_login_info(disco.Ping(info, 5000).Result);
            ClockConnection conn = disco.GetClockConnection(info);
            // Metadata is fetched before the Dispatcher is built over this connection.
            Assert.Equal(Result.OK, conn.RefreshMetadata(CancellationToken.None).Result);
            var dispatcher = new Dispatcher(conn, Program.MyMetadata, "admin");
            Assert.Equal(Result.OK, dispatcher.Login(false, "admin", "Password", "Password").Result);
            KavSet banner = new KavSet("system.login_banner");
            // The banner is fetched on its own, in addition to GetAll, so that its value and
            // access can be written into the set the window shows.
            Assert.Equal(Result.OK, dispatcher.Get(banner).Result);
            KavSet config = new KavSet();
            Assert.Equal(Result.OK, dispatcher.GetAll(config).Result);
            // An unset banner goes into the window as an empty string, so the maintenance tab
            // always has a value to bind to.
            config.Set("system.login_banner", banner["system.login_banner"].IsSet() ? banner["system.login_banner"].String : string.Empty);
            // Copies the banner's access rights into the window's set, with the ConfigTool and
            // ValueSet source flags.
            config.SetAccess("system.login_banner", banner["system.login_banner"].Access, KavElement.SourceSubsystem.ConfigTool | KavElement.SourceSubsystem.ValueSet);
            var wind = new UnitWind(dispatcher, config, x => { });
            // The session timeout is read from the clock and multiplied by 1000 for SetTimeout.
            // For example, 300 becomes 300000.
            dispatcher.SetTimeout(wind, config["user.own.session_timeout"].Int32 * 1000);
            try
            {
                wind.Show();
                // Lets the window's load and first layout events run before anything is checked or
                // clicked.
                Application.DoEvents();
                // Loading the clock's values into the controls must not by itself mark a change.
                // Without this check, a later Store could pass without the test's own edit ever
                // being sent.
                Assert.False(wind.ChangesPending, "opening the window changed a value");
                action(wind);
            }
            finally
            {
                // Setting the private closeAccept flag first lets Close go through without the
                // window asking about unsaved changes. This also matters when the action has
                // failed part way with edits still pending.
                typeof(UnitWind).GetField("closeAccept", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(wind, true);
                wind.Close();
                wind.Dispose();
                // Ends the dispatcher's session, so each WithWindow call leaves no session open
                // for the next login.
                dispatcher.Disassociate(null);
            }
        }

        /// <summary>
        /// Expects exactly one tab of type T; Single throws on none or on several. A tab that the
        /// clock's options leave out is present but disabled, so Enabled stands for "shown".
        /// </summary>
        static T Tab<T>(UnitWind wind) where T : UserTabControl
        {
            T tab = wind.FindTabs<T>(null).Single();
            Assert.True(tab.Enabled, typeof(T).Name + " is not shown");
            return tab;
        }

        internal static T Find<T>(Control parent, string name) where T : Control
        {
            // Searches the whole subtree by control name and requires exactly one match. This is
            // why the same helper works on tabs, their pages and dialogs.
            return (T)parent.Controls.Find(name, true).Single();
        }

        static void Call(object target, string method, params object[] args)
        {
            // Invokes a private instance method by name with the given arguments, so tests can
            // fire the same handlers a click or key press would.
            target.GetType().GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(target, args);
        }

        /// <summary>
        /// Answers the dialogs that open while the action runs, from a timer on the same thread:
        /// each is given to the answer function (which fills and presses or closes it).
        /// </summary>
        static void Answering(Action<Form> answer, Action action)
        {
            // Forms that have already been answered, so a dialog that stays open across several
            // ticks is handed to the answer function only once.
            var seen = new HashSet<Form>();
            var timer = new System.Windows.Forms.Timer { Interval = 100 };
            // A WinForms timer ticks on the UI thread. While the action shows a modal dialog, that
            // dialog's message loop keeps pumping, so the tick still runs and can fill and dismiss
            // it.
            timer.Tick += (s, e) =>
            {
                // ToList takes a snapshot, because answer may close a form and so change
                // Application.OpenForms while it is being walked. Only modal, visible forms are
                // picked up.
                foreach (Form form in Application.OpenForms.Cast<Form>().Where(x => x.Modal && x.Visible && !seen.Contains(x)).ToList())
                {
                    seen.Add(form);
                    answer(form);
                }
            };
            timer.Start();
            try
            {
                action();
            }
            finally
            {
                // Stops the ticks once the action has returned, so a later dialog in the same test
                // is not answered by this test's function.
                timer.Dispose();
            }
        }

        /// <summary>UnitWind.pbStore_Click with its confirmation answered OK; the busy window closes on success.</summary>
        static void Store(UnitWind wind)
        {
            // Set from timer ticks when any dialog other than the expected ones appears, or when
            // the busy window ends in a refusal. It is asserted null once pbStore_Click has
            // returned.
            string failure = null;
            Answering(form =>
            {
                // The confirmation dialog is matched by its caption and accepted by setting
                // DialogResult, which closes a modal form.
                if (form.Text == "caution")
                    form.DialogResult = DialogResult.OK;
                else if (form is CommsActionInProgress)
                {
                    // A refused store leaves the busy window open with its message and a Close button.
                    var refused = new System.Windows.Forms.Timer { Interval = 100 };
                    // Polls the busy window every 100 ms. If it closes by itself the store
                    // succeeded and the poller stops. If its cancel button has turned into
                    // "Close", the label's text is kept as the failure and the window is closed.
                    refused.Tick += (s, e) =>
                    {
                        if (form.IsDisposed || !form.Visible)
                            refused.Dispose();
                        else if (Find<Button>(form, "bCancel").Text == "Close")
                        {
                            refused.Dispose();
                            failure = Find<Label>(form, "lText").Text;
                            form.Close();
                        }
                    };
                    refused.Start();
                }
                else
                {
                    // Any other dialog, such as an error box, is taken as a failure. Its caption
                    // is recorded and the form is closed so that Store can return.
                    failure = form.Text;
                    form.Close();
                }
            }, () => Call(wind, "pbStore_Click", wind, EventArgs.Empty));
            Assert.Null(failure);
            // A store that succeeded clears the pending flag. If the flag is still set, some tab's
            // change was not written.
            Assert.False(wind.ChangesPending, "changes are still pending after Store");
        }

        /// <summary>
        /// The offset list steps in 15 minutes from index 48, which is UTC. Index 70 is 22 steps,
        /// so 330 minutes is stored as the standard offset. With DST observed and 60 minutes of
        /// daylight saving, the daylight offset becomes 330 + 60 = 390.
        /// </summary>
        [Fact]
        public void ClockTab_ShowsTheLocalOffsetsAndStoresANewStandardOffset()
        {
            try
            {
                WithWindow(wind =>
                {
                    TimeTab tab = Tab<TimeTab>(wind);
                    ComboBox offset = Find<ComboBox>(tab, "cbLstOffset");
                    NumericUpDown dst = Find<NumericUpDown>(tab, "nudDaylightSaving");
                    Assert.Equal(48, offset.SelectedIndex); // UTC, as the clock's 0 minutes
                    Assert.True(Find<CheckBox>(tab, "cbDstObserved").Checked);
                    Assert.Equal(60, dst.Value);
                    // The daylight-saving control's range stops short of 200, so NumericUpDown
                    // throws instead of clamping.
                    Assert.Throws<ArgumentOutOfRangeException>(() => dst.Value = 200);

                    offset.SelectedIndex = 70; // UTC +05:30
                    Store(wind);
                });
                Assert.Equal("330", clock.Value("localtime.lst_offset"));
                Assert.Equal("390", clock.Value("localtime.ldt_offset"));
            }
            finally
            {
                // Puts back the offsets the test started from: 0 standard and 60 daylight.
                clock.SetValue("localtime.lst_offset", "0");
                clock.SetValue("localtime.ldt_offset", "60");
            }
        }

        /// <summary>
        /// The holdoff is shown in minutes and stored in seconds. The clock's 600 shows as 10, and
        /// 15 entered is stored as 15 × 60 = 900. A value of 5000 is outside the control's range.
        /// </summary>
        [Fact]
        public void IoTab_ShowsTheSyncAlarmHoldoffInMinutesAndStoresItInSeconds()
        {
            try
            {
                WithWindow(wind =>
                {
                    NumericUpDown holdoff = Find<NumericUpDown>(Tab<PortsTab>(wind), "nudHoldoverTime");
                    Assert.Equal(10, holdoff.Value);
                    Assert.Throws<ArgumentOutOfRangeException>(() => holdoff.Value = 5000);

                    holdoff.Value = 15;
                    Store(wind);
                });
                Assert.Equal("900", clock.Value("clock.sync_alarm_holdoff"));
            }
            finally
            {
                clock.SetValue("clock.sync_alarm_holdoff", "600");
            }
        }

        /// <summary>
        /// The netmask control's text must match the clock's ipv4.mask exactly. The host name edit
        /// is checked through net.hostname.
        /// </summary>
        [Fact]
        public void NetworkTab_ShowsTheBasicSettingsAndStoresANewHostName()
        {
            try
            {
                WithWindow(wind =>
                {
                    BasicTab basic = Tab<BasicTab>(wind);
                    Assert.Equal(clock.Value("ipv4.mask"), Find<Control>(basic, "acNetmask").Text);
                    TextBox host = Find<TextBox>(basic, "tbHostname");
                    Assert.Equal("standin", host.Text);

                    host.Text = "standin-lab";
                    Store(wind);
                });
                Assert.Equal("standin-lab", clock.Value("net.hostname"));
            }
            finally
            {
                clock.SetValue("net.hostname", "standin");
            }
        }

        [Fact]
        public void BpaTab_ShowsOnlyWithTheBpaOptionAndStoresTheStationId()
        {
            // Without the bpa option on the clock the tab exists but is disabled. FindTabs is used
            // directly here because Tab would fail its Enabled assertion.
            WithWindow(wind => Assert.False(wind.FindTabs<BpaTab>(null).Single().Enabled));
            // The option and the station id are set on the clock before the second window opens,
            // because the window reads them only when it opens.
            clock.SetValue("host.options.bpa", "true");
            clock.SetValue("serial.bpa.station_id.1", "12");
            try
            {
                WithWindow(wind =>
                {
                    NumericUpDown station = Find<NumericUpDown>(Tab<BpaTab>(wind), "nudStationID");
                    Assert.Equal(12, station.Value);
                    // The label shows the station id in hex beside the decimal value: 12 is 0xC.
                    Assert.Equal("Hex: 0xC", Find<Label>(station.Parent, "lStationHex").Text);

                    station.Value = 7;
                    Store(wind);
                });
                Assert.Equal("7", clock.Value("serial.bpa.station_id.1"));
            }
            finally
            {
                clock.SetValue("host.options.bpa", "false");
                clock.SetValue("serial.bpa.station_id.1", "0");
            }
        }

        /// <summary>
        /// The unit name and the login banner are both saved by one Store. The banner is read back
        /// in the same session through Get because it is kept apart from the GetAll set.
        /// </summary>
        [Fact]
        public void MaintenanceTab_StoresTheUnitNameAndTheLoginBanner()
        {
            string name = clock.Value("system.unitname");
            try
            {
                WithWindow(wind =>
                {
                    MaintenanceTab tab = Tab<MaintenanceTab>(wind);
                    TextBox unitName = Find<TextBox>(tab, "tbUnitName");
                    Assert.Equal(name, unitName.Text);

                    unitName.Text = "Lab clock";
                    Find<TextBox>(tab, "tbLoginBanner").Text = "Authorised users only";
                    Store(wind);

                    KavSet banner = new KavSet("system.login_banner");
                    Assert.Equal(Result.OK, wind.MyDispatcher.Get(banner).Result);
                    Assert.Equal("Authorised users only", banner["system.login_banner"].String);
                });
                Assert.Equal("Lab clock", clock.Value("system.unitname"));
            }
            finally
            {
                clock.SetValue("system.unitname", name);
                // The banner is cleared through a fresh window's dispatcher rather than through
                // SetValue, so it is written back the same way the window writes it. Wait blocks
                // until the set completes.
                WithWindow(wind =>
                {
                    KavSet banner = new KavSet();
                    banner.Set("system.login_banner", "");
                    wind.MyDispatcher.Set(banner).Wait();
                });
            }
        }

        /// <summary>
        /// Storing a licence key sends it to the clock. The clock's reply arrives later and is
        /// shown in the result label, while the key box is cleared.
        /// </summary>
        [Fact]
        public void MaintenanceTab_AStoredLicenceShowsTheClocksAnswer()
        {
            try
            {
                WithWindow(wind =>
                {
                    MaintenanceTab tab = Tab<MaintenanceTab>(wind);
                    // Brings the maintenance page to the front before its controls are used.
                    Show(tab);
                    TextBox key = Find<TextBox>(tab, "tbLicenceInstall");
                    key.Text = "ABCD-EFGH-1234";
                    Store(wind);
                    Label result = Find<Label>(tab, "lLicenceResult");
                    // The result comes back asynchronously, so the test pumps events until the
                    // label reads "failure".
                    Until(() => result.Text == "failure");
                    Assert.Equal("", key.Text);
                });
            }
            finally
            {
                clock.SetValue("system.licenses.install", "");
            }
        }

        /// <summary>
        /// Two users added before one Store must both reach the clock. Each then logs in with the
        /// password it was given and is told to change it, which is what a new user's must-change
        /// flag gives.
        /// </summary>
        [Fact]
        public void UserTab_TwoUsersAddedInOneStoreAreBothStored()
        {
            try
            {
                WithWindow(wind =>
                {
                    TreeView tree = ShowUsers(Tab<UserTab>(wind));
                    TreeNode admins = tree.Nodes.Cast<TreeNode>().Single(x => x.Text == "admin");
                    foreach (string name in new[] { "fay", "gus" })
                    {
                        Answering(form =>
                        {
                            Find<TextBox>(form, "tbName").Text = name;
                            Find<TextBox>(form, "tbPassword").Text = name + "-Pass1";
                            Find<TextBox>(form, "tbConfirm").Text = name + "-Pass1";
                            Find<Button>(form, "bOK").PerformClick();
                        }, () => Call(Tab<UserTab>(wind), "addClicked", admins.Nodes.Cast<TreeNode>().Last()));
                    }
                    Thread.Sleep(200);
                    // The tab reports its change from a timer, so the sleep and the event pump let
                    // that report land before Store. Otherwise ChangesPending would stay false and
                    // nothing would be sent.
                    Application.DoEvents(); // the tab reports its change from a timer
                    Store(wind);
                });
                var disco = new ClockDiscovery();
                ClockConnectionInfo info = disco.QueryClock((byte)ClockDiscovery.ProtocolMask.Unspecified, "127.0.0.1", 5000).Result;
                info.update_login_info(disco.Ping(info, 5000).Result);
                foreach (string name in new[] { "fay", "gus" })
                {
                    // A fresh discovery and dispatcher per user, with empty metadata, checks the
                    // stored account directly against the clock.
                    var dispatcher = new Dispatcher(disco.GetClockConnection(info), new ObjectMetadata(), name);
                    // In with the password given, and asked to change it as a new user must.
                    Assert.Equal(Result.PASSWORD_CHANGE, dispatcher.Login(false, name, name + "-Pass1", name + "-Pass1").Result);
                    dispatcher.Disassociate(null);
                }
            }
            finally
            {
                // The new users land in slots 3 and 4. Each slot's row status, name and
                // must-change flag is reset to the values written here.
                foreach (string slot in new[] { "3", "4" })
                {
                    clock.SetValue("user.row_status." + slot, "2");
                    clock.SetValue("user.name." + slot, "");
                    clock.SetValue("user.must_change_password." + slot, "false");
                }
            }
        }

        /// <summary>
        /// The readonly group, second in the list, has Read on the Clock area. Choosing Write
        /// stores "3" in that group's clock access, which the finally sets back to "1".
        /// </summary>
        [Fact]
        public void AccessControlTab_StoresAGroupsNewRightsForAnArea()
        {
            try
            {
                WithWindow(wind =>
                {
                    AccessTabView tab = Tab<AccessTabView>(wind);
                    ComboBox groups = Find<ComboBox>(tab, "cbGroups");
                    Assert.Equal(new[] { "admin", "readonly" }, groups.Items.Cast<object>().Select(x => x.ToString()));
                    groups.SelectedIndex = 1;
                    AccessControl rights = Find<Panel>(tab, "pAccess").Controls.OfType<AccessControl>().Single();
                    // The radio list for the Clock area is found at the same index as its label,
                    // so the two lists must stay in step.
                    RadioList clockRights = rights.GetRadioes()[rights.GetLabels().FindIndex(x => x.Text == "Clock")];
                    // The radio buttons sit one level down, inside the radio list's first child
                    // control.
                    RadioButton[] buttons = clockRights.Controls[0].Controls.OfType<RadioButton>().ToArray();
                    Assert.True(buttons.Single(x => x.Text == "Read").Checked);

                    buttons.Single(x => x.Text == "Write").Checked = true;
                    Store(wind);
                });
                Assert.Equal("3", clock.Value("group.access.clock.2"));
            }
            finally
            {
                clock.SetValue("group.access.clock.2", "1");
            }
        }
    
        /// <summary>Runs the window's events until the condition holds (the poll answers from another thread).</summary>
        internal static void Until(Func<bool> condition)
        {
            // Pumps window events every 50 ms for up to 10 seconds. A value that arrives from a
            // background poll can only reach the controls through the message loop.
            for (DateTime end = DateTime.Now.AddSeconds(10); !condition() && DateTime.Now < end; Thread.Sleep(50))
                Application.DoEvents();
            // The condition is checked once more after the loop, so a value that arrives on the
            // last pass still counts.
            Assert.True(condition(), "the window did not show the clock's value");
        }

        /// <summary>
        /// The clock has two keys, so the third key box is disabled. The key is stored as the hex
        /// of its characters: "0123456789abcdef" becomes 30 31 … 66, one pair per character.
        /// </summary>
        [Fact]
        public void NtpServer_ShowsTheClocksKeysAndStoresANewOne()
        {
            try
            {
                WithWindow(wind =>
                {
                    NtpPanelServer server = Tab<NtpPanelServer>(wind);
                    TextBox key = Find<TextBox>(server, "tbKey1");
                    Assert.Equal("ntpkey1", key.Text);
                    Assert.True(Find<TextBox>(server, "tbKey2").Enabled);
                    Assert.False(Find<TextBox>(server, "tbKey3").Enabled); // the clock holds two keys

                    key.Text = "0123456789abcdef";
                    // The caret is put at the end of a 16-character key, so the key press handler
                    // has to decide on a 17th character.
                    key.SelectionStart = key.Text.Length;
                    var press = new KeyPressEventArgs('x');
                    Call(server, "tbKey1_KeyPress", key, press);
                    // The handler marks the key press as Handled, which keeps the character out of
                    // the box.
                    Assert.True(press.Handled, "a 17th byte was let into the key");
                    Store(wind);
                });
                Assert.Equal("30313233343536373839616263646566", clock.Value("ntp.key.value.1"));
            }
            finally
            {
                // Writes the first key back in the clock's hex form.
                clock.SetValue("ntp.key.value.1", "6e74706b657931");
            }
        }

        /// <summary>
        /// Offset and request counts are live values, so Until waits for the first poll's answer.
        /// The new peer address is stored as dotted text.
        /// </summary>
        [Fact]
        public void NtpClient_ShowsTheLiveOffsetAndStoresANewPeer()
        {
            try
            {
                WithWindow(wind =>
                {
                    NtpPanelClient client = Tab<NtpPanelClient>(wind);
                    Until(() => Find<Label>(client, "fOffsetFromServer").Text == "-1.5 uS (Synced)");
                    Assert.Equal("12 / 11", Find<Label>(client, "fRequestsSent").Text);
                    var peer = Find<IPAddressControlLib.IPAddressControl>(client, "ipServer");
                    Assert.Equal("192.168.1.10", peer.Text);

                    // Sets the address through its bytes rather than its text, so each field of
                    // the control is filled.
                    peer.SetAddressBytes(new byte[] { 10, 0, 0, 5 });
                    Store(wind);
                });
                Assert.Equal("10.0.0.5", clock.Value("ntp.peer.ipv4.address"));
            }
            finally
            {
                clock.SetValue("ntp.peer.ipv4.address", "192.168.1.10");
            }
        }

        /// <summary>
        /// Port state and grandmaster come from the status view and arrive with a poll. The
        /// peer-to-peer profile button overrides the domain just typed with its own 0, and also
        /// sets the port's delay mechanism and announce interval that are checked after Store.
        /// </summary>
        [Fact]
        public void Ptp_ShowsThePortStatusAndStoresAProfile()
        {
            try
            {
                WithWindow(wind =>
                {
                    PtpTab ptp = Tab<PtpTab>(wind);
                    Until(() => Find<TextBox>(wind.FindTabs<PtpPanelView>(null).Single(), "tbPortState").Text == "Slave");
                    Assert.Equal(clock.Value("ptp.parent.gm_identity"), Find<TextBox>(wind.FindTabs<PtpPanelView>(null).Single(), "tbGrandmaster").Text);
                    CheckBox enable = Find<CheckBox>(ptp, "cbEnablePTP");
                    Assert.False(enable.Checked);
                    NumericUpDown domain = Find<NumericUpDown>(Tab<PtpPanelConfig>(wind), "nudDomain");
                    // Domain 256 is past the control's range, so assigning it throws.
                    Assert.Throws<ArgumentOutOfRangeException>(() => domain.Value = 256);

                    enable.Checked = true;
                    domain.Value = 3;
                    Call(ptp, "btnProfileP2P_Click", ptp, EventArgs.Empty);
                    Assert.Equal(0, domain.Value); // the profile's domain
                    Store(wind);
                });
                Assert.Equal("true", clock.Value("ptp.enable"));
                Assert.Equal("2", clock.Value("ptp.port.delay_mechanism.1")); // peer-to-peer
                Assert.Equal("1", clock.Value("ptp.port.log_announce_interval.1"));
            }
            finally
            {
                clock.SetValue("ptp.enable", "false");
                clock.SetValue("ptp.port.delay_mechanism.1", "0");
                clock.SetValue("ptp.port.log_announce_interval.1", "0");
            }
        }

        /// <summary>
        /// The maximum authenticated access list is offset from the clock's numbers: the clock's 3
        /// shows as index 2, and index 1 is stored as "1". The finally puts back 3.
        /// </summary>
        [Fact]
        public void Snmp_ShowsTheCommunitiesAndStoresTheAuthenticatedAccess()
        {
            try
            {
                WithWindow(wind =>
                {
                    SNMPNewTab snmp = Tab<SNMPNewTab>(wind);
                    Assert.Equal("public", Find<TextBox>(snmp, "tbPublicCommunityName").Text);
                    Assert.Equal("readonly", Find<ComboBox>(snmp, "cbPublicCommunityGroup").Text);
                    ComboBox access = Find<ComboBox>(snmp, "cbMaxAuthAccess");
                    Assert.Equal(2, access.SelectedIndex); // read/write, as the clock's 3

                    access.SelectedIndex = 1;
                    Store(wind);
                });
                Assert.Equal("1", clock.Value("snmp.maximum_authenticated_access"));
            }
            finally
            {
                clock.SetValue("snmp.maximum_authenticated_access", "3");
            }
        }

        /// <summary>
        /// Subscriptions are rows keyed by slot, held in each item's Tag. Row 1 is already present,
        /// a new row fills slot 2, and removing it stores slot 2's address as 0.0.0.0.
        /// </summary>
        [Fact]
        public void Notifications_SubscriptionsAreAddedEditedAndRemoved()
        {
            try
            {
                WithWindow(wind =>
                {
                    NotificationsTab tab = Tab<NotificationsTab>(wind);
                    Show(tab);
                    ListView list = Find<ListView>(tab, "lvSubscription");
                    Assert.Equal(new[] { "127.0.0.1" }, list.Items.Cast<ListViewItem>().Select(x => x.SubItems[1].Text));
                    // The syslog facility control rejects 200 as out of range.
                    Assert.Throws<ArgumentOutOfRangeException>(() => Find<NumericUpDown>(tab, "nudSyslogFacility").Value = 200);

                    Answering(form =>
                    {
                        Find<IPAddressControlLib.IPAddressControl>(form, "ipAddress").SetAddressBytes(new byte[] { 10, 0, 0, 9 });
                        Find<TextBox>(form, "tbSecurityName").Text = "ops";
                        Find<Button>(form, "bOK").PerformClick();
                    }, () => Call(tab, "AddSubscription", tab, EventArgs.Empty));
                    // Both Selected and Focused are set because the edit handler acts on the
                    // selected, focused row.
                    list.Items[0].Selected = list.Items[0].Focused = true;
                    Answering(form =>
                    {
                        Assert.Equal("admin", Find<TextBox>(form, "tbSecurityName").Text);
                        // With every slot in use, the edit dialog still offers more than one type,
                        // so an existing row can change its type.
                        Assert.True(Find<ComboBox>(form, "cbType").Items.Count > 1); // a full list still lets a row change its type
                        Find<TextBox>(form, "tbSecurityName").Text = "monitor";
                        Find<Button>(form, "bOK").PerformClick();
                    }, () => Call(tab, "EditSubscription", tab, EventArgs.Empty));
                    Store(wind);
                    // Read straight after Store, while the window is still open, to show the first
                    // store landed before the removal is tried.
                    Assert.Equal("10.0.0.9", clock.Value("subscription.ipv4_address.2"));
                    Assert.Equal("ops", clock.Value("subscription.security_name.2"));
                    Assert.Equal("monitor", clock.Value("subscription.security_name.1"));

                    // The tree is rebuilt after a store, so the added row is found again by its
                    // slot tag rather than kept from before.
                    ListViewItem added = list.Items.Cast<ListViewItem>().Single(x => (int)x.Tag == 2);
                    added.Selected = added.Focused = true;
                    Call(tab, "RemoveSubscription", tab, EventArgs.Empty);
                    Assert.Equal(1, list.Items.Count);
                    Store(wind);
                });
                // Clearing a removed subscription's address is how the clock records that slot 2
                // is gone.
                Assert.Equal("0.0.0.0", clock.Value("subscription.ipv4_address.2"));
            }
            finally
            {
                clock.SetValue("subscription.security_name.1", "admin");
                clock.SetValue("subscription.type.2", "0");
                clock.SetValue("subscription.ipv4_address.2", "0.0.0.0");
                clock.SetValue("subscription.security_name.2", "");
            }
        }

        /// <summary>
        /// The product's port list must hold exactly these page types in this order, and the IRIG
        /// page must hold exactly an IRIG-B and a DCF77 tab.
        /// </summary>
        [Fact]
        public void IoTab_ShowsTheProductsPortsAndStoresAnIrigBOption()
        {
            try
            {
                WithWindow(wind =>
                {
                    PortsTab ports = Tab<PortsTab>(wind);
                    Assert.Equal("PulsePort PulsePort SerialPort AMIRIGPortNoConfig AlarmNoConfigPort AlarmNoConfigPort AlarmNoConfigPort AlarmNoConfigPort PulsePort AMIRIGPortNoConfig TelecomPort",
                        string.Join(" ", Find<ListBox>(ports, "portlistBox").Items.Cast<object>().Select(x => x.GetType().Name)));
                    Assert.Equal(new[] { "IRIG-B", "DCF77" }, Find<TabControl>(ports, "tcIrig").TabPages.Cast<TabPage>().Select(x => x.Text));
                    CheckBox utc = Find<CheckBox>(Tab<IRIGB_SubTab>(wind), "cbUseUtcTime");
                    Assert.False(utc.Checked);

                    utc.Checked = true;
                    Store(wind);
                });
                Assert.Equal("true", clock.Value("output.irig.use_utc_time.1"));
            }
            finally
            {
                clock.SetValue("output.irig.use_utc_time.1", "false");
            }
        }

        /// <summary>
        /// The first pulse port shows the clock's frequency 1. Picking "10" from the list stores
        /// "10" on port 1.
        /// </summary>
        [Fact]
        public void IoTab_ShowsAPulsePortAndStoresItsPulseFrequency()
        {
            try
            {
                WithWindow(wind =>
                {
                    ListBox list = Find<ListBox>(Tab<PortsTab>(wind), "portlistBox");
                    PulsePort port = list.Items.OfType<PulsePort>().First();
                    list.SelectedItem = port;
                    // Selecting the list item alone may not bring its page forward, so Show
                    // selects the tab pages above the port and pumps events.
                    Show(port);
                    Assert.True(port.Visible, "the pulse port page is not shown");
                    ComboBox frequency = Find<ComboBox>(port, "cbFrequency");
                    Assert.Equal("1", frequency.Text); // pulses a second, as the clock's base 3

                    frequency.SelectedItem = "10";
                    Store(wind);
                });
                Assert.Equal("10", clock.Value("output.pulse.frequency.1"));
            }
            finally
            {
                clock.SetValue("output.pulse.frequency.1", "1");
            }
        }

        /// <summary>
        /// Each UTC clock click moves through Digital24, Analog, Digital12 and back to Digital24,
        /// swapping which control is visible. The DST end month and the source priority order are
        /// then changed and stored.
        /// </summary>
        [Fact]
        public void ClockTab_ClocksCycleOnClickAndTheDstRuleAndSourcePriorityAreStored()
        {
            try
            {
                WithWindow(wind =>
                {
                    TimeTab tab = Tab<TimeTab>(wind);
                    var digital = Find<DigitalClockControl>(tab, "UTCdigitalTime");
                    var analog = Find<AnalogClockControl>(tab, "UTCanalogTime");
                    // The clock face in use is a private field, so it is read through reflection.
                    FieldInfo type = typeof(TimeTab).GetField("UTCtype", BindingFlags.NonPublic | BindingFlags.Instance);
                    Assert.True(digital.Visible && (ClockType)type.GetValue(tab) == ClockType.Digital24);
                    Call(tab, "OnUtcClick");
                    Assert.True(analog.Visible && !digital.Visible && (ClockType)type.GetValue(tab) == ClockType.Analog);
                    Call(tab, "OnUtcClick");
                    Assert.True(digital.Visible && !analog.Visible && (ClockType)type.GetValue(tab) == ClockType.Digital12);
                    Call(tab, "OnUtcClick");
                    Assert.True(digital.Visible && (ClockType)type.GetValue(tab) == ClockType.Digital24);

                    DST_end_selection end = Find<DST_end_selection>(tab, "dstEnd");
                    Assert.Equal(10, end.GetTime().Month);
                    // The month list starts at January as index 0, so index 10 is November and is
                    // stored as month 11.
                    Find<ComboBox>(end, "cbMonth").SelectedIndex = 10; // November
                    ComboBox[] priority = Find<FlowLayoutPanel>(tab, "flowPriority").Controls.OfType<ComboBox>().ToArray();
                    Assert.Equal(new[] { "GNSS", "PTP", "NTP" }, priority.Select(x => x.Text));
                    // Choosing NTP for the first box moves the other two sources down one place.
                    // The stored priorities are then 1, 2 and 0 for trimble, ptp and ntp, with 0
                    // first.
                    priority[0].SelectedIndex = 2; // NTP first: the others move down
                    Assert.Equal(new[] { "NTP", "GNSS", "PTP" }, priority.Select(x => x.Text));
                    Store(wind);
                });
                Assert.Equal("11", clock.Value("localtime.ldt_off.month"));
                Assert.Equal(new[] { "1", "2", "0" }, new[] { "trimble", "ptp", "ntp" }.Select(x => clock.Value("source." + x + ".priority")));
            }
            finally
            {
                clock.SetValue("localtime.ldt_off.month", "10");
                clock.SetValue("source.trimble.priority", "0");
                clock.SetValue("source.ptp.priority", "1");
                clock.SetValue("source.ntp.priority", "2");
            }
        }

        /// <summary>
        /// Choosing Japan in the lookup dialog sets both offsets to +9 hours: index 48 + 36 at 15
        /// minutes a step, which is 540 minutes. Daylight saving is 0, so the daylight offset is
        /// also stored as 540.
        /// </summary>
        [Fact]
        public void ClockTab_TimeZoneLookupFillsTheOffsetsAndRulesOfTheChosenZone()
        {
            try
            {
                WithWindow(wind =>
                {
                    TimeTab tab = Tab<TimeTab>(wind);
                    Answering(form =>
                    {
                        ComboBox zones = Find<ComboBox>(form, "cbtimeZone");
                        // Japan: nine hours ahead, no daylight saving (Mono names zones by abbreviation).
                        zones.SelectedItem = zones.Items.Cast<object>().First(x => x.ToString() == "JST" || x.ToString().Contains("Tokyo"));
                        Find<Button>(form, "bOK").PerformClick();
                    }, () => Call(tab, "bLookupTimezone_Click", tab, EventArgs.Empty));
                    Assert.Equal(48 + 36, Find<ComboBox>(tab, "cbLstOffset").SelectedIndex);
                    Assert.Equal(0, Find<NumericUpDown>(tab, "nudDaylightSaving").Value);
                    Store(wind);
                });
                Assert.Equal(new[] { "540", "540" }, new[] { clock.Value("localtime.lst_offset"), clock.Value("localtime.ldt_offset") });
            }
            finally
            {
                // The lookup rewrites the daylight-saving start and end rules as well as the
                // offsets, so every localtime field it can touch is put back.
                foreach (string[] x in new[] { new[] { "lst_offset", "0" }, new[] { "ldt_offset", "60" }, new[] { "ldt_on.month", "3" }, new[] { "ldt_on.instance", "5" }, new[] { "ldt_on.time.hour", "1" },
                    new[] { "ldt_off.month", "10" }, new[] { "ldt_off.instance", "5" }, new[] { "ldt_off.time.hour", "2" }, new[] { "ldt_on.day_of_week", "1" }, new[] { "ldt_off.day_of_week", "1" } })
                    clock.SetValue("localtime." + x[0], x[1]);
            }
        }

        /// <summary>
        /// The test source is armed for a fixed UTC time. The clock then holds state "2", and a
        /// time equal to the seconds since 1970 plus 18.
        /// </summary>
        [Fact]
        public void ClockTab_TestSourceIsArmedForTheChosenTime()
        {
            var start = new DateTime(2030, 1, 2, 3, 4, 5, DateTimeKind.Utc);
            try
            {
                WithWindow(wind =>
                {
                    TimeTab tab = Tab<TimeTab>(wind);
                    Answering(form =>
                    {
                        // Answers only the configuration dialog, so any other form that opens is
                        // left alone.
                        if (!(form is TestSourceConfiguration))
                            return;
                        Find<DateTimePicker>(form, "dtpTime").Value = start;
                        Find<Button>(form, "bStart").PerformClick();
                    }, () => Call(tab, "bTestMode_Click", tab, EventArgs.Empty));
                    // Arming must finish within the click: no busy window may still be open when
                    // it returns.
                    Assert.Empty(Application.OpenForms.OfType<CommsActionInProgress>());
                });
                Assert.Equal("2", clock.Value("source.test.state"));
                // Computes the expected time from the chosen DateTime, not from a constant, so the
                // two cannot drift apart.
                Assert.Equal(((long)(start - new DateTime(1970, 1, 1)).TotalSeconds + 18).ToString(), clock.Value("source.test.time"));
            }
            finally
            {
                clock.SetValue("source.test.state", "0");
                clock.SetValue("source.test.time", "0");
            }
        }

        /// <summary>The tab brought to the front, as clicks on its page (and the pages around it) do.</summary>
        internal static void Show(Control tab)
        {
            // Walks up from the control and selects every TabPage on the way in its parent
            // TabControl, so nested pages are all brought forward. It assumes each TabPage's
            // parent is a TabControl.
            for (Control page = tab; page != null; page = page.Parent)
                if (page is TabPage)
                    ((TabControl)page.Parent).SelectedTab = (TabPage)page;
            Application.DoEvents();
        }

        static TreeView ShowUsers(UserTab tab)
        {
            Show(tab);
            return Find<TreeView>(tab, "tvUser");
        }

        static void Select(UserTab tab, TreeNode node)
        {
            // Setting SelectedNode alone does not call the tab's handler here, so the handler is
            // called directly with the same node.
            node.TreeView.SelectedNode = node;
            Call(tab, "tvUser_AfterSelect", node.TreeView, new TreeViewEventArgs(node));
        }

        /// <summary>
        /// A rename to an existing name ("admin") is cancelled, and a rename to "oper" is kept. A
        /// session timeout of 10 on the group is stored as 600 seconds, and a minimum password
        /// length of 10 is stored. The user is given a new password and dragged into the admin
        /// group, which stores user.group.2 as "0".
        /// </summary>
        [Fact]
        public void UserTab_RenamesAndMovesAUserSetsItsPasswordAndTheGroupAndPasswordPolicies()
        {
            try
            {
                WithWindow(wind =>
                {
                    UserTab tab = Tab<UserTab>(wind);
                    TreeView tree = ShowUsers(tab);
                    TreeNode readonlyGroup = tree.Nodes.Cast<TreeNode>().Single(x => x.Text == "readonly");
                    TreeNode user = readonlyGroup.Nodes[0];
                    Assert.Equal("operator", user.Text);
                    // BeginEdit puts the node into label edit, so the AfterLabelEdit handler sees
                    // a live edit to accept or cancel.
                    user.BeginEdit();
                    var refused = new NodeLabelEditEventArgs(user, "admin");
                    Call(tab, "tvUser_AfterLabelEdit", tree, refused);
                    Assert.True(refused.CancelEdit, "a second user named admin was let in");
                    Call(tab, "tvUser_AfterLabelEdit", tree, new NodeLabelEditEventArgs(user, "oper"));

                    Select(tab, readonlyGroup);
                    Find<NumericUpDown>(tab, "nudSessionTimeout").Value = 10;
                    Find<NumericUpDown>(tab, "nudPasswordLength").Value = 10;
                    Select(tab, user);
                    Answering(form =>
                    {
                        Find<TextBox>(form, "tbNew").Text = "Oper-pass-2";
                        Find<TextBox>(form, "tbConfirm").Text = "Oper-pass-2";
                        Find<Button>(form, "bOK").PerformClick();
                    }, () => Find<CheckBox>(tab, "btnAuthPass").Checked = true);

                    TreeNode admins = tree.Nodes.Cast<TreeNode>().Single(x => x.Text == "admin");
                    // The drop point is 2 pixels inside the admin node's bounds, converted to
                    // screen coordinates because DragEventArgs carries screen positions.
                    Point drop = tree.PointToScreen(new Point(admins.Bounds.Left + 2, admins.Bounds.Top + 2));
                    Call(tab, "tvUser_DragDrop", tree, new DragEventArgs(new DataObject(user), 0, drop.X, drop.Y, DragDropEffects.Move, DragDropEffects.Move));
                    Assert.Same(admins, user.Parent);
                    Thread.Sleep(200);
                    Application.DoEvents();
                    Store(wind);
                });
                Assert.Equal(new[] { "oper", "0", "600", "10" }, new[] { "user.name.2", "user.group.2", "group.session_timeout.2", "system.security_policy.password.min_length" }.Select(clock.Value));
                var disco = new ClockDiscovery();
                ClockConnectionInfo info = disco.QueryClock((byte)ClockDiscovery.ProtocolMask.Unspecified, "127.0.0.1", 5000).Result;
                info.update_login_info(disco.Ping(info, 5000).Result);
                var dispatcher = new Dispatcher(disco.GetClockConnection(info), new ObjectMetadata(), "oper");
                // Any result other than AUTH_FAILURE shows the new password was accepted. A
                // must-change answer also passes.
                Assert.NotEqual(Result.AUTH_FAILURE, dispatcher.Login(false, "oper", "Oper-pass-2", "Oper-pass-2").Result);
                dispatcher.Disassociate(null);
            }
            finally
            {
                // Puts back the user's name, group, must-change flag and password, the group's 300
                // timeout and the policy's minimum length of 8.
                clock.SetValue("user.name.2", "operator");
                clock.SetValue("user.group.2", "1");
                clock.SetValue("user.must_change_password.2", "false");
                clock.SetValue("group.session_timeout.2", "300");
                clock.SetValue("system.security_policy.password.min_length", "8");
                clock.SetPassword("operator", "Operator1");
            }
        }

        /// <summary>
        /// Deleting a user removes it from the tree at once. After Store, the clock's row status
        /// for slot 2 is no longer "1".
        /// </summary>
        [Fact]
        public void UserTab_RemovesAUserFromTheTreeAndTheClock()
        {
            try
            {
                WithWindow(wind =>
                {
                    UserTab tab = Tab<UserTab>(wind);
                    TreeView tree = ShowUsers(tab);
                    Select(tab, tree.Nodes.Cast<TreeNode>().Single(x => x.Text == "readonly").Nodes[0]);
                    Call(tab, "bDelUser_Click", tab, EventArgs.Empty);
                    Assert.DoesNotContain("operator", tree.Nodes.Cast<TreeNode>().SelectMany(x => x.Nodes.Cast<TreeNode>()).Select(x => x.Text));
                    Thread.Sleep(200);
                    Application.DoEvents();
                    Store(wind);
                });
                Assert.NotEqual("1", clock.Value("user.row_status.2"));
            }
            finally
            {
                // Rewrites every field of user slot 2 with the values given here, then sets the
                // operator's password again.
                foreach (string[] x in new[] { new[] { "row_status", "1" }, new[] { "name", "operator" }, new[] { "group", "1" }, new[] { "must_change_password", "false" },
                    new[] { "auth_protocol", "1.3.6.1.6.3.10.1.1.2" }, new[] { "priv_protocol", "1.3.6.1.6.3.10.1.2.1" } })
                    clock.SetValue("user." + x[0] + ".2", x[1]);
                clock.SetPassword("operator", "Operator1");
            }
        }

        /// <summary>
        /// A renamed group is stored under the same slot. A group that still holds a user is not
        /// deleted. Once its user is removed, deleting the group stores an empty name.
        /// </summary>
        [Fact]
        public void UserTab_RenamesAGroupAndDeletesItOnceEmptied()
        {
            try
            {
                WithWindow(wind =>
                {
                    UserTab tab = Tab<UserTab>(wind);
                    TreeView tree = ShowUsers(tab);
                    TreeNode group = tree.Nodes.Cast<TreeNode>().Single(x => x.Text == "readonly");
                    group.BeginEdit();
                    Call(tab, "tvUser_AfterLabelEdit", tree, new NodeLabelEditEventArgs(group, "viewers"));
                    Thread.Sleep(200);
                    Application.DoEvents();
                    Store(wind);
                    Assert.Equal("viewers", clock.Value("group.name.2"));

                    // After a store the tree is rebuilt from the clock, so the group node is
                    // looked up again by its new name.
                    group = tree.Nodes.Cast<TreeNode>().Single(x => x.Text == "viewers"); // the tree is built again from the clock
                    Select(tab, group);
                    Call(tab, "bDelGroup_Click", tab, EventArgs.Empty);
                    Assert.Contains(group, tree.Nodes.Cast<TreeNode>()); // it still holds the operator
                    Select(tab, group.Nodes[0]);
                    Call(tab, "bDelUser_Click", tab, EventArgs.Empty);
                    Select(tab, group);
                    Call(tab, "bDelGroup_Click", tab, EventArgs.Empty);
                    Assert.DoesNotContain(group, tree.Nodes.Cast<TreeNode>());
                    Thread.Sleep(200);
                    Application.DoEvents();
                    Store(wind);
                });
                Assert.Equal("", clock.Value("group.name.2"));
            }
            finally
            {
                clock.SetValue("group.name.2", "readonly");
                // The public community's group is set to "1" again, along with group 2's name and
                // user slot 2's fields.
                clock.SetValue("snmp.community_group.public", "1"); // moved off the deleted group
                foreach (string[] x in new[] { new[] { "row_status", "1" }, new[] { "name", "operator" }, new[] { "group", "1" }, new[] { "must_change_password", "false" },
                    new[] { "auth_protocol", "1.3.6.1.6.3.10.1.1.2" }, new[] { "priv_protocol", "1.3.6.1.6.3.10.1.2.1" } })
                    clock.SetValue("user." + x[0] + ".2", x[1]);
                clock.SetPassword("operator", "Operator1");
            }
        }

        static Bitmap Paint(Control control)
        {
            // Paints onto a white bitmap by calling the control's protected OnPaint with a clip
            // covering the whole control, so no window has to be shown.
            var bitmap = new Bitmap(control.Width, control.Height);
            using (Graphics g = Graphics.FromImage(bitmap))
            {
                g.Clear(Color.White);
                control.GetType().GetMethod("OnPaint", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(control, new object[] { new PaintEventArgs(g, new Rectangle(Point.Empty, control.Size)) });
            }
            return bitmap;
        }

        /// <summary>
        /// The GPS tab is WPF and is left out under Mono; its statistics page and the charts are
        /// WinForms and are built here directly.
        /// </summary>
        [Fact]
        public void GpsStatisticsPage_FoldsTheSatelliteUsageIntoThePieAndTheChartsDrawIt()
        {
            // Builds the statistics page directly with 14 satellites. A usage value of i is given
            // to satellite i, and each pie slice sums a range of them: 0, then 1–3 = 6, then 4–8 =
            // 30, then 9–13 = 55.
            KavSet config = new KavSet();
            config.Set("system.protocol_version", 2);
            var logger = new GPSDataLogger(14);
            using (var page = new GPSStatisticsTab(config, (name, from, too) => false, logger))
            {
                // A start 90 minutes before the last sample gives "1 Hour, 30 Minutes, and 00
                // second."
                logger.testStarted = DateTime.Now.AddMinutes(-90);
                logger.lastSample = DateTime.Now;
                for (int i = 0; i < 14; i++)
                    logger.usage[i] = (uint)i;
                // Raises the logger's update by hand so the page folds the usage into the pie and
                // refreshes the running time.
                logger.satelliteStatsUpdated(logger, EventArgs.Empty);

                PieChart pie = Find<PieChart>(page, "pieAvailability");
                Assert.Equal(new double[] { 0, 1 + 2 + 3, 4 + 5 + 6 + 7 + 8, 9 + 10 + 11 + 12 + 13 }, pie.values);
                Assert.Equal("1 Hour, 30 Minutes, and 00 second.", Find<Label>(page, "lRunningFor").Text);

                pie.Size = new Size(100, 100);
                // On a 100 by 100 pie, the pixel at (30, 20) lies in the largest slice, which
                // holds 55 of 91.
                using (Bitmap drawn = Paint(pie))
                {
                    // The largest slice (usage 9 and up) starts at the top and runs clockwise.
                    Assert.Equal(pie.colours[3].ToArgb(), drawn.GetPixel(30, 20).ToArgb());
                }
            }

            var sky = new SkyChart { Size = new Size(200, 200) };
            using (Bitmap empty = Paint(sky))
            {
                // The pixel is compared before and after UpdateSatPos(5, 90, 30, true). With 90
                // passed, the sine is 1, so x sits right of centre by 60/91 of the radius of 100.
                // That is about 65.9 pixels, so x = 165, and y is taken from the chart's own y(90,
                // 30).
                sky.UpdateSatPos(5, 90, 30, true);
                using (Bitmap withSatellite = Paint(sky))
                {
                    int x = (int)(Math.Sin(Math.PI / 2) * (60.0 / 91.0) * 100 + 100), y = (int)sky.y(90, 30);
                    Assert.NotEqual(empty.GetPixel(x, y).ToArgb(), withSatellite.GetPixel(x, y).ToArgb());
                }
            }
            sky.Dispose();
        }
    }
}
