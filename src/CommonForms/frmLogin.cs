using System;
using System.Drawing;
using System.Threading.Tasks;
using System.Windows.Forms;
using Comms;
using KAV;
using Solrenor.Config;

namespace CommonForms
{
    /// <summary>
    /// Logs a user in to a clock, or logs the user of a dispatcher in again. For a new log-in the
    /// dispatcher comes from the requestComms handler. A refused log-in is reported on the status
    /// line and the dialog stays open; it closes with OK once the log-in succeeds.
    /// </summary>
    internal class frmLogin : Form
    {
        private Label lUser;
        private TextBox tbUser;
        private Label lPassword;
        private TextBox tbPassword;
        private Label lPrivPassword;
        private TextBox tbPrivPassword;
        private Label lStatus;
        private Button bOK;
        private Button bCancel;

        private ClockConnectionInfo info;
        private Dispatcher dispatcher;
        private bool relogin;
        private bool twoPasswords;

        public event EventHandler<RequestCommsEventArgs> requestComms;

        /// <summary>
        /// Log in to a clock; the dispatcher is asked for through requestComms.
        /// </summary>
        public frmLogin(ClockConnectionInfo info)
        {
            InitializeComponent();
            this.info = info;
            Setup();
        }

        /// <summary>
        /// Log the dispatcher's user in again.
        /// </summary>
        public frmLogin(Dispatcher d)
        {
            InitializeComponent();
            dispatcher = d;
            info = d.ConnectionInfo;
            tbUser.Text = d.Username;
            tbUser.ReadOnly = true;
            Setup();
        }

        /// <summary>
        /// When set, the dialog first tries the session's stored keys (the log-in after a password
        /// change) and asks for the password only if that fails.
        /// </summary>
        public bool tryRelogin
        {
            set { relogin = value; }
        }

        /// <summary>
        /// The logged-in dispatcher once the dialog closes with OK.
        /// </summary>
        public Dispatcher Dispatcher
        {
            get { return dispatcher; }
        }

        private void Setup()
        {
            Text = string.Format("Log in to {0}", info.Name ?? info.RemoteAddress);
            // A clock with two passwords takes a separate privacy password.
            twoPasswords = info.PassCount == 2;
            lPassword.Text = twoPasswords ? "Authentication password:" : "Password:";
            lPrivPassword.Visible = twoPasswords;
            tbPrivPassword.Visible = twoPasswords;
        }

        private void frmLogin_Shown(object sender, EventArgs e)
        {
            // An insecure clock takes no user log-in (its connection logs in without credentials),
            // so there is nothing to ask.
            if (relogin || info.Insecure)
            {
                StartLogin(relogin);
            }
            else if (tbUser.ReadOnly)
            {
                tbPassword.Focus();
            }
        }

        private void bOK_Click(object sender, EventArgs e)
        {
            StartLogin(false);
        }

        private void StartLogin(bool useStoredKeys)
        {
            string username = tbUser.Text;
            string auth = tbPassword.Text;
            // With one password it serves as both the authentication and privacy password.
            string priv = twoPasswords ? tbPrivPassword.Text : auth;

            SetBusy(true);
            Task.Factory.StartNew(() =>
            {
                Dispatcher d = dispatcher;
                if (d == null && requestComms != null)
                {
                    // The handler may block while it contacts the clock, so it runs here rather
                    // than on the window's thread.
                    RequestCommsEventArgs args = new RequestCommsEventArgs(username, info);
                    requestComms(this, args);
                    d = args.dispatcher;
                }
                Result result = Result.CANCELLED;
                if (d != null)
                {
                    result = d.Login(useStoredKeys, username, auth, priv).Result;
                }
                return new Tuple<Dispatcher, Result>(d, result);
            }).ContinueWith(t =>
            {
                if (IsDisposed || !IsHandleCreated)
                {
                    return;
                }
                try
                {
                    BeginInvoke(new MethodInvoker(() => LoginDone(useStoredKeys, t.Result.Item1, t.Result.Item2)));
                }
                catch (InvalidOperationException)
                {
                }
            });
        }

        private void LoginDone(bool usedStoredKeys, Dispatcher d, Result result)
        {
            if (IsDisposed)
            {
                return;
            }
            SetBusy(false);
            if (d != null && result == Result.SUCCESS)
            {
                dispatcher = d;
                DialogResult = DialogResult.OK;
                return;
            }
            if (d != null && result == Result.PASSWORD_CHANGE)
            {
                ChangePassword(d);
                return;
            }
            if (usedStoredKeys)
            {
                // The stored keys were refused: ask for the password.
                lStatus.Text = "Please enter your password.";
                tbPassword.Focus();
                return;
            }
            string message;
            if (d == null)
            {
                message = "Unable to connect to the clock.";
            }
            else if (result == Result.AUTH_FAILURE)
            {
                message = "Incorrect user name or password.";
            }
            else
            {
                message = string.Format("Log in failed ({0}).", result);
            }
            lStatus.Text = message;
            tbPassword.SelectAll();
            tbPassword.Focus();
        }

        /// <summary>
        /// The clock wants a new password before the user may work: it is asked for, checked
        /// against the clock's policy and set, and the user logs in with it. Cancelled, the user
        /// stays logged out.
        /// </summary>
        private void ChangePassword(Dispatcher d)
        {
            KavSet policy = new KavSet(PasswordPolicy.F.all());
            d.Get(policy).Wait();
            policy.Set("user.own.name", tbUser.Text);
            Form change;
            if (twoPasswords)
            {
                change = new frmDualPasswordChange(policy, false, true);
            }
            else
            {
                var single = new frmPasswordChange(policy, true, true);
                single.NoCurrent();
                change = single;
            }
            using (change)
            {
                if (change.ShowDialog(this) != DialogResult.OK)
                {
                    lStatus.Text = "A new password is needed: not logged in.";
                    return;
                }
            }
            string auth = policy.ContainsKey("password.auth.new") ? policy["password.auth.new"].String : tbPassword.Text;
            string priv = policy.ContainsKey("password.priv.new") ? policy["password.priv.new"].String : twoPasswords ? tbPrivPassword.Text : auth;
            if (d.ChangePassword(auth, priv).Result != Result.SUCCESS)
            {
                lStatus.Text = "The clock did not take the new password.";
                return;
            }
            tbPassword.Text = auth;
            tbPrivPassword.Text = priv;
            StartLogin(false);
        }

        private void SetBusy(bool busy)
        {
            lStatus.Text = busy ? "Logging in..." : string.Empty;
            bOK.Enabled = !busy;
            tbUser.Enabled = !busy;
            tbPassword.Enabled = !busy;
            tbPrivPassword.Enabled = !busy;
            UseWaitCursor = busy;
        }

        private void InitializeComponent()
        {
            this.lUser = new Label();
            this.tbUser = new TextBox();
            this.lPassword = new Label();
            this.tbPassword = new TextBox();
            this.lPrivPassword = new Label();
            this.tbPrivPassword = new TextBox();
            this.lStatus = new Label();
            this.bOK = new Button();
            this.bCancel = new Button();
            this.SuspendLayout();
            // 
            // lUser
            // 
            this.lUser.Location = new Point(12, 15);
            this.lUser.Name = "lUser";
            this.lUser.Size = new Size(140, 20);
            this.lUser.Text = "User name:";
            // 
            // tbUser
            // 
            this.tbUser.Location = new Point(158, 12);
            this.tbUser.Name = "tbUser";
            this.tbUser.Size = new Size(170, 20);
            this.tbUser.TabIndex = 0;
            // 
            // lPassword
            // 
            this.lPassword.Location = new Point(12, 41);
            this.lPassword.Name = "lPassword";
            this.lPassword.Size = new Size(140, 20);
            this.lPassword.Text = "Password:";
            // 
            // tbPassword
            // 
            this.tbPassword.Location = new Point(158, 38);
            this.tbPassword.Name = "tbPassword";
            this.tbPassword.Size = new Size(170, 20);
            this.tbPassword.TabIndex = 1;
            this.tbPassword.UseSystemPasswordChar = true;
            // 
            // lPrivPassword
            // 
            this.lPrivPassword.Location = new Point(12, 67);
            this.lPrivPassword.Name = "lPrivPassword";
            this.lPrivPassword.Size = new Size(140, 20);
            this.lPrivPassword.Text = "Privacy password:";
            // 
            // tbPrivPassword
            // 
            this.tbPrivPassword.Location = new Point(158, 64);
            this.tbPrivPassword.Name = "tbPrivPassword";
            this.tbPrivPassword.Size = new Size(170, 20);
            this.tbPrivPassword.TabIndex = 2;
            this.tbPrivPassword.UseSystemPasswordChar = true;
            // 
            // lStatus
            // 
            this.lStatus.ForeColor = Color.Firebrick;
            this.lStatus.Location = new Point(12, 93);
            this.lStatus.Name = "lStatus";
            this.lStatus.Size = new Size(316, 20);
            // 
            // bOK
            // 
            this.bOK.Location = new Point(172, 118);
            this.bOK.Name = "bOK";
            this.bOK.Size = new Size(75, 25);
            this.bOK.TabIndex = 3;
            this.bOK.Text = "Log in";
            this.bOK.Click += new EventHandler(this.bOK_Click);
            // 
            // bCancel
            // 
            this.bCancel.DialogResult = DialogResult.Cancel;
            this.bCancel.Location = new Point(253, 118);
            this.bCancel.Name = "bCancel";
            this.bCancel.Size = new Size(75, 25);
            this.bCancel.TabIndex = 4;
            this.bCancel.Text = "Cancel";
            // 
            // frmLogin
            // 
            this.AcceptButton = this.bOK;
            this.CancelButton = this.bCancel;
            this.ClientSize = new Size(340, 155);
            this.Controls.Add(this.lUser);
            this.Controls.Add(this.tbUser);
            this.Controls.Add(this.lPassword);
            this.Controls.Add(this.tbPassword);
            this.Controls.Add(this.lPrivPassword);
            this.Controls.Add(this.tbPrivPassword);
            this.Controls.Add(this.lStatus);
            this.Controls.Add(this.bOK);
            this.Controls.Add(this.bCancel);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "frmLogin";
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.Shown += new EventHandler(this.frmLogin_Shown);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
