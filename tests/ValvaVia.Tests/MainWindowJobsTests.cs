using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using ClockStandIn;
using Comms;
using KAV;
using Solrenor.Config;
using Solrenor.UnitWindow;
using Xunit;
using static ValvaVia.Tests.ClockWindowToolbarTests;

namespace ValvaVia.Tests
{
    /// <summary>
    /// The main window's jobs, through MainWind's own handlers and the dialogs they open, against
    /// the stand-in clock. The dialogs are answered from a timer while the handler waits in them.
    /// </summary>
    [Collection("StandIn")]
    public class MainWindowJobsTests : IDisposable
    {
        /// <summary>
        /// The clock shared through the collection fixture. Tests that call Stop on it restart it
        /// in a finally block, so later tests in the collection find it answering.
        /// </summary>
        readonly StandInClock clock;
        /// <summary>
        /// A fresh main window for each test, because xUnit builds a new instance of the test class
        /// for every test.
        /// </summary>
        readonly MainWind main = new MainWind();

        /// <summary>
        /// Shows the window and processes pending messages once, so the window has handled the
        /// messages from being shown before a test calls any handler.
        /// </summary>
        public MainWindowJobsTests(StandInFixture fixture)
        {
            clock = fixture.Clock;
            main.Show();
            Application.DoEvents();
        }

        /// <summary>
        /// Teardown runs in order. First the editors are disposed. Then every active dispatcher is
        /// disassociated while three identical steps click Ok or Offline on any prompts this
        /// raises. Messages are then pumped for 1.5 s so those prompts can appear and be answered,
        /// and only then is the window itself disposed.
        /// </summary>
        public void Dispose()
        {
            // Iterates a copy of activeEditors, so changes made to the list while an editor is
            // disposed do not disturb the loop.
            foreach (UnitWind editor in Editors.ToList())
            {
                editor.Dispose();
            }
            // Shutting a session down may still raise its loss prompt; it is answered here.
            Func<Form, bool> ok = form => Answer("frmSimpleMessage", "Ok")(form) || Answer("frmSimpleMessage", "Offline")(form);
            using (new Answers(ok, ok, ok))
            {
                foreach (Dispatcher dispatcher in Field<List<Dispatcher>>("activeDispatchers").ToList())
                {
                    dispatcher.Disassociate(null);
                }
                // The condition never becomes true, so this is a plain 1500 ms pump with the
                // dialog timer running. The false it returns is ignored.
                PumpUntil(() => false, 1500);
            }
            main.Dispose();
        }

        /// <summary>
        /// Reads a private instance field of MainWind by name. A misspelt name makes GetField
        /// return null, and the call then throws NullReferenceException; the wrong T throws
        /// InvalidCastException.
        /// </summary>
        T Field<T>(string name)
        {
            return (T)typeof(MainWind).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(main);
        }

        List<UnitWind> Editors { get { return Field<List<UnitWind>>("activeEditors"); } }
        ListView Clocks { get { return Field<ListView>("lvUnit"); } }
        /// <summary>
        /// Only rows whose Tag is a ClockConnectionInfo count as clocks, so any other rows in
        /// lvUnit are ignored by the asserts.
        /// </summary>
        IEnumerable<ListViewItem> ClockRows { get { return Clocks.Items.Cast<ListViewItem>().Where(x => x.Tag is ClockConnectionInfo); } }

        /// <summary>
        /// Calls a private MainWind event handler as a click would, with the window as sender and
        /// empty event args. The call returns only after any modal dialog it opened has closed.
        /// </summary>
        void Call(string handler)
        {
            typeof(MainWind).GetMethod(handler, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(main, new object[] { main, EventArgs.Empty });
        }

        /// <summary>
        /// Runs the message loop in 20 ms steps until done returns true, and then returns true;
        /// once ms milliseconds have passed it returns false instead. Dialog timers and UI
        /// callbacks only advance while this pumps. With the default 20000 ms that is roughly a
        /// thousand checks.
        /// </summary>
        static bool PumpUntil(Func<bool> done, int ms = 20000)
        {
            DateTime end = DateTime.Now.AddMilliseconds(ms);
            while (!done())
            {
                if (DateTime.Now > end)
                {
                    return false;
                }
                Application.DoEvents();
                Thread.Sleep(20);
            }
            return true;
        }

        /// <summary>Answers the modal dialogs in order; each step returns true once it has dealt with one.</summary>
        sealed class Answers : IDisposable
        {
            /// <summary>
            /// A Windows Forms timer ticks on the UI thread, so it still fires while a handler sits
            /// inside a modal dialog's message loop. Every 100 ms it offers the current step a
            /// chance to act.
            /// </summary>
            readonly System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer { Interval = 100 };
            /// <summary>
            /// Steps are used strictly in order. A step is removed only when it returns true for
            /// some form, so a step that declines simply waits for a later tick.
            /// </summary>
            readonly Queue<Func<Form, bool>> steps;

            public Answers(params Func<Form, bool>[] steps)
            {
                this.steps = new Queue<Func<Form, bool>>(steps);
                timer.Tick += (s, e) =>
                {
                    // Forms are scanned from the last entry of Application.OpenForms backwards,
                    // and only visible modal forms are offered. The break means at most one step
                    // runs per tick, so each dialog gets exactly one step.
                    foreach (Form form in Application.OpenForms.Cast<Form>().Reverse().ToList())
                    {
                        if (this.steps.Count > 0 && form.Visible && form.Modal && this.steps.Peek()(form))
                        {
                            this.steps.Dequeue();
                            break;
                        }
                    }
                };
                // The timer starts in the constructor. Create the Answers object before calling
                // the handler that opens the first dialog.
                timer.Start();
            }

            /// <summary>
            /// True once every step has dealt with a dialog. Tests pump until this holds to know
            /// the whole dialog sequence ran.
            /// </summary>
            public bool Done { get { return steps.Count == 0; } }

            public int Left { get { return steps.Count; } }

            /// <summary>
            /// Disposing the timer stops all answering, and any steps still queued are dropped.
            /// That is why a step whose dialog never appears does not leak into the next using
            /// block.
            /// </summary>
            public void Dispose()
            {
                timer.Dispose();
            }
        }

        /// <summary>On a form whose type name holds formType: sets the named fields, then presses the button.</summary>
        static Func<Form, bool> Answer(string formType, string button, params string[] fieldsAndTexts)
        {
            return form =>
            {
                // Declines, returning false, unless the form's type name contains formType. The
                // match is a substring test, so "MessageBox" also matches a type such as
                // MessageBoxForm.
                if (!form.GetType().Name.Contains(formType))
                {
                    return false;
                }
                // The button must be enabled, and its text is compared with the & accelerator
                // marks removed; for example "&Add" matches "Add". A missing or disabled button
                // declines the step, which stays queued.
                Button b = AllControls(form).OfType<Button>().FirstOrDefault(x => x.Text.Replace("&", "") == button && x.Enabled);
                if (b == null)
                {
                    return false;
                }
                // fieldsAndTexts holds name and text pairs. For example, ("tbUser", "admin",
                // "tbPassword", "x") sets two boxes before the click. First throws if no control
                // has the given name.
                for (int i = 0; i < fieldsAndTexts.Length; i += 2)
                {
                    AllControls(form).First(x => x.Name == fieldsAndTexts[i]).Text = fieldsAndTexts[i + 1];
                }
                b.PerformClick();
                return true;
            };
        }

        /// <summary>The log-in dialog, once it takes input: logs the user in with the password.</summary>
        static Func<Form, bool> LogIn(string user, string password)
        {
            // Acts only once bOK is enabled, so the log-in dialog is not answered while it is
            // still busy. It then fills tbUser and tbPassword and presses Log in.
            return form => form.GetType().Name == "frmLogin" && AllControls(form).First(x => x.Name == "bOK").Enabled && Answer("frmLogin", "Log in", "tbUser", user, "tbPassword", password)(form);
        }

        /// <summary>A file dialog: types the path into its name box and presses the button.</summary>
        static Func<Form, bool> File(string button, string path)
        {
            return form =>
            {
                // The name box is taken to be the first ComboBox with DropDown style. The form's
                // type is not checked, so any modal form with such a box and a matching button
                // qualifies.
                ComboBox name = AllControls(form).OfType<ComboBox>().FirstOrDefault(x => x.DropDownStyle == ComboBoxStyle.DropDown);
                Button b = AllControls(form).OfType<Button>().FirstOrDefault(x => x.Text.Replace("&", "") == button);
                if (name == null || b == null)
                {
                    return false;
                }
                name.Text = path;
                b.PerformClick();
                return true;
            };
        }

        void AddByAddress(string address)
        {
            // Fills tbAddress in the IpAddressEntry dialog and presses Add. Leaving the using
            // block stops the timer even if the step was never used.
            using (new Answers(Answer("IpAddressEntry", "Add", "tbAddress", address)))
            {
                Call("addClockToolStripMenuItem_Click");
            }
        }

        /// <summary>
        /// Adds the fixture's clock by its loopback address and waits up to 20 s for its row to
        /// appear. It then selects the row, so that remove and configure act on it.
        /// </summary>
        ListViewItem AddStandIn()
        {
            AddByAddress("127.0.0.1");
            Assert.True(PumpUntil(() => ClockRows.Any()));
            ListViewItem row = ClockRows.First();
            row.Selected = true;
            return row;
        }

        /// <summary>Configure with the log-in answered; returns the log-in dialog's messages.</summary>
        List<string> Configure(params string[] passwords)
        {
            var messages = new List<string>();
            // One step per password, answered in order. Each step records lStatus before logging
            // in as admin, so the list shows what the dialog said before each attempt. For
            // ("WrongPassword", "Password"), the second step sees the refusal text.
            var steps = passwords.Select(p => (Func<Form, bool>)(form =>
            {
                if (form.GetType().Name != "frmLogin" || !AllControls(form).First(x => x.Name == "bOK").Enabled)
                {
                    return false;
                }
                messages.Add(AllControls(form).First(x => x.Name == "lStatus").Text);
                return Answer("frmLogin", "Log in", "tbUser", "admin", "tbPassword", p)(form);
            }));
            using (var answers = new Answers(steps.ToArray()))
            {
                Call("pbConfigure_Click");
                // Every password must be used within 20 s. Up to 15 s more are then allowed for an
                // editor to open, without asserting, because some tests expect none to open.
                Assert.True(PumpUntil(() => answers.Done));
                PumpUntil(() => Editors.Count > 0, 15000);
                // Adds the status of any log-in dialog still open at the end, so a message shown
                // after the last answer is also returned.
                messages.AddRange(Application.OpenForms.OfType<Form>().Where(x => x.GetType().Name == "frmLogin")
                    .Select(x => AllControls(x).First(c => c.Name == "lStatus").Text));
            }
            return messages;
        }

        [Fact]
        public void DiscoverListsTheStandInAndItsColumnsSort()
        {
            // Clicks the Discover button itself, then waits until a clock row has a subitem equal
            // to the clock's snmp.sysDescr value.
            Field<Button>("pbDiscover").PerformClick();
            Assert.True(PumpUntil(() => ClockRows.Any(x => x.SubItems.Cast<ListViewItem.ListViewSubItem>().Any(s => s.Text == clock.Value("snmp.sysDescr")))));
            string row = string.Join("|", ClockRows.First().SubItems.Cast<ListViewItem.ListViewSubItem>().Select(x => x.Text));
            Assert.Contains(clock.Value("system.unitname"), row);
            Assert.Contains(clock.Value("system.status"), row);

            // Two clicks on column 2 must turn the sorter first ascending, then descending.
            var sorter = (ListViewSorter.ListViewColumnSorter)Clocks.ListViewItemSorter;
            typeof(MainWind).GetMethod("lvUnit_ColumnClick", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(main, new object[] { main, new ColumnClickEventArgs(2) });
            Assert.Equal(SortOrder.Ascending, sorter.Order);
            typeof(MainWind).GetMethod("lvUnit_ColumnClick", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(main, new object[] { main, new ColumnClickEventArgs(2) });
            Assert.Equal(SortOrder.Descending, sorter.Order);
        }

        /// <summary>
        /// The start and Quit, in an application domain of their own (Quit ends the application):
        /// Main opens the main window, and its Quit button makes Main return.
        /// </summary>
        [Fact]
        public void TheProgramStartsAndQuitQuits()
        {
            // A separate AppDomain with the same setup isolates Main, because Quit ends the
            // application. DoCallBack returns nothing, so the window's type name comes back
            // through SetData and GetData.
            AppDomain domain = AppDomain.CreateDomain("program", null, AppDomain.CurrentDomain.SetupInformation);
            try
            {
                domain.DoCallBack(StartAndQuit);
                Assert.Equal("MainWind", domain.GetData("opened"));
            }
            finally
            {
                // Unloaded in finally, so the domain is released even when an assert fails.
                AppDomain.Unload(domain);
            }
        }

        /// <summary>
        /// Runs inside the new domain. The Idle handler is hooked before the entry point is called,
        /// because that call returns only after Quit. At the first idle moment with MainWind
        /// visible, the handler unhooks itself, records the type name and clicks pbQuit.
        /// </summary>
        static void StartAndQuit()
        {
            // Declared null first, so the lambda can refer to itself when it unsubscribes.
            EventHandler quit = null;
            quit = (s, e) =>
            {
                Form main = Application.OpenForms.OfType<MainWind>().FirstOrDefault();
                if (main != null && main.Visible)
                {
                    Application.Idle -= quit;
                    AppDomain.CurrentDomain.SetData("opened", main.GetType().Name);
                    AllControls(main).OfType<Button>().Single(x => x.Name == "pbQuit").PerformClick();
                }
            };
            Application.Idle += quit;
            // Passing null arguments fits only an entry point that takes no parameters.
            typeof(MainWind).Assembly.EntryPoint.Invoke(null, null);
        }

        [Fact]
        public void AddByAddressAddsAndRemoveRemoves()
        {
            // Three malformed addresses follow: an empty one, one with only two parts, and one
            // with a part above 255. None of them may leave a clock row.
            AddByAddress("");
            AddByAddress("10.1");
            AddByAddress("300.1.2.3");
            Assert.Empty(ClockRows);

            AddStandIn();
            // The row's Tag carries the connection info, and its Name must equal the clock's
            // system.unitname.
            Assert.Equal(clock.Value("system.unitname"), ((ClockConnectionInfo)ClockRows.Single().Tag).Name);
            Call("removeClockToolStripMenuItem_Click");
            Assert.Empty(ClockRows);
        }

        [Fact]
        public void ClockListsAreSavedAndLoadedBack()
        {
            // GetTempFileName creates empty files. They are deleted at once, so each save dialog
            // writes a new file instead of meeting an existing one.
            string menuList = Path.GetTempFileName(), contextList = Path.GetTempFileName();
            System.IO.File.Delete(menuList);
            System.IO.File.Delete(contextList);
            AddStandIn();
            try
            {
                using (var answers = new Answers(File("Save", menuList)))
                {
                    Call("saveClockListToolStripMenuItem_Click");
                }
                // The context-menu save is followed by a message box, so it gets a second step
                // that presses OK.
                using (var answers = new Answers(File("Save", contextList), Answer("MessageBox", "OK")))
                {
                    Call("saveClockListToolStripMenuItem1_Click");
                }
                Assert.Contains("127.0.0.1", System.IO.File.ReadAllText(menuList));
                Assert.Contains("127.0.0.1", System.IO.File.ReadAllText(contextList));

                // Removes the selected row, so each load must bring back exactly one row. The
                // loaded row is selected before the second removal because removal acts on the
                // selection.
                Call("removeClockToolStripMenuItem_Click");
                using (var answers = new Answers(File("Open", menuList)))
                {
                    Call("openClockListToolStripMenuItem_Click");
                }
                Assert.True(PumpUntil(() => ClockRows.Count() == 1));

                ClockRows.First().Selected = true;
                Call("removeClockToolStripMenuItem_Click");
                using (var answers = new Answers(File("Open", contextList)))
                {
                    Call("loadClockListToolStripMenuItem_Click");
                }
                Assert.True(PumpUntil(() => ClockRows.Count() == 1));
            }
            finally
            {
                System.IO.File.Delete(menuList);
                System.IO.File.Delete(contextList);
            }
        }

        [Fact]
        public void ConfigureRefusesAWrongPasswordThenOpensTheClockWindowWithItsTimeout()
        {
            AddStandIn();
            // The first password is refused, and the second step reads the refusal message from
            // lStatus. The editor's dispatcher must then carry a 300 s session timeout, held in
            // milliseconds as 300000.
            List<string> messages = Configure("WrongPassword", "Password");
            Assert.Contains("Incorrect user name or password.", messages);
            UnitWind editor = Editors.Single();
            Assert.Equal("admin", editor.MyDispatcher.Username);
            Assert.Contains(clock.Value("system.unitname"), editor.Text);
            Assert.Equal(300 * 1000, typeof(Dispatcher).GetField("sessionTimeout", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(editor.MyDispatcher));
        }

        [Fact]
        public void ConfigureShowsItsBusyWindowUntilAnAwayClockGivesUp()
        {
            AddStandIn();
            // With the clock stopped, the configure cannot connect. After 1 s the Connecting
            // progress window must be visible, and the failure message is answered with Ok.
            clock.Stop();
            try
            {
                using (var fail = new Answers(Answer("frmSimpleMessage", "Ok")))
                {
                    Call("pbConfigure_Click");
                    PumpUntil(() => false, 1000);
                    Assert.Contains(Application.OpenForms.OfType<Solrenor.Windows.CommsActionInProgress>(), x => x.Visible && x.Text == "Connecting");
                    Assert.True(PumpUntil(() => fail.Done));
                }
                // The progress window must be gone once the failure has been acknowledged.
                Assert.Empty(Application.OpenForms.OfType<Solrenor.Windows.CommsActionInProgress>());
            }
            finally
            {
                clock.Start();
            }
        }

        [Fact]
        public void ClosingTheMainWindowEndsTheDispatcherOfARefusedLogIn()
        {
            AddStandIn();
            // The refused log-in is cancelled only after lStatus starts with Incorrect, and the
            // message that follows is acknowledged. The dispatcher stays in activeDispatchers, and
            // closing the main window must end its managerThread within 10 s.
            using (var answers = new Answers(
                LogIn("admin", "WrongPassword"),
                form => form.GetType().Name == "frmLogin" && AllControls(form).First(x => x.Name == "lStatus").Text.StartsWith("Incorrect") && Answer("frmLogin", "Cancel")(form),
                Answer("frmSimpleMessage", "Ok")))
            {
                Call("pbConfigure_Click");
                Assert.True(PumpUntil(() => answers.Done));
            }
            Thread manager = (Thread)typeof(Dispatcher).GetField("managerThread", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Field<List<Dispatcher>>("activeDispatchers").Single());
            main.Close();
            Assert.True(manager.Join(10000));
        }

        [Fact]
        public void AUserAddedThroughTheUserTabChangesThePasswordAtLogInAndWorks()
        {
            AddStandIn();
            Configure("Password");
            try
            {
                UnitWind editor = Editors.Single();
                UserTab tab = editor.FindTabs<UserTab>(null).Single();
                // The admin node in tvUser is the group under which the new user is added.
                // addClicked is given its last child node.
                TreeNode admins = ((TreeView)tab.Controls.Find("tvUser", true).Single()).Nodes.Cast<TreeNode>().Single(x => x.Text == "admin");
                using (new Answers(Answer("UserAdd", "Add", "tbName", "dora", "tbPassword", "Dora-pass1", "tbConfirm", "Dora-pass1")))
                {
                    typeof(UserTab).GetMethod("addClicked", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(tab, new object[] { admins.Nodes.Cast<TreeNode>().Last() });
                }
                PumpUntil(() => false, 300); // the tab reports its change from a timer
                // The store confirmation is a MessageBoxForm answered with OK. After that, the
                // clock's user row 3 must hold the name dora.
                using (new Answers(Answer("MessageBoxForm", "OK")))
                {
                    Click(editor, "pbStore_Click");
                }
                Assert.Equal("dora", clock.Value("user.name.3"));
                editor.Close();

                // Dora logs in, is asked for a new password (the policy refuses a short one), and then works.
                string refused = null;
                // Dora's first new password is a short one. The third step waits until lStatus has
                // text, keeps that text in refused, and then sends a valid password. At the end
                // she must be online and no longer marked as having to change her password.
                using (var answers = new Dialogs(
                    LogIn("dora", "Dora-pass1"),
                    Answer("frmPasswordChange", "OK", "tbNew", "short", "tbConfirm", "short"),
                    form => form.GetType().Name == "frmPasswordChange" && (refused = AllControls(form).First(x => x.Name == "lStatus").Text) != "" && Answer("frmPasswordChange", "OK", "tbNew", "Dora-pass2", "tbConfirm", "Dora-pass2")(form)))
                {
                    Call("pbConfigure_Click");
                    Assert.True(PumpUntil(() => answers.Left == 0, 40000));
                    Assert.True(PumpUntil(() => Editors.Any(x => x.MyDispatcher != null && x.MyDispatcher.Username == "dora")));
                }
                Assert.Contains("at least 8", refused);
                Assert.True(Editors.Single(x => x.MyDispatcher.Username == "dora").MyDispatcher.Online);
                Assert.Equal("false", clock.Value("user.must_change_password.3"));
            }
            finally
            {
                // Resets user row 3 on the shared clock in finally, so later tests in the
                // collection do not meet dora.
                clock.SetValue("user.row_status.3", "2");
                clock.SetValue("user.name.3", "");
                clock.SetValue("user.must_change_password.3", "false");
            }
        }

        /// <summary>
        /// Sets system.login_banner directly over a dispatcher of its own, without the window. It
        /// queries the clock, pings it to fill the log-in info, refreshes the metadata, logs in as
        /// admin, sets the banner and disassociates. Each task is waited on synchronously.
        /// </summary>
        void SetBanner(string text)
        {
            var disco = new ClockDiscovery();
            ClockConnectionInfo info = disco.QueryClock((byte)ClockDiscovery.ProtocolMask.Unspecified, "127.0.0.1", 5000).Result;
            info.update_login_info(disco.Ping(info, 5000).Result);
            ClockConnection conn = disco.GetClockConnection(info);
            conn.RefreshMetadata(CancellationToken.None).Wait();
            var dispatcher = new Dispatcher(conn, new ObjectMetadata(), "admin");
            Assert.Equal(Result.OK, dispatcher.Login(false, "admin", "Password", "Password").Result);
            var change = new KavSet();
            change.Set("system.login_banner", text);
            Assert.Equal(Result.OK, dispatcher.Set(change).Result);
            dispatcher.Disassociate(null);
        }

        [Fact]
        public void TheLoginBannerIsShownAndCancelOpensNothing()
        {
            AddStandIn();
            SetBanner("Authorised users only");
            try
            {
                // The banner shows as a form titled Warning, and Cancel on it must leave no editor
                // open.
                using (var banner = new Answers(form => form.Text == "Warning" && Answer("MessageBoxForm", "Cancel")(form)))
                {
                    Configure("Password");
                    Assert.True(banner.Done);
                }
                Assert.Empty(Editors);
            }
            finally
            {
                // The banner is cleared in finally, so later tests do not meet it.
                SetBanner("");
            }
        }

        [Fact]
        public void SessionEventsPromptOnIdleAndOnLoss()
        {
            AddStandIn();
            Configure("Password");
            UnitWind editor = Editors.Single();
            Dispatcher dispatcher = editor.MyDispatcher;

            using (var idle = new Answers(Answer("frmSimpleMessage", "Continue")))
            {
                // A 1 s session timeout brings up the idle prompt, and Continue answers it. The
                // timeout is set back to 0 before the next stage.
                dispatcher.SetTimeout(editor, 1000);
                Assert.True(PumpUntil(() => idle.Done));
            }
            dispatcher.SetTimeout(editor, 0);

            // Left unanswered, the idle prompt gives way to the loss 15 s on; Reconnect logs in again.
            using (var relogin = new Answers(
                form =>
                {
                    if (form.Text != "Connection Lost")
                    {
                        return false;
                    }
                    // The timeout is zeroed before Reconnect is pressed. The log-in step that
                    // follows then sends only the password.
                    dispatcher.SetTimeout(editor, 0);
                    return Answer("frmSimpleMessage", "Reconnect")(form);
                },
                form => form.GetType().Name == "frmLogin" && AllControls(form).First(x => x.Name == "bOK").Enabled && Answer("frmLogin", "Log in", "tbPassword", "Password")(form)))
            {
                dispatcher.SetTimeout(editor, 1000);
                // Up to 60 s are allowed, because the loss prompt comes only after the idle prompt
                // has gone unanswered for 15 s.
                Assert.True(PumpUntil(() => relogin.Done && dispatcher.Online, 60000));
            }

            // The loss prompt is recognised by its title, and either Offline or Ok is accepted on
            // it.
            using (var lost = new Answers(form => form.Text == "Connection Lost" && (Answer("frmSimpleMessage", "Offline")(form) || Answer("frmSimpleMessage", "Ok")(form))))
            {
                clock.Stop();
                try
                {
                    Assert.True(PumpUntil(() => lost.Done, 60000));
                    Assert.False(dispatcher.Online);

                    // Reconnecting while the clock is still away: Cancel gives up, and the program says so.
                    using (var giveUp = new Answers(Answer("CommsActionInProgress", "Cancel"), Answer("frmSimpleMessage", "Ok")))
                    {
                        // Reconnect is called directly with the editor, its dispatcher and false.
                        // With the clock still stopped, the Cancel on the progress window and the
                        // Ok on the message after it must both be reached within 30 s.
                        typeof(MainWind).GetMethod("Reconnect", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(main, new object[] { editor, dispatcher, false });
                        Assert.True(PumpUntil(() => giveUp.Done, 30000));
                    }
                }
                finally
                {
                    clock.Start();
                }
            }
        }

        [Fact]
        public void OfflineOpensEachShippedDescriptorWithoutAClock()
        {
            // MyOfflineConfigs is filled by Main. When it is still null, it is built here from the
            // embedded resources and keyed by the part after the ValvaVia.Data.Offline. prefix;
            // for example, ValvaVia.Data.Offline.TCG02G.csv becomes TCG02G.csv.
            if (Program.MyOfflineConfigs == null)
            {
                // As Main fills it.
                Assembly program = typeof(MainWind).Assembly;
                Program.MyOfflineConfigs = program.GetManifestResourceNames().Where(x => x.StartsWith("ValvaVia.Data.Offline."))
                    .ToDictionary(x => x.Substring("ValvaVia.Data.Offline.".Length), x =>
                    {
                        var bytes = new MemoryStream();
                        program.GetManifestResourceStream(x).CopyTo(bytes);
                        return bytes.ToArray();
                    });
            }
            var names = Program.MyOfflineConfigs.Keys.OrderBy(x => x).ToList();
            Assert.Contains("TCG02G.csv", names);
            Assert.Contains("NTS-100.xml", names);
            foreach (string name in names)
            {
                // Selects this descriptor in the OfflineClocks list box, then presses Open. The
                // assignment yields name, which is not null, so the step always goes on to Answer.
                using (new Answers(form => form.GetType().Name == "OfflineClocks" && (AllControls(form).OfType<ListBox>().Single().SelectedItem = name) != null && Answer("OfflineClocks", "Open")(form)))
                {
                    Call("OffLine_Click");
                }
                // Each offline editor has no dispatcher and shows (offline) in its title. One
                // editor per descriptor must remain open.
                UnitWind editor = Editors.Last();
                Assert.Null(editor.MyDispatcher);
                Assert.Contains("(offline)", editor.Text);
            }
            Assert.Equal(names.Count, Editors.Count);

            // With Ctrl held, a descriptor file is picked instead.
            string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".csv");
            System.IO.File.WriteAllBytes(file, Program.MyOfflineConfigs["TCG02G.csv"]);
            HoldControl(true);
            try
            {
                using (var pick = new Answers(File("Open", file)))
                {
                    Call("OffLine_Click");
                    Assert.True(pick.Done);
                }
            }
            finally
            {
                HoldControl(false);
                System.IO.File.Delete(file);
            }
            Assert.Equal(names.Count + 1, Editors.Count);
            Assert.Null(Editors.Last().MyDispatcher);
            // The CSV and XML descriptors must map to different product info types.
            Assert.NotEqual(Solrenor.ProductCodes.SpecificProduct.GetProductInfo(Program.LoadOfflineConfig(new MemoryStream(Program.MyOfflineConfigs["TCG02G.csv"]), null)).GetType(),
                Solrenor.ProductCodes.SpecificProduct.GetProductInfo(Program.LoadOfflineConfig(new MemoryStream(Program.MyOfflineConfigs["NTS-100.xml"]), null)).GetType());
        }

        [Fact]
        public void ADescriptorThatDoesNotParseOpensNothing()
        {
            // Two inputs that LoadOfflineConfig cannot turn into a descriptor must give null. Then
            // a single malformed entry replaces the list, so that opening it adds no editor; the
            // saved dictionary is put back in finally.
            Assert.Null(Program.LoadOfflineConfig(new MemoryStream(Encoding.UTF8.GetBytes("<ClockConfig><system/></ClockConfig>")), null));
            Assert.Null(Program.LoadOfflineConfig(new MemoryStream(Encoding.UTF8.GetBytes("not a clock descriptor")), null));
            var saved = Program.MyOfflineConfigs;
            Program.MyOfflineConfigs = new Dictionary<string, byte[]> { { "broken.xml", Encoding.UTF8.GetBytes("<ClockConfig version=\"1.0\"><unterminated") } };
            try
            {
                using (new Answers(Answer("OfflineClocks", "Open")))
                {
                    Call("OffLine_Click");
                }
                Assert.Empty(Editors);
            }
            finally
            {
                Program.MyOfflineConfigs = saved;
            }
        }

        [Fact]
        public void TheShippedDataParses()
        {
            Assembly program = typeof(MainWind).Assembly;
            var metadata = new ObjectMetadata();
            // Parses the embedded metadata, then checks an access type, a base type, and that
            // object 116 maps to user.name.1.
            metadata.ParseInfo(program.GetManifestResourceStream("ValvaVia.Data.metadata.txt"));
            Assert.Equal(KavElement.AccessType.ReadWrite, metadata.GetAccess("system.unitname"));
            Assert.Equal(KavElement.Base.IPAddress, metadata.GetBaseType("ipv4.address"));
            Assert.Equal("user.name.1", metadata.GetObjectName(116).Full);

            var config = new KavSet();
            config.Set("user.name.1", "admin");
            config.Set("user.row_status.1", 1);
            config.Set("group.session_timeout.1", 300);
            var translator = new ConfigTranslator(metadata, Program.ObjectFormatters());
            // print returns the formatted value and passes the label out through name. The
            // comparison yields name only when the value is admin, so one assert checks both the
            // label and the value.
            Assert.Equal("User (admin): Name", translator.print(config, "user.name.1", out string name, out string[] used, out bool valid, out ConfigObjectFormatter formatter) == "admin" ? name : null);
            // This overload formats with the unit, so the timeout of 300 prints as "300 Seconds".
            Assert.Equal("300 Seconds", translator.print(config, "group.session_timeout.1"));

            // Help lookups use Section=control keys, and both entries must be found in the
            // embedded help text.
            var help = new HelpDictionary.HelpAccessor(HelpDictionary.FromStream(program.GetManifestResourceStream("ValvaVia.Data.help.txt")));
            Assert.NotNull(help.GetHelpForControl("Discovery=pbDiscover"));
            Assert.NotNull(help.GetHelpForControl("Toolbar=pbStore"));
        }
    }
}
