using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using ClockStandIn;
using Comms;
using KAV;
using Solrenor.UnitWindow;
using Xunit;
using static ValvaVia.Tests.ClockWindowTabsTests;
using static ValvaVia.Tests.ClockWindowToolbarTests;
using Timer = System.Windows.Forms.Timer;

namespace ValvaVia.Tests
{
    /// <summary>
    /// The legacy jobs (ClockConnectionRCM), through the program's own classes as the main window
    /// joins them, against the stand-in made a legacy unit (plain: protocol 4; scrambled: 8).
    /// </summary>
    [Collection("StandIn")]
    public class LegacyJobsTests
    {
        // Dispatchers stay referenced (see NetworkJobsTests) and are closed by each test.
        static readonly List<Dispatcher> Opened = new List<Dispatcher>();
        readonly StandInClock clock;

        public LegacyJobsTests(StandInFixture fixture)
        {
            clock = fixture.Clock;
        }

        /// <summary>Add by address, then Configure (no log-in asked: the unit is insecure).</summary>
        void WithUnit(bool scrambled, Action<LegacyClock, ClockConnectionRCM, Dispatcher> job)
        {
            // A fresh LegacyClock per call, so settings stored by one test never show up in
            // another.
            var unit = new LegacyClock(scrambled);
            clock.Legacy = unit;
            Dispatcher dispatcher = null;
            try
            {
                var disco = new ClockDiscovery();
                // Asking with an unspecified protocol lets the discovery work out which one the
                // unit speaks, and the assertions below check it chose 8 for the scrambled unit
                // and 4 for the plain one.
                ClockConnectionInfo info = disco.QueryClock((byte)ClockDiscovery.ProtocolMask.Unspecified, "127.0.0.1", 5000).Result;
                Assert.Equal(scrambled ? 8 : 4, (int)info.Protocol);
                Assert.True(info.Insecure);
                // MainWind.login_RequestComms; the log-in dialog logs an insecure unit in at once.
                var conn = (ClockConnectionRCM)disco.GetClockConnection(info);
                Assert.Equal(Result.OK, conn.RefreshMetadata(CancellationToken.None).Result);
                // The metadata must be refreshed before the dispatcher is made from the
                // connection, as the main window does.
                dispatcher = new Dispatcher(conn, Program.MyMetadata, "user");
                Opened.Add(dispatcher);
                // The insecure unit takes any credentials, so this log-in succeeds without a real
                // password.
                Assert.Equal(Result.OK, dispatcher.Login(false, "user", "password", "password").Result);
                job(unit, conn, dispatcher);
            }
            finally
            {
                // If setup failed before the dispatcher existed there is nothing to release, but
                // the unit is still cleared below.
                if (dispatcher != null)
                    dispatcher.Disassociate(null);
                clock.Legacy = null;
            }
        }

        /// <summary>
        /// Fails the test at once if GetAll does not return OK, so callers can index the result
        /// without checking.
        /// </summary>
        static KavSet ReadAll(Dispatcher dispatcher)
        {
            var config = new KavSet();
            Assert.Equal(Result.OK, dispatcher.GetAll(config).Result);
            return config;
        }

        /// <summary>
        /// Only elements marked ReadWrite are written to the unit, so a change made with any other
        /// access type would be ignored.
        /// </summary>
        static KavSet Change(string key, object value)
        {
            var change = new KavSet();
            change.Set(key, value, KavElement.AccessType.ReadWrite);
            return change;
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void DiscoverAndAddByAddressFindTheUnit(bool scrambled)
        {
            clock.Legacy = new LegacyClock(scrambled);
            try
            {
                var found = new ConcurrentBag<ClockConnectionInfo>();
                // The callback returns false for every reply, so every clock found is collected,
                // not just the first.
                new ClockDiscovery().FindClocks(31, 250, 2, x => { found.Add(x); return false; }).Wait();
                ClockConnectionInfo info = found.First(x => x.ClockId == "\u0002LGC1");
                Assert.Equal(scrambled ? 8 : 4, (int)info.Protocol);
                // The plain block carries no unit name, so only the scrambled unit reports one.
                Assert.Equal(scrambled ? "Legacy stand-in" : "", info.Name);
                Assert.Equal("synced", info.Status);
                Assert.StartsWith("127.0.0.1", info.RemoteAddress);
            }
            finally
            {
                clock.Legacy = null;
            }
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void ConfigureShowsTheUnitsValues(bool scrambled)
        {
            WithUnit(scrambled, (unit, conn, dispatcher) =>
            {
                KavSet config = ReadAll(dispatcher);
                Assert.Equal("TCG01E", config["system.model"].String);
                Assert.Equal("127.0.0.1", config["ipv4.address"].IPv4.ToString());
                Assert.Equal("public", config["snmp.community.public"].String);
                Assert.Equal("synced", config["system.status"].String);
                // Compared with the unit's own clock rather than a fixed year, so the test does
                // not depend on when it runs.
                Assert.Equal(unit.Now.Year, (int)config["time.utc.year"].UInt32);
            });
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void AChangeIsStoredAndReadBack(bool scrambled)
        {
            WithUnit(scrambled, (unit, conn, dispatcher) =>
            {
                // The first read loads the settings before the change is sent; the second shows
                // the value the unit kept.
                ReadAll(dispatcher);
                Assert.Equal(Result.OK, dispatcher.Set(Change("snmp.community.public", "stored")).Result);
                Assert.Equal("stored", ReadAll(dispatcher)["snmp.community.public"].String);
            });
        }

        [Fact]
        public void SetTimeMovesTheUnitsClock()
        {
            WithUnit(true, (unit, conn, dispatcher) =>
            {
                ReadAll(dispatcher);
                // Sent on the connection directly, bypassing the dispatcher; the following read
                // sees the new date.
                Assert.True(conn.send_set_time(new DateTime(2031, 2, 3, 4, 5, 6)));
                KavSet config = ReadAll(dispatcher);
                Assert.Equal(2031, (int)config["time.utc.year"].UInt32);
                Assert.Equal(2, (int)config["time.utc.month"].UInt32);
            });
        }

        [Fact]
        public void ALicenceKeyIsSentAndTheUnitsAnswerKept()
        {
            WithUnit(false, (unit, conn, dispatcher) =>
            {
                // With this key set on the unit, only this exact string is accepted as a licence.
                unit.LicenceKey = "ABCD-1234";
                Assert.Equal(0, ReadAll(dispatcher)["system.licenses.ntp"].Int32);
                // A key the unit rejects makes send_license_key return false.
                Assert.False(conn.send_license_key("ABCD-9999"));
                Assert.Equal(Result.OK, dispatcher.Set(Change("system.licenses.install", "ABCD-1234")).Result);
                KavSet config = ReadAll(dispatcher);
                // An accepted key turns the NTP licence from 0 into int.MaxValue.
                Assert.Equal(int.MaxValue, config["system.licenses.ntp"].Int32);
                // The install result is read back by its own key with Get, where the unit's answer
                // is kept.
                var install = new KavSet("system.licenses.install");
                Assert.Equal(Result.OK, dispatcher.Get(install).Result);
                Assert.Equal("success", install["system.licenses.install"].String);
            });
        }

        /// <summary>system.restart 255 sends a reset (command 7), 85 a GPS reset (command 8).</summary>
        [Theory]
        [InlineData(255u, false)]
        [InlineData(85u, true)]
        public void ResetReachesTheUnit(uint restart, bool gps)
        {
            WithUnit(false, (unit, conn, dispatcher) =>
            {
                ReadAll(dispatcher);
                Assert.Equal(Result.OK, dispatcher.Set(Change("system.restart", restart)).Result);
                // The reset may reach the unit only after Set returns, so the count is polled for
                // up to 3000 ms.
                Assert.True(SpinWait.SpinUntil(() => (gps ? unit.GpsResets : unit.Resets) == 1, 3000));
                // Each restart value must trigger only its own command and leave the other counter
                // untouched.
                Assert.Equal(0, gps ? unit.Resets : unit.GpsResets);
            });
        }

        /// <summary>A request that the unit leaves unanswered through all its resends no longer holds up the ones after it.</summary>
        [Fact]
        public void AfterTheUnitWasAwayItsSettingsAreReadAgain()
        {
            WithUnit(false, (unit, conn, dispatcher) =>
            {
                ReadAll(dispatcher);
                clock.Legacy = null;
                Assert.False(conn.send_set_time(new DateTime(2031, 2, 3, 4, 5, 6)));
                // Eleven seconds covers the first send and the three resends (9 s) with room to
                // spare, so the request has been given up by then.
                Thread.Sleep(11000); // sent once, then resent three times 3 s apart
                // The unit returns while later requests may still be resending, and one of those
                // resends gets answered.
                clock.Legacy = unit;
                Thread.Sleep(3500); // a poll still being resent is answered
                // Reading all the settings again now succeeds, showing the unanswered request no
                // longer blocks the queue.
                Assert.Equal("public", ReadAll(dispatcher)["snmp.community.public"].String);
            });
        }

        /// <summary>Refresh while the unit does not answer says so and keeps the settings that were read.</summary>
        [Fact]
        public void RefreshWithTheUnitAwayKeepsTheSettings()
        {
            WithUnit(false, (unit, conn, dispatcher) =>
            {
                UnitWind editor = Open(dispatcher);
                try
                {
                    clock.Legacy = null;
                    // Qualified on purpose: the local Press has a different signature. This one
                    // closes the failure dialog and records its text.
                    using (var dialogs = new Dialogs(ClockWindowToolbarTests.Press("CommsActionInProgress", "Close")))
                    {
                        Click(editor, "pbRefresh_Click");
                        Assert.Equal("CommsActionInProgress: Refresh: Refresh Settings: Failed.", dialogs.Seen.Single());
                    }
                    // currentConfig is private, so it is read through Field; it still holds the
                    // value from before the failed refresh.
                    Assert.Equal("public", Field<KavSet>(editor, "currentConfig")["snmp.community.public"].String);
                }
                finally
                {
                    editor.Close();
                }
            });
        }

        /// <summary>MainWind.pbConfigure_Click for an insecure unit after the log-in: the banner, GetAll, the window.</summary>
        static UnitWind Open(Dispatcher dispatcher)
        {
            // Fetching the banner before GetAll matches the order the main window uses before
            // building the window.
            dispatcher.Get(new KavSet("system.login_banner")).Wait();
            var editor = new UnitWind(dispatcher, ReadAll(dispatcher), null);
            dispatcher.SetTimeout(editor, 0);
            editor.Show();
            // Lets the newly shown window handle its pending messages before the test reads or
            // clicks its controls.
            Application.DoEvents();
            return editor;
        }

        /// <summary>Presses the button with that text on the first open modal form of that type, from a timer while a handler waits.</summary>
        static Timer Press(string formType, string button, Action<Form> before = null)
        {
            // A Forms timer ticks on the UI thread, and a modal dialog runs its own message loop,
            // so it keeps ticking while the click that opened the dialog waits.
            var timer = new Timer { Interval = 100 };
            timer.Tick += (s, e) =>
            {
                // Only a visible modal form whose type name matches, so two timers running
                // together each answer only their own dialog.
                Form form = Application.OpenForms.Cast<Form>().FirstOrDefault(x => x.Modal && x.Visible && x.GetType().Name == formType);
                // The ampersand is removed because it only marks a keyboard shortcut in the button
                // text.
                Button b = form == null ? null : AllControls(form).OfType<Button>().FirstOrDefault(x => x.Text.Replace("&", "") == button);
                if (b != null)
                {
                    // The timer stops before the click, so each call presses at most once;
                    // disposing it in a using block ends polling if no button ever appeared.
                    timer.Stop();
                    // The optional callback fills in the form before the press, while its fields
                    // can still be reached.
                    if (before != null)
                        before(form);
                    b.PerformClick();
                }
            };
            timer.Start();
            return timer;
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void TheClockWindowOpensWithTheUnitsValues(bool scrambled)
        {
            WithUnit(scrambled, (unit, conn, dispatcher) =>
            {
                UnitWind editor = Open(dispatcher);
                try
                {
                    // Named by the unit name, or the model where the plain block carries none.
                    Assert.Contains(scrambled ? "Legacy stand-in" : "TCG01E", editor.Text);
                    Assert.Contains("S.N. 20511", editor.Text);
                }
                finally
                {
                    editor.Close();
                }
            });
        }

        [Fact]
        public void StoreOnAPlainUnitSendsTheChangedSettings()
        {
            WithUnit(false, (unit, conn, dispatcher) =>
            {
                UnitWind editor = Open(dispatcher);
                try
                {
                    Find<TextBox>(editor, "tbSNMPCommunityName").Text = "stored";
                    // This control feeds notifications.sat_count.warning, which is checked after
                    // the store.
                    Find<NumericUpDown>(editor, "nudReportLowSats").Value = 6;
                    // The store handler opens a message box, and this timer presses its OK so the
                    // click returns.
                    using (Press("MessageBoxForm", "OK"))
                    {
                        Click(editor, "pbStore_Click");
                    }
                    KavSet config = ReadAll(dispatcher);
                    Assert.Equal("stored", config["snmp.community.public"].String);
                    Assert.Equal(6, config["notifications.sat_count.warning"].Int32);
                }
                finally
                {
                    editor.Dispose(); // unprompted, if the changes stayed pending
                }
            });
        }

        [Fact]
        public void AStoredLicenceKeyShowsTheUnitsAnswer()
        {
            WithUnit(true, (unit, conn, dispatcher) =>
            {
                UnitWind editor = Open(dispatcher);
                try
                {
                    TextBox key = Find<TextBox>(editor, "tbLicenceInstall");
                    Show(key);
                    key.Text = "ABCD-9999";
                    using (Press("MessageBoxForm", "OK"))
                    {
                        Click(editor, "pbStore_Click");
                    }
                    Label result = Find<Label>(editor, "lLicenceResult");
                    // The answer arrives after the store completes, so the label is polled rather
                    // than read once.
                    Until(() => result.Text == "failure");
                    // The key box is emptied once the answer is shown.
                    Assert.Equal("", key.Text);
                }
                finally
                {
                    editor.Close();
                }
            });
        }

        [Fact]
        public void TheUnitPasswordIsTurnedOn()
        {
            WithUnit(true, (unit, conn, dispatcher) =>
            {
                UnitWind editor = Open(dispatcher);
                try
                {
                    // Filled in by the second timer from the message box's private field before it
                    // is closed.
                    string said = null;
                    // Both timers run at once: the first turns the password on and fills every
                    // text box in the password dialog, and the second catches the confirmation
                    // that follows.
                    using (Press("RCMPasswordChange", "OK", f =>
                    {
                        AllControls(f).OfType<CheckBox>().Single().Checked = true;
                        foreach (TextBox t in AllControls(f).OfType<TextBox>())
                            t.Text = "secret";
                    }))
                    using (Press("MessageBoxForm", "OK", f => said = (string)f.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(f)))
                    {
                        // Returns only after both dialogs have been answered, so the captured
                        // message is ready to check.
                        Click(editor, "pbPassword_Click");
                    }
                    Assert.Equal("Password change successful.", said);
                    // The window now holds the password as on (so its next write asks for it).
                    Assert.True(((KavSet)typeof(UnitWind).GetField("currentConfig", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(editor))["rcm.security.enable"].Bool);
                    // The unit's own settings also show the password as enabled, not just the
                    // window's copy.
                    Assert.True(ReadAll(dispatcher)["rcm.security.enable"].Bool);
                }
                finally
                {
                    editor.Close();
                }
            });
        }
    }
}
