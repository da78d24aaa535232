/*
 * Checks the CRC that seals encrypted sections, the password dialogs' policy rules and the address
 * entry dialog. Each dialog is shown modally, and once it is shown a queued callback fills its
 * text boxes, clicks a button and captures the result. If the dialog is still open after the
 * click, the callback closes it with Cancel so ShowDialog returns. Policy builds the settings each
 * password test starts from, and the tests then check which password keys the dialog wrote into
 * that set.
 */
using System;
using System.Linq;
using System.Net;
using System.Text;
using System.Windows.Forms;
using CommonForms;
using KAV;
using Solrenor.Privacy;
using Xunit;

namespace ValvaVia.Tests
{
    /// <summary>
    /// The rules the dialogs carry: the CRC that guards encrypted file sections, the password
    /// policy of the password dialogs, and the address entry. The dialogs are driven as their
    /// callers show them (ShowDialog), under xvfb-run.
    /// </summary>
    [Collection("WinForms")]
    public class DialogsTests
    {
        [Fact]
        public void Crc32_GivesTheStandardCheckValueAndCatchesACorruptedCopy()
        {
            byte[] data = Encoding.ASCII.GetBytes("123456789");
            // "123456789" is the usual CRC-32 check input, and the expected value is given in the
            // byte order ComputeHash returns.
            Assert.Equal(new byte[] { 0xCB, 0xF4, 0x39, 0x26 }, new CRC32().ComputeHash(data, 0, data.Length));

            // As XMLconfig seals a section: the CRC of the data appended after it.
            byte[] sealedData = new byte[data.Length + 4];
            data.CopyTo(sealedData, 0);
            new CRC32().ComputeHash(sealedData, 0, data.Length).CopyTo(sealedData, data.Length);
            // HashTest takes the whole buffer and checks its last four bytes against the CRC of
            // the rest.
            Assert.True(new CRC32().HashTest(sealedData));

            byte[] corrupted = (byte[])sealedData.Clone();
            // Flipping one bit of the data must make the check fail.
            corrupted[3] ^= 0x01;
            Assert.False(new CRC32().HashTest(corrupted));
        }

        private static KavSet Policy()
        {
            // Minimum 8, maximum 16, at least three of four character kinds, and no user name;
            // "operator" is the name that last rule checks against.
            KavSet set = new KavSet();
            set.Set("system.security_policy.password_count", 1);
            set.Set("system.security_policy.password.min_length", 8);
            set.Set("system.security_policy.password.max_length", 16);
            set.Set("system.security_policy.password.n_of_four", 3);
            set.Set("system.security_policy.password.cant_contain_username", true);
            set.Set("user.own.name", "operator");
            return set;
        }

        /// <summary>
        /// Shows the dialog, fills the named text boxes and presses the named button. Returns the
        /// dialog's answer to that press (None while it stays open) and the status line shown.
        /// </summary>
        private static Tuple<DialogResult, string> Drive(Form form, string button, params string[] fields)
        {
            DialogResult answer = DialogResult.None;
            string status = null;
            // BeginInvoke defers the work until the modal loop of ShowDialog is running, so the
            // click is handled by the shown dialog.
            form.Shown += (s, e) => form.BeginInvoke(new MethodInvoker(() =>
            {
                for (int i = 0; i < fields.Length; i += 2)
                {
                    form.Controls.Find(fields[i], true).Single().Text = fields[i + 1];
                }
                ((Button)form.Controls.Find(button, true).Single()).PerformClick();
                // Read right after the click: OK when the dialog accepted, None while it stays
                // open on an error.
                answer = form.DialogResult;
                // lStatus is the status line; a form without one gives null.
                Control[] label = form.Controls.Find("lStatus", true);
                status = label.Length > 0 ? label[0].Text : null;
                if (answer == DialogResult.None)
                {
                    // Without this a refused dialog would stay open and ShowDialog would never
                    // return.
                    form.DialogResult = DialogResult.Cancel;
                }
            }));
            form.ShowDialog();
            return Tuple.Create(answer, status);
        }

        private static Tuple<DialogResult, string> ChangePassword(KavSet data, string current, string password, string confirm)
        {
            using (frmPasswordChange form = new frmPasswordChange(data, true, true))
            {
                return Drive(form, "bOK", "tbCurrent", current, "tbNew", password, "tbConfirm", confirm);
            }
        }

        [Fact]
        public void PasswordChange_AcceptsAPasswordThatMeetsThePolicy()
        {
            KavSet data = Policy();
            var result = ChangePassword(data, "old-Pass1", "Good-Pass7", "Good-Pass7");
            Assert.Equal(DialogResult.OK, result.Item1);
            // Accepted values are written into the given set under password.auth, both the current
            // and the new value.
            Assert.Equal("old-Pass1", data["password.auth.current"].String);
            Assert.Equal("Good-Pass7", data["password.auth.new"].String);
        }

        [Theory]
        [InlineData("Sh0rt!", "Sh0rt!", "at least 8")]
        [InlineData("Far-Too-Long-Pass123", "Far-Too-Long-Pass123", "at most 16")]
        [InlineData("lowercase12", "lowercase12", "at least 3 of")]
        [InlineData("My-Operator-9", "My-Operator-9", "user name")]
        [InlineData("Good-Pass7", "Good-Pass8", "do not match")]
        public void PasswordChange_RefusesAPasswordThatBreaksThePolicy(string password, string confirm, string reason)
        {
            // Each row breaks one rule: 6 characters, 20 characters, only two kinds (lower case
            // and digits), the user name in another case, and a confirmation that differs.
            KavSet data = Policy();
            var result = ChangePassword(data, "old-Pass1", password, confirm);
            Assert.Equal(DialogResult.None, result.Item1);
            Assert.Contains(reason, result.Item2);
            // A refusal writes nothing into the set.
            Assert.False(data.ContainsKey("password.auth.new"));
        }

        [Fact]
        public void PasswordChange_WithoutCurrent_SetsTheNewPrivacyPasswordOnly()
        {
            // As the user tab sets another user's privacy password.
            KavSet data = Policy();
            using (frmPasswordChange form = new frmPasswordChange(data, false, true))
            {
                // After NoCurrent the test fills only the new and confirm boxes, and the result
                // lands under password.priv with no current value.
                form.NoCurrent();
                var result = Drive(form, "bOK", "tbNew", "Priv-Pass42", "tbConfirm", "Priv-Pass42");
                Assert.Equal(DialogResult.OK, result.Item1);
            }
            Assert.Equal("Priv-Pass42", data["password.priv.new"].String);
            Assert.False(data.ContainsKey("password.priv.current"));
            Assert.False(data.ContainsKey("password.auth.new"));
        }

        [Fact]
        public void DualPasswordChange_ChecksBothPasswordsAgainstThePolicy()
        {
            KavSet data = Policy();
            // A count of 2 makes the policy cover the dual dialog's two password pairs.
            data.Set("system.security_policy.password_count", 2);
            using (frmDualPasswordChange form = new frmDualPasswordChange(data, true, true))
            {
                var refused = Drive(form, "bOK", "tbAuthCurrent", "old-Auth1", "tbAuthNew", "New-Auth11", "tbAuthConfirm", "New-Auth11",
                    "tbPrivCurrent", "old-Priv1", "tbPrivNew", "weakpriv", "tbPrivConfirm", "weakpriv");
                Assert.Equal(DialogResult.None, refused.Item1);
                // "weakpriv" has 8 characters but only lower case, so it is refused with a status
                // naming the privacy password, and the valid auth password is not written either.
                Assert.StartsWith("Privacy password:", refused.Item2);
            }
            Assert.False(data.ContainsKey("password.auth.new"));

            using (frmDualPasswordChange form = new frmDualPasswordChange(data, true, true))
            {
                var accepted = Drive(form, "bOK", "tbAuthCurrent", "old-Auth1", "tbAuthNew", "New-Auth11", "tbAuthConfirm", "New-Auth11",
                    "tbPrivCurrent", "old-Priv1", "tbPrivNew", "New-Priv22", "tbPrivConfirm", "New-Priv22");
                Assert.Equal(DialogResult.OK, accepted.Item1);
            }
            Assert.Equal("old-Auth1", data["password.auth.current"].String);
            Assert.Equal("New-Auth11", data["password.auth.new"].String);
            Assert.Equal("old-Priv1", data["password.priv.current"].String);
            Assert.Equal("New-Priv22", data["password.priv.new"].String);
        }

        private static IPAddress EnterAddress(string text, string button)
        {
            using (IpAddressEntry entry = new IpAddressEntry())
            {
                entry.Shown += (s, e) => entry.BeginInvoke(new MethodInvoker(() =>
                {
                    // The accepted case types the address with surrounding spaces, and the dialog
                    // still parses it.
                    entry.Controls.Find("tbAddress", true).Single().Text = text;
                    ((Button)entry.Controls.Find(button, true).Single()).PerformClick();
                }));
                // ShowDialog on this dialog returns the parsed address, or null.
                return entry.ShowDialog();
            }
        }

        [Fact]
        public void IpAddressEntry_GivesTheAddressEntered()
        {
            Assert.Equal(IPAddress.Parse("192.168.1.20"), EnterAddress(" 192.168.1.20 ", "bOK"));
        }

        [Theory]
        [InlineData("")]
        [InlineData("clock")]
        [InlineData("10.1")]
        [InlineData("192.168.1.300")]
        [InlineData("::1")]
        public void IpAddressEntry_GivesNullForAnEmptyOrInvalidEntry(string text)
        {
            // Each row is rejected: empty, a name, a short dotted form, an octet above 255, and an
            // IPv6 address.
            Assert.Null(EnterAddress(text, "bOK"));
        }

        [Fact]
        public void IpAddressEntry_GivesNullWhenCancelled()
        {
            // Cancel gives null even though the address is valid.
            Assert.Null(EnterAddress("192.168.1.20", "bCancel"));
        }
    }
}
