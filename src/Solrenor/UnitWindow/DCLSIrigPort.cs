using System;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using KAV;

namespace Solrenor.UnitWindow
{
    /// <summary>
    /// An IRIG-B output sent as a DC level shift. The output carries stream A or, where the clock
    /// has a second IRIG-B stream, stream B; the type written to the device is the DCLS kind of
    /// the chosen stream.
    /// </summary>
    internal class DCLSIrigPort : UserTabControl
    {
        private System.ComponentModel.IContainer components = null;
        private string portName;

        internal override void SetCallbackParentWindow(ParentWindowUpdate callthis)
        {
            WindowUpdater = callthis;
        }

        /// <summary>
        /// As on IRIGPort, "cbOutputKind" reads and writes the output type, and "rbStream" shows
        /// the stream choice only when the second IRIG-B stream exists.
        /// </summary>
        public DCLSIrigPort(string name, KavSet config, HasChanged changed, int index) : base(config)
        {
            InitializeComponent();
            MyChangeFunct = changed;
            // The trimmed name is the base for the stream-specific name that MyName takes once a
            // type is loaded.
            portName = name.Trim();
            MyName = name;
            MyUsesIrig = true;
            MyStaticElements.Add("cbOutputKind", new UserElement(index, new NewDispatcher(SetKind), new NewFetcher(GetKind), new string[] { "output.type.{0}" }, new string[] { "Output {0} Type" }));
            // This element has no set or get, so it never writes binary_seconds.2. The stream goes
            // to the device only through output.type.
            MyStaticElements.Add("rbStream", new UserElement(index, null, null, new string[] { "output.irig.binary_seconds.2" }, new string[] { "Output Payload" }, radioStreamA, radioStreamB, lPayload));
        }

        /// <summary>
        /// The alternate kinds mean stream B; every other kind shows as stream A.
        /// </summary>
        private void SetKind(UserElement me, KavSet NewData, bool UpdateOnly)
        {
            KavElement ke;
            if (NewData.TryGetValue(me.VariableNames.First(), out ke))
            {
                try
                {
                    IRIGPort.OutputKind kind = (IRIGPort.OutputKind)ke.Int32;
                    // Any of the three ALT kinds checks stream B. A changed stream is written back
                    // only as IRIGB_DCLS or IRIGB_ALT_DCLS.
                    radioStreamB.Checked = (kind == IRIGPort.OutputKind.IRIGB_ALT_DCLS || kind == IRIGPort.OutputKind.IRIGB_ALT_MM || kind == IRIGPort.OutputKind.IRIGB_ALT_AM);
                    // Each change of a radio button also raises rbCheckedChanged, which reports on
                    // its own.
                    radioStreamA.Checked = !radioStreamB.Checked;
                    if (!UpdateOnly)
                        me.OldValue = radioStreamA.Checked.ToString();
                    MyName = GetTypeString(CurrentKind);
                    if (WindowUpdater != null)
                        WindowUpdater.Invoke();
                    MyChangeFunct.Invoke(me.GetVariableNames, me.OldValue, radioStreamA.Checked.ToString());
                }
                catch (Exception)
                {
                }
            }
        }

        private void GetKind(UserElement me, KavSet data, bool FetchAll)
        {
            // && binds tighter than ||. Without FetchAll, the type is written only when the stream
            // differs from the loaded one, and never before anything is loaded.
            if (FetchAll || me.OldValue != null && me.OldValue != radioStreamA.Checked.ToString())
                data.Set(me.VariableNames.First(), (int)CurrentKind);
        }

        private IRIGPort.OutputKind CurrentKind
        {
            get { return radioStreamB.Checked ? IRIGPort.OutputKind.IRIGB_ALT_DCLS : IRIGPort.OutputKind.IRIGB_DCLS; }
        }

        /// <summary>
        /// The stream is named only when the clock has more than one IRIG-B stream.
        /// </summary>
        private string GetTypeString(IRIGPort.OutputKind value)
        {
            StringBuilder ret = new StringBuilder(portName);
            // For example, "P3 - OUTPUT IRIG-B - IRIG-B - Stream B - DCLS", or "P3 - OUTPUT IRIG-B
            // - IRIG-B - DCLS" when there is a single stream.
            if (MaxIRIG > 1)
                ret.Append(value == IRIGPort.OutputKind.IRIGB_ALT_DCLS ? " - IRIG-B - Stream B - DCLS" : " - IRIG-B - Stream A - DCLS");
            else
                ret.Append(" - IRIG-B - DCLS");
            return ret.ToString();
        }

        /// <summary>
        /// Switching streams raises this once for each button, so the change is reported twice. It
        /// is keyed on cbOutputKind's names and loaded value.
        /// </summary>
        private void rbCheckedChanged(object sender, EventArgs e)
        {
            UserElement me;
            if (MyStaticElements.TryGetValue("cbOutputKind", out me))
            {
                MyName = GetTypeString(CurrentKind);
                if (WindowUpdater != null)
                    WindowUpdater.Invoke();
                MyChangeFunct.Invoke(me.GetVariableNames, me.OldValue, radioStreamA.Checked.ToString());
            }
        }

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        private void InitializeComponent()
        {
            this.gbConfig = new System.Windows.Forms.GroupBox();
            this.flowLayoutPanel2 = new System.Windows.Forms.FlowLayoutPanel();
            this.radioStreamA = new System.Windows.Forms.RadioButton();
            this.radioStreamB = new System.Windows.Forms.RadioButton();
            this.lPayload = new System.Windows.Forms.Label();
            this.gbConfig.SuspendLayout();
            this.flowLayoutPanel2.SuspendLayout();
            this.SuspendLayout();
            // 
            // gbConfig
            // 
            this.gbConfig.Controls.Add(this.flowLayoutPanel2);
            this.gbConfig.Controls.Add(this.lPayload);
            this.gbConfig.Location = new System.Drawing.Point(3, 3);
            this.gbConfig.Name = "gbConfig";
            this.gbConfig.Size = new System.Drawing.Size(388, 157);
            this.gbConfig.TabIndex = 3;
            this.gbConfig.TabStop = false;
            this.gbConfig.Text = "IRIG-B DCLS Port ";
            // 
            // flowLayoutPanel2
            // 
            this.flowLayoutPanel2.Controls.Add(this.radioStreamA);
            this.flowLayoutPanel2.Controls.Add(this.radioStreamB);
            this.flowLayoutPanel2.Location = new System.Drawing.Point(89, 62);
            this.flowLayoutPanel2.Margin = new System.Windows.Forms.Padding(2);
            this.flowLayoutPanel2.Name = "flowLayoutPanel2";
            this.flowLayoutPanel2.Size = new System.Drawing.Size(229, 26);
            this.flowLayoutPanel2.TabIndex = 7;
            // 
            // radioStreamA
            // 
            this.radioStreamA.AutoSize = true;
            this.radioStreamA.Location = new System.Drawing.Point(3, 3);
            this.radioStreamA.Name = "radioStreamA";
            this.radioStreamA.Size = new System.Drawing.Size(68, 17);
            this.radioStreamA.TabIndex = 0;
            this.radioStreamA.TabStop = true;
            this.radioStreamA.Text = "Stream A";
            this.radioStreamA.UseVisualStyleBackColor = true;
            this.radioStreamA.CheckedChanged += new System.EventHandler(this.rbCheckedChanged);
            // 
            // radioStreamB
            // 
            this.radioStreamB.AutoSize = true;
            this.radioStreamB.Location = new System.Drawing.Point(77, 3);
            this.radioStreamB.Name = "radioStreamB";
            this.radioStreamB.Size = new System.Drawing.Size(68, 17);
            this.radioStreamB.TabIndex = 1;
            this.radioStreamB.TabStop = true;
            this.radioStreamB.Text = "Stream B";
            this.radioStreamB.UseVisualStyleBackColor = true;
            this.radioStreamB.CheckedChanged += new System.EventHandler(this.rbCheckedChanged);
            // 
            // lPayload
            // 
            this.lPayload.AutoSize = true;
            this.lPayload.Location = new System.Drawing.Point(15, 66);
            this.lPayload.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.lPayload.Name = "lPayload";
            this.lPayload.Size = new System.Drawing.Size(45, 13);
            this.lPayload.TabIndex = 1;
            this.lPayload.Text = "Payload";
            // 
            // DCLSIrigPort
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.White;
            this.Controls.Add(this.gbConfig);
            this.Name = "DCLSIrigPort";
            this.Size = new System.Drawing.Size(394, 194);
            this.gbConfig.ResumeLayout(false);
            this.gbConfig.PerformLayout();
            this.flowLayoutPanel2.ResumeLayout(false);
            this.flowLayoutPanel2.PerformLayout();
            this.ResumeLayout(false);
        }

        #endregion

        private System.Windows.Forms.GroupBox gbConfig;
        private System.Windows.Forms.FlowLayoutPanel flowLayoutPanel2;
        private System.Windows.Forms.Label lPayload;
        private System.Windows.Forms.RadioButton radioStreamA;
        private System.Windows.Forms.RadioButton radioStreamB;
    }
}
