/*
 * Drives the clock window's toolbar handlers against the fixture's clock, with reflection standing
 * in for button clicks. LogIn and Open repeat the main window's Configure path to get a logged-in
 * Dispatcher and a shown UnitWind. WithWindow wraps each test in that setup and restores the unit
 * name afterwards. A handler runs synchronously through Click while a Dialogs instance works
 * through a queue of steps on a WinForms timer, each step answering one modal form. The Press,
 * PickFile, FilePassword and ChangeWindow helpers build those steps, and AllControls lets them
 * search a form's nested controls.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using ClockStandIn;
using Comms;
using KAV;
using Solrenor.UnitWindow;
using Xunit;

namespace ValvaVia.Tests
{
    /// <summary>
    /// The clock window's toolbar jobs, through UnitWind's own handlers as the main window's
    /// Configure opens it, against the stand-in clock. The dialogs a handler opens are answered
    /// from a timer on the same thread while the handler waits in them.
    /// </summary>
    [Collection("StandIn")]
    public class ClockWindowToolbarTests
    {
        /// <summary>
        /// Credentials every test logs in with; the password-change test changes this password and
        /// puts it back through SetPassword in its finally block.
        /// </summary>
        const string Admin = "admin", AdminPassword = "Password";
        /// <summary>
        /// Clock shared through the StandIn collection, whose values the tests set directly and
        /// read back to check what a handler wrote.
        /// </summary>
        readonly StandInClock clock;

        /// <summary>
        /// xUnit passes the StandIn collection's fixture, so every test in the collection uses the
        /// same clock.
        /// </summary>
        public ClockWindowToolbarTests(StandInFixture fixture)
        {
            clock = fixture.Clock;
        }

        /// <summary>Configure's log-in: ping, the log-in dialog's request for comms, the log-in.</summary>
        static Dispatcher LogIn(string user, string password)
        {
            // Query, then Ping, then GetClockConnection: the ping result goes into the info
            // through update_login_info before the connection is built from that info.
            var disco = new ClockDiscovery();
            ClockConnectionInfo info = disco.QueryClock((byte)ClockDiscovery.ProtocolMask.Unspecified, "127.0.0.1", 5000).Result;
            info.update_login_info(disco.Ping(info, 5000).Result);
            ClockConnection conn = disco.GetClockConnection(info);
            Assert.Equal(Result.OK, conn.RefreshMetadata(CancellationToken.None).Result);
            var dispatcher = new Dispatcher(conn, Program.MyMetadata, user);
            // A refused log-in fails this Assert.Equal, which throws Xunit.Sdk.EqualException; the
            // password-change test depends on that exception type.
            Assert.Equal(Result.OK, dispatcher.Login(false, user, password, password).Result);
            return dispatcher;
        }

        /// <summary>The rest of MainWind.pbConfigure_Click: banner, GetAll, the window and its timeout.</summary>
        static UnitWind Open(Dispatcher dispatcher)
        {
            // The banner is read on its own first so that its text and access can be restored
            // after GetAll fills a new set.
            KavSet banner = new KavSet("system.login_banner");
            KavElement.AccessType oldAccess = KavElement.AccessType.ReadOnly;
            string text = null;
            // If Get fails or the key is not accessible, text stays null and oldAccess stays
            // ReadOnly, which leads to the else branch below.
            if (dispatcher.Get(banner).Result == Result.OK && banner.Accessable("system.login_banner"))
            {
                if (banner["system.login_banner"].IsSet())
                {
                    text = banner["system.login_banner"].String;
                }
                oldAccess = banner["system.login_banner"].Access;
            }
            // GetAll must succeed; every tab of the window is built from this set.
            KavSet config = new KavSet();
            Assert.Equal(Result.OK, dispatcher.GetAll(config).Result);
            if (text != null)
            {
                // A banner that was read is copied back with its old access, tagged with the
                // ConfigTool and ValueSet sources.
                config.Set("system.login_banner", text);
                config.SetAccess("system.login_banner", oldAccess, KavElement.SourceSubsystem.ConfigTool | KavElement.SourceSubsystem.ValueSet);
            }
            else if (config.ContainsKey("file.size.user"))
            {
                // Without a banner, an empty one is added only when the set has file.size.user,
                // tagged with ConfigTool and Network instead.
                config.Set("system.login_banner", string.Empty);
                config.SetAccess("system.login_banner", oldAccess, KavElement.SourceSubsystem.ConfigTool | KavElement.SourceSubsystem.Network);
            }
            // Zero for an insecure connection or an unreadable session_timeout, otherwise the
            // value times 1000: a session_timeout of 300 gives 300000.
            int timeout = dispatcher.ConnectionInfo.Insecure || !config.Accessable("user.own.session_timeout") ? 0 : config["user.own.session_timeout"].Int32 * 1000;
            var editor = new UnitWind(dispatcher, config, null);
            // The timeout is attached to the dispatcher before the window is shown.
            dispatcher.SetTimeout(editor, timeout);
            editor.Show();
            // Pumps pending messages so the window is built and visible before a test reads its
            // controls.
            Application.DoEvents();
            return editor;
        }

        /// <summary>
        /// Calls a private handler with the window as sender, as a button click would; it returns
        /// only after the handler ends, so any dialogs it opens must be answered by a running
        /// Dialogs instance.
        /// </summary>
        internal static void Click(UnitWind editor, string handler)
        {
            typeof(UnitWind).GetMethod(handler, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(editor, new object[] { editor, EventArgs.Empty });
        }

        /// <summary>
        /// Reads a private or public instance field by name and casts it to T; a wrong name or type
        /// throws.
        /// </summary>
        internal static T Field<T>(UnitWind editor, string name)
        {
            return (T)typeof(UnitWind).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Public).GetValue(editor);
        }

        /// <summary>
        /// Answers the dialogs a handler opens, in order: each step is offered the open modal
        /// forms (the newest first) and returns true once it has dealt with one. A dialog left
        /// unanswered for 30 s is closed, and what it showed is kept in Seen, so the test fails
        /// rather than hangs.
        /// </summary>
        internal sealed class Dialogs : IDisposable
        {
            /// <summary>
            /// A Forms timer ticks on the UI thread, so it keeps firing inside the modal loop of a
            /// dialog the handler waits in.
            /// </summary>
            readonly System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer { Interval = 100 };
            /// <summary>
            /// Steps are matched strictly in order; only the head of the queue is ever tried.
            /// </summary>
            readonly Queue<Func<Form, bool>> steps;
            /// <summary>
            /// One entry per answered dialog in order, so tests index it: Seen[2] is the third
            /// dialog answered.
            /// </summary>
            public readonly List<string> Seen = new List<string>();
            /// <summary>
            /// Reset on each answered or force-closed dialog; the 30 s limit counts from here.
            /// </summary>
            DateTime lastStep = DateTime.Now;

            public Dialogs(params Func<Form, bool>[] steps)
            {
                this.steps = new Queue<Func<Form, bool>>(steps);
                timer.Tick += (s, e) =>
                {
                    // OpenForms lists forms in the order they opened, so reversing it tries the
                    // newest, topmost one first.
                    foreach (Form form in Application.OpenForms.Cast<Form>().Reverse().ToList())
                    {
                        // The main window and the clock window are neither visible modal forms, so
                        // only dialogs are considered.
                        if (!form.Visible || !form.Modal)
                        {
                            continue;
                        }
                        // Described before the step runs, so Seen keeps what the dialog showed
                        // before the step filled or pressed anything.
                        string shown = Describe(form);
                        // A step returns false for a form it does not recognise; the step stays
                        // queued and is tried again on the next tick.
                        if (this.steps.Count > 0 && this.steps.Peek()(form))
                        {
                            Seen.Add(shown);
                            this.steps.Dequeue();
                            lastStep = DateTime.Now;
                        }
                        else if (DateTime.Now - lastStep > TimeSpan.FromSeconds(30))
                        {
                            // Records the unanswered dialog's controls and their text so a failed
                            // test shows what was on screen.
                            Seen.Add("unanswered " + shown + " " + string.Join(",", AllControls(form).Select(x => x.GetType().Name + "=" + x.Text)));
                            // Cancelling closes the modal dialog, so the handler returns and the
                            // test fails on its asserts instead of hanging.
                            form.DialogResult = DialogResult.Cancel;
                            form.Close();
                            lastStep = DateTime.Now;
                        }
                        // Each tick handles only the newest modal form; anything under it waits
                        // for later ticks.
                        break;
                    }
                };
                timer.Start();
            }

            /// <summary>
            /// Steps not yet matched; tests assert 0 to show that every expected dialog appeared.
            /// </summary>
            public int Left { get { return steps.Count; } }

            /// <summary>
            /// Stopping the timer drops any steps still queued.
            /// </summary>
            public void Dispose()
            {
                timer.Dispose();
            }
        }

        /// <summary>The form's type and title, and for a message box its text.</summary>
        static string Describe(Form form)
        {
            // Message boxes keep their text in a private msgbox_text field; forms without that
            // field are described by the text of all their labels.
            FieldInfo text = form.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance);
            return string.Format("{0}: {1}: {2}", form.GetType().Name, form.Text, text != null ? text.GetValue(form) : string.Join(" ", AllControls(form).OfType<Label>().Select(x => x.Text)));
        }

        /// <summary>A step that presses the button with that text on a form of that type name.</summary>
        internal static Func<Form, bool> Press(string formType, string button, Action<Form> before = null)
        {
            return form =>
            {
                if (form.GetType().Name != formType)
                {
                    return false;
                }
                // Mnemonic ampersands are removed, so "&OK" matches "OK".
                Button b = AllControls(form).OfType<Button>().FirstOrDefault(x => x.Text.Replace("&", "") == button);
                if (b == null)
                {
                    return false;
                }
                // The before action runs only on a matching form, before the click; tests use it
                // to fill fields or read the dialog.
                if (before != null)
                {
                    before(form);
                }
                b.PerformClick();
                return true;
            };
        }

        /// <summary>A step that types the password into a ConfigPassword dialog and presses OK.</summary>
        static Func<Form, bool> FilePassword(string password)
        {
            // Single throws unless the dialog has exactly one text box.
            return Press("ConfigPassword", "OK", f => AllControls(f).OfType<TextBox>().Single().Text = password);
        }

        /// <summary>A step that picks the path in Mono's file dialog (Open or Save).</summary>
        static Func<Form, bool> PickFile(string path)
        {
            return form =>
            {
                // No form type is checked: any modal form with a drop-down combo box and an Open
                // or Save button matches, and the last such combo box takes the path.
                ComboBox name = AllControls(form).OfType<ComboBox>().LastOrDefault(x => x.DropDownStyle == ComboBoxStyle.DropDown);
                Button ok = AllControls(form).OfType<Button>().FirstOrDefault(x => x.Text.Replace("&", "") == "Open" || x.Text.Replace("&", "") == "Save");
                // Returning false keeps the step queued until the file dialog is fully built.
                if (name == null || ok == null)
                {
                    return false;
                }
                name.Text = path;
                ok.PerformClick();
                return true;
            };
        }

        internal static IEnumerable<Control> AllControls(Control parent)
        {
            // Depth-first and lazy: each control comes before its children, so nested panels and
            // group boxes are searched too.
            foreach (Control c in parent.Controls)
            {
                yield return c;
                foreach (Control d in AllControls(c))
                {
                    yield return d;
                }
            }
        }

        /// <summary>Holds (or lets go of) the Control key as Mono's X11 driver keeps it, for Control.ModifierKeys.</summary>
        internal static void HoldControl(bool down)
        {
            // Reaches Mono's X11 driver by reflection; Control.ModifierKeys reads its key state
            // table.
            Type x11 = typeof(Form).Assembly.GetType("System.Windows.Forms.XplatUIX11");
            FieldInfo keyboard = x11.GetField("Keyboard", BindingFlags.NonPublic | BindingFlags.Static | BindingFlags.Instance);
            object driver = x11.GetField("Instance", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            object kb = keyboard.GetValue(keyboard.IsStatic ? null : driver);
            var table = (byte[])kb.GetType().GetField("key_state_table", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(kb);
            // Writing 0x80 at the ControlKey index sets the high bit that marks a key as down in a
            // Windows-style key state table; writing 0 releases it.
            table[(int)Keys.ControlKey] = (byte)(down ? 0x80 : 0);
        }

        static string[] ChangeRows(Form form)
        {
            // Each row becomes its sub-items joined by " | "; Single throws unless the change
            // window has exactly one list view.
            return AllControls(form).OfType<ListView>().Single().Items.Cast<ListViewItem>()
                .Select(x => string.Join(" | ", x.SubItems.Cast<ListViewItem.ListViewSubItem>().Select(y => y.Text))).ToArray();
        }

        /// <summary>A step that notes the change window's rows, then presses the button.</summary>
        static Func<Form, bool> ChangeWindow(string button, List<string> rows)
        {
            return Press("ChangeWindow", button, f => rows.AddRange(ChangeRows(f)));
        }

        string NewestPdf()
        {
            // Looks in the PDF folder under HOME for the file with the latest write time, or
            // returns null if the folder is missing or empty.
            string dir = Path.Combine(Environment.GetEnvironmentVariable("HOME"), "PDF");
            return Directory.Exists(dir) ? new DirectoryInfo(dir).GetFiles("*.pdf").OrderBy(x => x.LastWriteTimeUtc).Select(x => x.FullName).LastOrDefault() : null;
        }

        /// <summary>Waits for CUPS' PDF printer to write a new file.</summary>
        string WaitForPdf(string before)
        {
            // Polls up to 300 times, 100 ms apart, which gives about 30 s in all.
            for (int i = 0; i < 300; i++)
            {
                string now = NewestPdf();
                if (now != null && now != before && new FileInfo(now).Length > 0)
                {
                    // A new path with some bytes counts as the new file; the half-second pause
                    // gives the writer time to finish before the test goes on.
                    Thread.Sleep(500);
                    return now;
                }
                Thread.Sleep(100);
            }
            return null;
        }

        /// <summary>Logs in as admin, opens the window, runs the job, then closes all and puts the clock back.</summary>
        void WithWindow(Action<UnitWind> job)
        {
            // The unit name is saved before logging in so it can be restored even if the job
            // fails.
            string name = clock.Value("system.unitname");
            Dispatcher dispatcher = LogIn(Admin, AdminPassword);
            UnitWind editor = Open(dispatcher);
            try
            {
                job(editor);
            }
            finally
            {
                // Disposed in finally so a failing test leaves no window open for the next one.
                editor.Dispose();
                // Disassociates the log-in session; the next test logs in anew.
                dispatcher.Disassociate(null);
                clock.SetValue("system.unitname", name);
            }
        }

        static TextBox UnitName(UnitWind editor)
        {
            // Finds the unit-name text box anywhere in the window's control tree; Single throws if
            // the name does not match exactly one control.
            return (TextBox)editor.Controls.Find("tbUnitName", true).Single();
        }

        [Fact]
        public void Refresh_ReadsTheSettingsAgainAndRebuildsTheTabs()
        {
            // The main window is shown so the test can check that it takes input again after the
            // refresh.
            using (var main = new MainWind())
            {
                main.Show();
                WithWindow(editor =>
                {
                    clock.SetValue("system.unitname", "Renamed on the clock");
                    // With no steps, Seen only fills if a modal dialog stays open for 30 s, so an
                    // empty list means the refresh never stalled in one.
                    using (var dialogs = new Dialogs())
                    {
                        Click(editor, "pbRefresh_Click");
                        // Asserted inside the using block, before the timer is disposed.
                        Assert.Empty(dialogs.Seen);
                    }
                    Assert.Equal("Renamed on the clock", Field<KavSet>(editor, "currentConfig")["system.unitname"].String);
                    Assert.Equal("Renamed on the clock", UnitName(editor).Text);
                    Assert.Contains("Renamed on the clock", editor.Text);
                    // The busy window has gone: both windows take input again.
                    Assert.True(editor.Enabled);
                    // The clock-side change has to reach the stored set, the text box and the
                    // window title, which shows that the tabs were rebuilt from a fresh read.
                    Assert.True(main.Enabled);
                });
            }
        }

        [Fact]
        public void Store_WritesTheChangedValueToTheClock()
        {
            WithWindow(editor =>
            {
                UnitName(editor).Text = "Stored name";
                // Store asks one confirmation question; Seen.Single fails if anything other than
                // exactly one dialog was answered.
                using (var dialogs = new Dialogs(Press("MessageBoxForm", "OK")))
                {
                    Click(editor, "pbStore_Click");
                    Assert.Contains("Are you sure you want to store", dialogs.Seen.Single());
                }
                Assert.Equal("Stored name", clock.Value("system.unitname"));
                // After a successful store the window reports no pending changes.
                Assert.False(editor.ChangesPending);
            });
        }

        [Fact]
        public void Store_UnderSupervisorMode_WritesASignedFileThatTheSupervisorLoadsAndSends()
        {
            // In supervisor mode, Store writes a file instead of the clock: the first box
            // announces the mode and the file dialog takes the path.
            clock.SetValue("config.supervisor_mode", "true");
            string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".xml");
            try
            {
                WithWindow(editor =>
                {
                    string before = clock.Value("system.unitname");
                    UnitName(editor).Text = "Name for the supervisor";
                    using (var dialogs = new Dialogs(Press("MessageBoxForm", "OK"), PickFile(file)))
                    {
                        Click(editor, "pbStore_Click");
                        Assert.Contains("Supervisor mode enabled", dialogs.Seen[0]);
                    }
                    // The clock still holds the old name, since the change went only to the file.
                    Assert.Equal(before, clock.Value("system.unitname"));
                });
                string xml = File.ReadAllText(file);
                // The changed value is tagged with proxy set 0 and a numeric order.
                Assert.Matches("<unitname proxy_set=\"0\" proxy_order=\"\\d+\">Name for the supervisor</unitname>", xml);
                // Proxy set 1 holds auth and check values made of upper-case hex digits and
                // dashes, and the user element names who signed it.
                Assert.Matches("<proxy_set index=\"1\">\\s*<auth>[0-9A-F-]+</auth>\\s*<check>[0-9A-F-]+</check>", xml);
                Assert.Contains("<user>" + Admin + "</user>", xml);

                // The supervisor loads the file and accepts it: the change goes out as it was signed.
                clock.SetValue("group.supervisor.1", "true");
                // Setting group.supervisor.1 to true first lets this second session load the
                // signed file and send it when Accept is pressed.
                WithWindow(editor =>
                {
                    var rows = new List<string>();
                    using (var dialogs = new Dialogs(PickFile(file), ChangeWindow("Accept", rows)))
                    {
                        Click(editor, "pbLoad_Click");
                        Assert.Equal(0, dialogs.Left);
                    }
                    Assert.Equal("Name for the supervisor", clock.Value("system.unitname"));
                    Assert.Equal("Name for the supervisor", UnitName(editor).Text);

                    // A value edited after signing fails the check: the window says so and leaves supervisor mode.
                    File.WriteAllText(file, xml.Replace(">Name for the supervisor<", ">Edited after signing<"));
                    // Collects the change window's label text so the test can check what it says
                    // about the edited file.
                    string[] tags = null;
                    using (var dialogs = new Dialogs(PickFile(file), Press("ChangeWindow", "Cancel", f => tags = AllControls(f).OfType<Label>().Select(x => x.Text).ToArray())))
                    {
                        Click(editor, "pbLoad_Click");
                    }
                    // The tampered file brings the window's "Bad proxy data." message, and no
                    // "Supervisor Mode" label appears.
                    Assert.Contains("Bad proxy data.", tags);
                    Assert.DoesNotContain("Supervisor Mode", tags);
                });
            }
            finally
            {
                // Both supervisor values go back to false and the file is removed, even after a
                // failure, so later tests see a plain clock.
                clock.SetValue("config.supervisor_mode", "false");
                clock.SetValue("group.supervisor.1", "false");
                File.Delete(file);
            }
        }

        [Fact]
        public void Store_OfALoadedSecurityModeChange_OffersTheResetAndTheClockRestarts()
        {
            // The clock's boot count before the test; a restart shows up as a larger count.
            uint boots = clock.Boots;
            string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".xml");
            try
            {
                WithWindow(editor =>
                {
                    var objects = new KavSet();
                    objects.Set("system.security_policy.insecure", true);
                    // Cancelling the file-password prompt saves without encryption, so the later
                    // Load needs no password step.
                    using (var dialogs = new Dialogs(Press("ConfigPassword", "Cancel")))
                    using (Stream output = File.Create(file))
                    {
                        // SaveObjects is private and called by reflection with the new security
                        // value as the only change.
                        typeof(UnitWind).GetMethod("SaveObjects", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(editor, new object[] { objects, false, output });
                    }
                    var rows = new List<string>();
                    // One queue spans both handlers: pick and Accept belong to Load, and the
                    // confirmation box and the reset box belong to Store.
                    using (var dialogs = new Dialogs(PickFile(file), ChangeWindow("Accept", rows), Press("MessageBoxForm", "OK"), Press("CustomMessageBox", "Reset Now")))
                    {
                        Click(editor, "pbLoad_Click");
                        Click(editor, "pbStore_Click");
                        // Seen[3] is the fourth answered dialog, the CustomMessageBox whose Reset
                        // Now was pressed.
                        Assert.Contains("power to the clock needs to be reset", dialogs.Seen[3]);
                    }
                });
                Assert.Equal("true", clock.Value("system.security_policy.insecure"));
                // The stored value reached the clock, and the larger boot count shows that the
                // reset restarted it.
                Assert.True(clock.Boots > boots);
            }
            finally
            {
                // Puts the security policy back so the next tests connect as before.
                clock.SetValue("system.security_policy.insecure", "false");
                File.Delete(file);
            }
        }

        [Fact]
        public void CtrlStore_ShowsThePendingChangesAndWritesNothing()
        {
            WithWindow(editor =>
            {
                string before = clock.Value("system.unitname");
                UnitName(editor).Text = "Pending name";
                var rows = new List<string>();
                // Holding Control makes Store show the change window instead of writing.
                HoldControl(true);
                try
                {
                    using (var dialogs = new Dialogs(ChangeWindow("Close", rows)))
                    {
                        // The change window is closed with Close, so nothing is accepted or
                        // stored.
                        Click(editor, "pbStore_Click");
                    }
                }
                finally
                {
                    // Released in finally, since a key left held would change what later handlers
                    // do.
                    HoldControl(false);
                }
                Assert.Contains(rows, x => x.Contains("Pending name"));
                // The pending name was listed, yet the clock still has the old one.
                Assert.Equal(before, clock.Value("system.unitname"));
            });
        }

        [Fact]
        public void Save_WritesXmlWithThePasswordSectionsEncrypted()
        {
            WithWindow(editor =>
            {
                string file = Path.GetTempFileName();
                var objects = new KavSet();
                // Copies the window's whole new configuration into the set to be saved.
                objects.Set(Field<KavSet>(editor, "newConfig"), false);
                // A user's new password, as the User tab leaves it among the changes.
                objects.Set("user.admin.auth_password.2", "Secret-Pass9");
                // Giving a file password at the Encrypt Config prompt makes the password sections
                // encrypted.
                using (var dialogs = new Dialogs(FilePassword("file-password")))
                using (Stream output = File.Create(file))
                {
                    typeof(UnitWind).GetMethod("SaveObjects", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(editor, new object[] { objects, false, output });
                    Assert.Contains("Encrypt Config", dialogs.Seen.Single());
                }
                string xml = File.ReadAllText(file);
                Assert.Contains("<ClockConfig", xml);
                Assert.Contains("encrypted=\"true\"", xml);
                // The plain-text password must not appear in the file, while ordinary values such
                // as the unit name stay readable.
                Assert.DoesNotContain("Secret-Pass9", xml);
                Assert.Contains(clock.Value("system.unitname"), xml);
                File.Delete(file);
            });
        }

        [Fact]
        public void Load_SavedXml_ChangesAreShownAndAcceptMergesThemIntoTheTabs()
        {
            WithWindow(editor =>
            {
                string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".xml");
                var objects = new KavSet();
                // The window's configuration plus one changed name is saved, so the loaded file
                // differs from the window only in that name.
                objects.Set(Field<KavSet>(editor, "newConfig"), false);
                objects.Set("system.unitname", "Name from the file");
                // Cancel at the password prompt leaves the file unencrypted.
                using (var dialogs = new Dialogs(Press("ConfigPassword", "Cancel")))
                using (Stream output = File.Create(file))
                {
                    typeof(UnitWind).GetMethod("SaveObjects", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(editor, new object[] { objects, false, output });
                }
                var rows = new List<string>();
                // Accept is pressed on the change window, which merges the file's values into the
                // window.
                using (var dialogs = new Dialogs(PickFile(file), ChangeWindow("Accept", rows)))
                {
                    Click(editor, "pbLoad_Click");
                }
                Assert.Contains(rows, x => x.Contains("Name from the file"));
                // The merged name reaches both the text box and the window's newConfig set.
                Assert.Equal("Name from the file", UnitName(editor).Text);
                Assert.Equal("Name from the file", Field<KavSet>(editor, "newConfig")["system.unitname"].String);
                File.Delete(file);
            });
        }

        [Fact]
        public void Load_ReportPrintsTheChangeReport()
        {
            WithWindow(editor =>
            {
                // A .tcf file holds lines of a key, a colon and a value.
                string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".tcf");
                File.WriteAllText(file, "clock.name: Name for the report\r\n");
                // The newest PDF before the print, so WaitForPdf can tell a new one from it.
                string before = NewestPdf();
                // Report is pressed after the tick returns, so its print dialog is answered by the next step.
                Func<Form, bool> report = f =>
                {
                    if (f.GetType().Name != "ChangeWindow")
                    {
                        return false;
                    }
                    Button b = (Button)f.Controls.Find("bReport", true).Single();
                    // The step returns true at once, so it is dequeued and DialogForm OK is at the
                    // head of the queue when the print dialog opens.
                    f.BeginInvoke((Action)b.PerformClick);
                    return true;
                };
                var rows = new List<string>();
                // The order is pick, Report, the print dialog, then Cancel on the change window
                // once printing is done.
                using (var dialogs = new Dialogs(PickFile(file), report, Press("DialogForm", "OK"), ChangeWindow("Cancel", rows)))
                {
                    Click(editor, "pbLoad_Click");
                    Assert.Equal(0, dialogs.Left);
                }
                // A PDF written after the test began shows that the report went to the printer.
                Assert.NotNull(WaitForPdf(before));
                File.Delete(file);
            });
        }

        [Fact]
        public void Load_TcfAndOlderXml_GoThroughTheChangeWindow()
        {
            WithWindow(editor =>
            {
                string tcf = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".tcf");
                // The same unit name is given in the .tcf format and in the older XML format with
                // a Maintenance section.
                File.WriteAllText(tcf, "clock.name: Name from tcf\r\n");
                string old = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".xml");
                File.WriteAllText(old, "<?xml version=\"1.0\"?>\r\n<Config>\r\n <Maintenance>\r\n  <system.unitname>Name from old xml</system.unitname>\r\n </Maintenance>\r\n</Config>\r\n");
                var rows = new List<string>();
                // The queue spans two Load clicks, and both change windows add their rows to one
                // list before Cancel.
                using (var dialogs = new Dialogs(PickFile(tcf), ChangeWindow("Cancel", rows), PickFile(old), ChangeWindow("Cancel", rows)))
                {
                    Click(editor, "pbLoad_Click");
                    Click(editor, "pbLoad_Click");
                    Assert.Equal(0, dialogs.Left);
                }
                Assert.Contains(rows, x => x.Contains("Name from tcf"));
                Assert.Contains(rows, x => x.Contains("Name from old xml"));
                File.Delete(tcf);
                File.Delete(old);
            });
        }

        [Fact]
        public void Load_RefusesAWrongFilePasswordAndAFileForAnotherModel()
        {
            WithWindow(editor =>
            {
                // GetTempFileName creates the file; it is then renamed with an .xml extension
                // before it is loaded.
                string file = Path.GetTempFileName();
                var objects = new KavSet();
                objects.Set("system.unitname", "Encrypted file");
                objects.Set("user.admin.auth_password.2", "Secret-Pass9");
                using (var dialogs = new Dialogs(FilePassword("file-password")))
                using (Stream output = File.Create(file))
                {
                    typeof(UnitWind).GetMethod("SaveObjects", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(editor, new object[] { objects, false, output });
                }
                string xml = Path.ChangeExtension(file, ".xml");
                File.Move(file, xml);
                var rows = new List<string>();
                // The wrong password is entered, the password dialog comes back, that second
                // prompt is cancelled, and the change window that follows is cancelled too.
                using (var dialogs = new Dialogs(PickFile(xml), FilePassword("wrong"), Press("ConfigPassword", "Cancel"), ChangeWindow("Cancel", rows)))
                {
                    Click(editor, "pbLoad_Click");
                    // Seen[2] is the second password prompt, which reports the incorrect password.
                    Assert.Contains("incorrect password", dialogs.Seen[2]);
                }
                // Without the right password the encrypted section stays closed, and the change
                // window never shows the secret.
                Assert.DoesNotContain(rows, x => x.Contains("Secret-Pass9"));

                // Swapping the text TCG02G for NTS02E in the file is what the load rejects, even
                // with the correct password.
                File.WriteAllText(xml, File.ReadAllText(xml).Replace(">TCG02G<", ">NTS02E<"));
                using (var dialogs = new Dialogs(PickFile(xml), FilePassword("file-password"), Press("MessageBoxForm", "OK")))
                {
                    Click(editor, "pbLoad_Click");
                    // The third dialog is a message box refusing the file; the assert uses the
                    // message's own spelling.
                    Assert.Contains("incompatable with connected clock", dialogs.Seen[2]);
                }
                File.Delete(xml);
            });
        }

        [Fact]
        public void ChangePassword_TheClockTakesTheNewPasswordAndRefusesTheOld()
        {
            try
            {
                WithWindow(editor =>
                {
                    // The change form is filled with the current password, then the new one twice,
                    // before OK is pressed.
                    using (var dialogs = new Dialogs(
                        Press("frmPasswordChange", "OK", f => { f.Controls.Find("tbCurrent", true)[0].Text = AdminPassword; f.Controls.Find("tbNew", true)[0].Text = "Changed-Pass7"; f.Controls.Find("tbConfirm", true)[0].Text = "Changed-Pass7"; }),
                        Press("MessageBoxForm", "OK")))
                    {
                        Click(editor, "pbPassword_Click");
                        // Seen[1] is the message box that follows the change form.
                        Assert.Contains("Password change successful", dialogs.Seen[1]);
                    }
                });
                // Logging in with the new password must succeed; the session is released at once.
                LogIn(Admin, "Changed-Pass7").Disassociate(null);
                // The old password now fails the Assert.Equal inside LogIn, which throws
                // EqualException.
                Assert.Throws<Xunit.Sdk.EqualException>(() => LogIn(Admin, AdminPassword));
            }
            finally
            {
                // Puts the original password back on the clock so later tests can log in.
                clock.SetPassword(Admin, AdminPassword);
            }
        }

        [Fact]
        public void ChangePassword_RefusesAWrongCurrentPasswordAndOneThePolicyBreaks()
        {
            WithWindow(editor =>
            {
                string status = null;
                // Fills the current, new and confirm boxes of the password-change form.
                Action<Form, string, string> fill = (f, current, next) =>
                {
                    f.Controls.Find("tbCurrent", true)[0].Text = current;
                    f.Controls.Find("tbNew", true)[0].Text = next;
                    f.Controls.Find("tbConfirm", true)[0].Text = next;
                };
                // The first OK leaves the form open, because the next step is Cancel on the same
                // form type, which reads its status line.
                using (var dialogs = new Dialogs(
                    Press("frmPasswordChange", "OK", f => fill(f, AdminPassword, "short")),
                    Press("frmPasswordChange", "Cancel", f => status = f.Controls.Find("lStatus", true)[0].Text),
                    Press("frmPasswordChange", "OK", f => fill(f, "Not-The-Password1", "Changed-Pass7")),
                    Press("MessageBoxForm", "OK")))
                {
                    // The first click tries a password that is too short; the second gives a wrong
                    // current password.
                    Click(editor, "pbPassword_Click");
                    Click(editor, "pbPassword_Click");
                    // Seen[3] is the message box the second attempt brings up.
                    Assert.Contains("Current authentication password incorrect", dialogs.Seen[3]);
                }
                // The status line recorded before Cancel names the minimum length.
                Assert.Contains("at least 8", status);
            });
            // The original password still logs in, so neither attempt changed it.
            LogIn(Admin, AdminPassword).Disassociate(null);
        }

        [Fact]
        public void Print_PutsTheSettingsAndTheGpsStatisticsOnTheDefaultPrinter()
        {
            WithWindow(editor =>
            {
                // The GPS tab feeds the logger from the clock's values while it is open.
                var logger = Field<GPSDataLogger>(editor, "gpsDataLogger");
                // The logger is fed the window's own configuration as both of its arguments.
                KavSet config = Field<KavSet>(editor, "currentConfig");
                logger.log(config, config);
                // The pause puts the two samples more than two seconds apart.
                Thread.Sleep(2100);
                logger.log(config, config);
                // Recorded before printing so WaitForPdf looks only for a newer file.
                string before = NewestPdf();
                using (var dialogs = new Dialogs(Press("DialogForm", "OK")))
                {
                    // The print dialog is accepted with OK, which sends the job to the default
                    // printer.
                    Click(editor, "pbPrint_Click");
                }
                Assert.NotNull(WaitForPdf(before));
            });
        }

        [Fact]
        public void About_ShowsTheProgramNameAndVersion()
        {
            WithWindow(editor =>
            {
                string name = null, version = null;
                // The about box's name and version labels are read before OK closes it.
                using (var dialogs = new Dialogs(Press("AboutBox", "OK", f => { name = f.Controls.Find("lName", true)[0].Text; version = f.Controls.Find("lVersion", true)[0].Text; })))
                {
                    Click(editor, "pbAbout_Click");
                }
                // The name starts with the branding name.
                Assert.StartsWith(ApplicationBranding.Branding.Name, name);
                // The version shown contains the UnitWind assembly's version.
                Assert.Contains(typeof(UnitWind).Assembly.GetName().Version.ToString(), version);
            });
        }

        [Fact]
        public void Close_WarnsOfUnsavedChanges()
        {
            WithWindow(editor =>
            {
                UnitName(editor).Text = "Unsaved name";
                // Closing with an unsaved edit brings up a warning; answering No keeps the window
                // open.
                using (var dialogs = new Dialogs(Press("MessageBoxForm", "No")))
                {
                    ((Form)editor).Close();
                    Assert.Contains("neither been stored nor saved", dialogs.Seen.Single());
                }
                // The window is neither disposed nor hidden after the refused close.
                Assert.False(editor.IsDisposed);
                Assert.True(editor.Visible);
            });
        }
    }
}
