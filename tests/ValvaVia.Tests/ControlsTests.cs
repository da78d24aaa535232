/*
 * Exercises the IP address, log-scale combo and daylight-saving rule controls by hosting each on
 * one shared Form and setting their properties directly. Every helper adds its control to the host
 * and shows it before the test touches the control. xUnit creates a new instance of the class for
 * each test, so each test gets a fresh host, and disposing it disposes the controls it holds. The
 * address and combo tests check text, value and change events, while the DST tests feed rules in,
 * read them back and inspect what the change callback was given.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using IPAddressControlLib;
using Solrenor.Controls;
using ValvaVia.Controls;
using Xunit;

namespace ValvaVia.Tests
{
    /// <summary>
    /// The rules of the entry controls, driven the way the tabs drive them (UserTabControl's
    /// SetIPAddress/GetIPAddress and SetLogComboBox/GetLogComboBox, TimeTab's daylight-saving rows).
    /// Run under xvfb-run.
    /// </summary>
    public class ControlsTests : IDisposable
    {
        /// <summary>
        /// One form per test instance: every control built by the helpers becomes its child, so it
        /// is disposed with the form.
        /// </summary>
        readonly Form host = new Form();

        /// <summary>
        /// Adds the control to the host before showing it, so the control is shown with the form,
        /// and returns the same control so callers can assign it in one step.
        /// </summary>
        T Hosted<T>(T control) where T : Control
        {
            host.Controls.Add(control);
            host.Show();
            return control;
        }

        /// <summary>
        /// xUnit calls this after each test because the class implements IDisposable.
        /// </summary>
        public void Dispose()
        {
            host.Dispose();
        }

        IPAddressControl NewAddressControl()
        {
            // As the designers build it: blank text, then the handlers wired.
            IPAddressControl ip = new IPAddressControl();
            ip.AllowInternalTab = false;
            ip.AutoHeight = true;
            ip.BorderStyle = BorderStyle.Fixed3D;
            ip.ReadOnly = false;
            // Three dots is the text of an empty address: four blank fields with their separators,
            // as the next test reads back.
            ip.Text = "...";
            return Hosted(ip);
        }

        [Fact]
        public void AddressLoadedFromTheClockReadsBackDottedAndAsBytes()
        {
            IPAddressControl ip = NewAddressControl();
            int changes = 0;
            ip.TextChanged += (s, e) => changes++;

            // The single TextChanged counted below shows that loading all four octets raises one
            // event, not one per field.
            ip.SetAddressBytes(new byte[] { 192, 168, 1, 20 });

            Assert.Equal("192.168.1.20", ip.ToString());
            Assert.Equal(new byte[] { 192, 168, 1, 20 }, ip.GetAddressBytes());
            Assert.Equal(1, changes);

            // Loading the same address again is no change.
            ip.SetAddressBytes(new byte[] { 192, 168, 1, 20 });
            Assert.Equal(1, changes);
        }

        [Fact]
        public void EmptyAddressIsBlankAndSendsZeros()
        {
            IPAddressControl ip = NewAddressControl();

            // With no digits entered the control renders only its separators, and GetAddressBytes
            // turns each blank field into 0.
            Assert.Equal("...", ip.ToString());
            Assert.Equal(new byte[] { 0, 0, 0, 0 }, ip.GetAddressBytes());

            // Clearing the text to an empty string still reads back in the blank dotted form.
            ip.Text = "";
            Assert.Equal("...", ip.ToString());
        }

        [Fact]
        public void InvalidAddressTextKeepsOnlyWhatAFieldCanHold()
        {
            IPAddressControl ip = NewAddressControl();

            ip.Text = "300.1x.abc.4.9";
            // Above 255 is capped, non-digits are dropped, a fifth field is ignored.
            Assert.Equal("255.1..4", ip.ToString());
            // A blank field reads as 0 in the bytes while staying blank in the text: "1x" became 1
            // and "abc" became blank.
            Assert.Equal(new byte[] { 255, 1, 0, 4 }, ip.GetAddressBytes());

            ip.Text = "010.0.0.1234";
            // Leading zeros are dropped ("010" gives 10), and a field holds three digits, so
            // "1234" keeps its first three, 123.
            Assert.Equal("10.0.0.123", ip.ToString());
        }

        [Fact]
        public void EditedAddressIsSeenAsAChangeUntilItIsPutBack()
        {
            IPAddressControl ip = NewAddressControl();
            ip.SetAddressBytes(new byte[] { 10, 0, 0, 1 });
            string oldValue = ip.ToString();
            List<string> seen = new List<string>();
            // Records the text at each event, so the test sees the order of the changes and not
            // just their count.
            ip.TextChanged += (s, e) => seen.Add(((IPAddressControl)s).ToString());

            ip.Text = "10.0.0.2";
            ip.Text = "10.0.0.1";

            // Each assignment that differs raises one event, and the final text equals the loaded
            // text, so a caller comparing with oldValue sees no change.
            Assert.Equal(new[] { "10.0.0.2", "10.0.0.1" }, seen);
            Assert.Equal(oldValue, ip.ToString());
        }

        LogComboBox NewLogCombo(int min, int max)
        {
            // As NtpPanelClient builds it: Value = 127 in the designer, the range afterwards.
            LogComboBox combo = new LogComboBox();
            combo.DropDownStyle = ComboBoxStyle.DropDownList;
            // 127 is the unset value, and the tests below read it back whenever no valid step is
            // selected.
            combo.Value = 127;
            Hosted(combo);
            // The range is set after hosting, and the next test checks that Value is still 127
            // afterwards.
            combo.SetLogRange(min, max);
            return combo;
        }

        [Fact]
        public void LogComboStartsUnsetAndOffersTheRange()
        {
            LogComboBox combo = NewLogCombo(-3, 6);

            // A range of -3 to 6 gives ten entries, one per power of two from 2^-3 = 1/8 s up to
            // 2^6 = 64 s, and with Value unset nothing is selected, so Text is empty.
            Assert.Equal(127, combo.Value);
            Assert.Equal("", combo.Text);
            Assert.Equal(10, combo.Items.Count);
            Assert.Equal("1/8 s", combo.Items[0]);
            Assert.Equal("64 s", combo.Items[9]);
        }

        [Fact]
        public void LogComboValueFromTheClockShowsItsOwnText()
        {
            LogComboBox combo = NewLogCombo(-3, 15);

            // SetLogComboBox records GetString(value) as the old value and compares it with Text.
            foreach (int value in new[] { -3, 0, 4, 15 })
            {
                string oldValue = combo.GetString(value);
                combo.Value = value;
                Assert.Equal(value, combo.Value);
                Assert.Equal(oldValue, combo.Text);
            }
            // GetString gives an interval of 2^value seconds, so 4 gives 16 s.
            Assert.Equal("16 s", combo.GetString(4));
        }

        [Fact]
        public void LogComboValueOutsideTheRangeIsUnsetAndNotAChange()
        {
            LogComboBox combo = NewLogCombo(-3, 5);
            combo.Value = 2;

            // 9 lies above the top of the range, 5. The value falls back to 127, whose string is
            // empty, so Text matches the oldValue taken here and a caller sees no change.
            string oldValue = combo.GetString(9);
            combo.Value = 9;

            Assert.Equal(127, combo.Value);
            Assert.Equal(oldValue, combo.Text);
            Assert.Equal("", combo.GetString(127));
        }

        [Fact]
        public void LogComboKeepsItsValueWhenTheRangeIsSetAgain()
        {
            LogComboBox combo = NewLogCombo(-3, 15);
            combo.Value = 3;

            // Narrowing the range keeps a value still inside it (3 lies in 0..6) but unsets one
            // that falls out (3 is below 4).
            combo.SetLogRange(0, 6);
            Assert.Equal(3, combo.Value);

            combo.SetLogRange(4, 6);
            Assert.Equal(127, combo.Value);
        }

        /// <summary>
        /// Records the last call of the change callback given to setup: the name and the before and
        /// after strings, reporting a change when those two differ.
        /// </summary>
        class ChangeRecorder
        {
            public string Name, From, To;
            public bool Changed(string name, string from, string too)
            {
                Name = name;
                From = from;
                To = too;
                return from != too;
            }
        }

        /// <summary>
        /// Builds a TimeOnOff from its five fields. In these tests instance 5 means the last
        /// weekday of the month, and dayOfWeek 0 makes instance the day of the month.
        /// </summary>
        static TimeOnOff Rule(int month, int dayOfWeek, int instance, int hour, int minute)
        {
            TimeOnOff t = new TimeOnOff();
            t.Month = month;
            t.DayOfWeek = dayOfWeek;
            t.Instance = instance;
            t.Hour = hour;
            t.Minute = minute;
            return t;
        }

        /// <summary>
        /// Compares the five fields as arrays, so a failure shows every field at once.
        /// </summary>
        static void AssertRule(TimeOnOff expected, TimeOnOff actual)
        {
            Assert.Equal(new[] { expected.Month, expected.DayOfWeek, expected.Instance, expected.Hour, expected.Minute },
                new[] { actual.Month, actual.DayOfWeek, actual.Instance, actual.Hour, actual.Minute });
        }

        [Fact]
        public void DstRuleLoadedEditedAndPutBack()
        {
            ChangeRecorder changes = new ChangeRecorder();
            DST_start_selection dst = Hosted(new DST_start_selection());
            dst.setup(changes.Changed);

            // Last Sunday of March at 01:00, as the clock sends it.
            dst.SetTime(Rule(3, 1, 5, 1, 0), false);
            // A rule loaded by SetTime is the baseline, so HasChanged stays false right after it.
            Assert.False(dst.HasChanged);
            AssertRule(Rule(3, 1, 5, 1, 0), dst.GetTime());

            // The time zone lookup picks the 2nd Sunday of March at 02:00.
            dst.UpdateTime(Rule(3, 1, 2, 2, 0));
            Assert.True(dst.HasChanged);
            AssertRule(Rule(3, 1, 2, 2, 0), dst.GetTime());
            // The callback name joins with commas the five objects the start row covers, all under
            // ldt_on.
            Assert.Equal("localtime.ldt_on.month,localtime.ldt_on.day_of_week,localtime.ldt_on.instance,localtime.ldt_on.time.hour,localtime.ldt_on.time.minute", changes.Name);
            Assert.NotEqual(changes.From, changes.To);

            // Putting the loaded rule back clears HasChanged, and the callback is then given equal
            // strings.
            dst.UpdateTime(Rule(3, 1, 5, 1, 0));
            Assert.False(dst.HasChanged);
            Assert.Equal(changes.From, changes.To);
        }

        [Fact]
        public void DstFixedDateRuleUsesInstanceAsTheDay()
        {
            ChangeRecorder changes = new ChangeRecorder();
            DST_end_selection dst = Hosted(new DST_end_selection());
            dst.setup(changes.Changed);

            // The 14th of October at 03:00: day of week 0 marks a fixed date.
            dst.SetTime(Rule(10, 0, 14, 3, 0), false);
            // Day of week 0 switches the row into fixed-date mode, and GetTime still returns 14 as
            // the instance.
            Assert.True(dst.FixedDate);
            AssertRule(Rule(10, 0, 14, 3, 0), dst.GetTime());

            // TimeTab's "same day" box cleared: back to a weekday rule, the day past the last
            // instance becoming "last".
            dst.FixedDate = false;
            // With fixed date cleared, the asserts expect a real weekday and instance 5, and the
            // change is reported under the ldt_off objects of the end row.
            TimeOnOff t = dst.GetTime();
            Assert.NotEqual(0, t.DayOfWeek);
            Assert.Equal(5, t.Instance);
            Assert.True(dst.HasChanged);
            Assert.StartsWith("localtime.ldt_off.month,", changes.Name);
        }
    }
}
