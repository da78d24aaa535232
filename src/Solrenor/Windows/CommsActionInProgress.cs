using System;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;
using Comms;

namespace Solrenor.Windows
{
    /// <summary>
    /// The "busy" window shown while a request runs. Cancel cancels the dispatcher's requests or
    /// the token source it was given, and closes the window. The worker closes it (through Invoke)
    /// when done, or shows the outcome with Result, after which the button closes it.
    /// </summary>
    internal class CommsActionInProgress : Form
    {
        private Label lText;
        private ProgressBar pbBusy;
        private Button bCancel;

        private Dispatcher dispatcher;
        private CancellationTokenSource cancel;
        private bool finished;

        public CommsActionInProgress(Dispatcher d)
            : this(d, "Communicating", "Communicating with clock...")
        {
        }

        public CommsActionInProgress(Dispatcher d, string title, string text)
            : this(title, text)
        {
            dispatcher = d;
        }

        public CommsActionInProgress(CancellationTokenSource cts, string title, string text)
            : this(title, text)
        {
            cancel = cts;
        }

        public CommsActionInProgress(string title, string text)
        {
            InitializeComponent();
            Text = title;
            lText.Text = text;
        }

        /// <summary>
        /// Shows the outcome of the action; the window stays until the user closes it. It may be
        /// called from any thread.
        /// </summary>
        public void Result(string message)
        {
            if (IsDisposed)
            {
                return;
            }
            if (InvokeRequired)
            {
                try
                {
                    Invoke(new MethodInvoker(() => Result(message)));
                }
                catch (ObjectDisposedException)
                {
                }
                catch (InvalidOperationException)
                {
                }
                return;
            }
            finished = true;
            lText.Text = message;
            pbBusy.Style = ProgressBarStyle.Continuous;
            pbBusy.Value = pbBusy.Maximum;
            bCancel.Text = "Close";
        }

        private void bCancel_Click(object sender, EventArgs e)
        {
            if (!finished)
            {
                if (dispatcher != null)
                {
                    dispatcher.Cancel();
                }
                if (cancel != null)
                {
                    cancel.Cancel();
                }
            }
            DialogResult = DialogResult.Cancel;
            Close();
        }

        private void InitializeComponent()
        {
            this.lText = new Label();
            this.pbBusy = new ProgressBar();
            this.bCancel = new Button();
            this.SuspendLayout();
            // 
            // lText
            // 
            this.lText.Location = new Point(12, 12);
            this.lText.Name = "lText";
            this.lText.Size = new Size(300, 36);
            // 
            // pbBusy
            // 
            this.pbBusy.Location = new Point(12, 52);
            this.pbBusy.MarqueeAnimationSpeed = 30;
            this.pbBusy.Name = "pbBusy";
            this.pbBusy.Size = new Size(300, 16);
            this.pbBusy.Style = ProgressBarStyle.Marquee;
            // 
            // bCancel
            // 
            this.bCancel.Location = new Point(237, 78);
            this.bCancel.Name = "bCancel";
            this.bCancel.Size = new Size(75, 25);
            this.bCancel.TabIndex = 0;
            this.bCancel.Text = "Cancel";
            this.bCancel.Click += new EventHandler(this.bCancel_Click);
            // 
            // CommsActionInProgress
            // 
            this.CancelButton = this.bCancel;
            this.ControlBox = false;
            // A title from the start, so that the title bar (and with it the client size) does
            // not change when the constructor sets the real one.
            this.Text = "Communicating";
            this.Controls.Add(this.lText);
            this.Controls.Add(this.pbBusy);
            this.Controls.Add(this.bCancel);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "CommsActionInProgress";
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.ClientSize = new Size(324, 115);
            this.ResumeLayout(false);
        }
    }
}
