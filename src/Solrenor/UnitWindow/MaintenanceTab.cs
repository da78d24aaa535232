/*
 * Edits a unit's name and log-in banner, shows four installed licences as text, and passes an
 * entered licence string on to the clock. Each field is registered as a UserElement that ties a
 * configuration variable to a setter that fills the control and, for editable fields, a getter
 * that writes the control back into a KavSet. The install entry and the result label share one
 * variable. The result label is polled as a dynamic element and shows the clock's answer. The
 * entry is cleared whenever that variable arrives, and only non-empty text goes into the outgoing
 * set.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using KAV;

namespace Solrenor.UnitWindow
{
    /// <summary>
    /// The unit's name, the banner shown at log-in, and its licences: the installed licences are
    /// shown, and a licence string entered here is sent to the clock, which checks it.
    /// </summary>
    class MaintenanceTab : UserTabControl
    {
        private System.ComponentModel.IContainer components;

        public MaintenanceTab(string name, KavSet config, HasChanged changed)
            : base(config)
        {
            // Must run before the elements below are registered, because they hold the
            // designer-created controls, which are null until then.
            InitializeComponent();
            MyName = name;
            MyChangeFunct = changed;

            MyStaticElements.Add("tbUnitName", new UserElement(SetText, GetText, new string[] { "system.unitname" }, new string[] { "Unit Name" }, tbUnitName, lUnitName));
            MyStaticElements.Add("tbLoginBanner", new UserElement(SetText, GetText, new string[] { "system.login_banner" }, new string[] { "Login Banner" }, tbLoginBanner, gbLoginBanner));
            // The four licence elements pass no getter, so their values are only displayed; their
            // text boxes are read-only in InitializeComponent.
            MyStaticElements.Add("tbLicenceNtp", new UserElement(SetLicence, null, new string[] { "system.licenses.ntp" }, new string[] { "NTP Licence" }, tbLicenceNtp, lLicenceNtp));
            MyStaticElements.Add("tbLicencePtp", new UserElement(SetLicence, null, new string[] { "system.licenses.ptp" }, new string[] { "PTP Licence" }, tbLicencePtp, lLicencePtp));
            MyStaticElements.Add("tbLicenceAdvancedConfig", new UserElement(SetLicence, null, new string[] { "system.licenses.advanced_config" }, new string[] { "Advanced Config Licence" }, tbLicenceAdvancedConfig, lLicenceAdvancedConfig));
            MyStaticElements.Add("tbLicenceBlockInsecure", new UserElement(SetLicence, null, new string[] { "system.licenses.block_insecure" }, new string[] { "Block Insecure Licence" }, tbLicenceBlockInsecure, lLicenceBlockInsecure));
            // The result label is listed here as well as in its own dynamic element below, which
            // polls the same variable slowly.
            MyStaticElements.Add("tbLicenceInstall", new UserElement(SetLicenceInstall, GetLicenceInstall, new string[] { "system.licenses.install" }, new string[] { "Install Licence" }, tbLicenceInstall, lLicenceInstall, lLicenceResult));
            MyDynamicElements.Add("lLicenceResult", new UserElement(SetLicenceResult, UserElement.pollSpeed.Slow, new string[] { "system.licenses.install" }, lLicenceResult));

            SetAccessRights();
            CheckFieldAvailability(false);
        }

        /// <summary>
        /// A licence value is its expiry in days since 1970-01-01 UTC; 0 means none, and 0x7fffffff
        /// or more never expires.
        /// </summary>
        private void SetLicence(UserElement me, KavSet NewData, bool UpdateOnly)
        {
            KavElement work;
            // Missing or invalid values leave the text unchanged. Example: with nowDays at 19000,
            // an expiry of 20000 shows "Licensed until" the day 20000 days after the epoch, 19000
            // itself shows "Expired", and 0x7fffffff shows "Licensed"; nowDays drops the fraction
            // of the current day.
            if (NewData.TryGetValue(me.VariableNames.First(), out work) && work.IsValid)
            {
                // Any exception, such as AddDays throwing for an expiry beyond DateTime's range,
                // is swallowed and the field keeps its old text.
                try
                {
                    uint expiry = work.UInt32;
                    DateTime epoch = new DateTime(1970, 1, 1);
                    uint nowDays = (uint)(DateTime.UtcNow - epoch).TotalDays;
                    string text;
                    if (expiry == 0)
                        text = "Not licensed";
                    else if (expiry >= 0x7fffffff)
                        text = "Licensed";
                    else if (expiry > nowDays)
                        text = string.Format("Licensed until {0:d}", epoch.AddDays(expiry));
                    else
                        text = string.Format("Expired {0:d}", epoch.AddDays(expiry));
                    me.Controls.First().Text = text;
                }
                catch { }
            }
        }

        /// <summary>
        /// The clock reports the outcome of the last licence sent, not the licence itself, so the
        /// entry stays empty for a new one.
        /// </summary>
        private void SetLicenceInstall(UserElement me, KavSet NewData, bool UpdateOnly)
        {
            // Only the key's presence is tested, so even an invalid value clears the entry.
            // Without UpdateOnly the stored old value is reset first, so the change callback
            // receives two empty strings; on an update only, the stored old value is passed as it
            // is.
            if (NewData.ContainsKey(me.VariableNames.First()))
            {
                if (!UpdateOnly)
                    me.OldValue = "";
                tbLicenceInstall.Text = "";
                MyChangeFunct(me.GetVariableNames, me.OldValue, tbLicenceInstall.Text);
            }
        }

        /// <summary>
        /// The outcome of the last licence sent, as the clock reports it when polled.
        /// </summary>
        private void SetLicenceResult(UserElement me, KavSet NewData, bool UpdateOnly)
        {
            KavElement work;
            if (NewData.TryGetValue(me.VariableNames.First(), out work) && work.IsValid)
                lLicenceResult.Text = work.String;
        }

        /// <summary>
        /// Only an entered licence is sent.
        /// </summary>
        private void GetLicenceInstall(UserElement me, KavSet data, bool FetchAll)
        {
            // Trimming means a blank or whitespace-only entry adds nothing to the set, and
            // surrounding spaces are not sent.
            string licence = tbLicenceInstall.Text.Trim();
            if (licence.Length > 0)
                data.Set(me.VariableNames.First(), licence);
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

        /// <summary>
        /// Designer layout; only the unit name, banner and install entry raise ctrlTextChanged, and
        /// the read-only licence boxes raise nothing.
        /// </summary>
        private void InitializeComponent()
        {
            this.gbUnit = new System.Windows.Forms.GroupBox();
            this.lUnitName = new System.Windows.Forms.Label();
            this.tbUnitName = new System.Windows.Forms.TextBox();
            this.gbLoginBanner = new System.Windows.Forms.GroupBox();
            this.tbLoginBanner = new System.Windows.Forms.TextBox();
            this.gbLicences = new System.Windows.Forms.GroupBox();
            this.lLicenceNtp = new System.Windows.Forms.Label();
            this.tbLicenceNtp = new System.Windows.Forms.TextBox();
            this.lLicencePtp = new System.Windows.Forms.Label();
            this.tbLicencePtp = new System.Windows.Forms.TextBox();
            this.lLicenceAdvancedConfig = new System.Windows.Forms.Label();
            this.tbLicenceAdvancedConfig = new System.Windows.Forms.TextBox();
            this.lLicenceBlockInsecure = new System.Windows.Forms.Label();
            this.tbLicenceBlockInsecure = new System.Windows.Forms.TextBox();
            this.lLicenceInstall = new System.Windows.Forms.Label();
            this.tbLicenceInstall = new System.Windows.Forms.TextBox();
            this.lLicenceResult = new System.Windows.Forms.Label();
            this.gbUnit.SuspendLayout();
            this.gbLoginBanner.SuspendLayout();
            this.gbLicences.SuspendLayout();
            this.SuspendLayout();
            // 
            // gbUnit
            // 
            this.gbUnit.Controls.Add(this.lUnitName);
            this.gbUnit.Controls.Add(this.tbUnitName);
            this.gbUnit.Location = new System.Drawing.Point(6, 6);
            this.gbUnit.Name = "gbUnit";
            this.gbUnit.Size = new System.Drawing.Size(400, 52);
            this.gbUnit.TabIndex = 0;
            this.gbUnit.TabStop = false;
            this.gbUnit.Text = "Unit";
            // 
            // lUnitName
            // 
            this.lUnitName.AutoSize = true;
            this.lUnitName.Location = new System.Drawing.Point(6, 22);
            this.lUnitName.Name = "lUnitName";
            this.lUnitName.Text = "Unit name";
            // 
            // tbUnitName
            // 
            this.tbUnitName.Location = new System.Drawing.Point(120, 19);
            this.tbUnitName.Name = "tbUnitName";
            this.tbUnitName.Size = new System.Drawing.Size(270, 20);
            this.tbUnitName.TabIndex = 0;
            this.tbUnitName.TextChanged += new System.EventHandler(this.ctrlTextChanged);
            // 
            // gbLoginBanner
            // 
            this.gbLoginBanner.Controls.Add(this.tbLoginBanner);
            this.gbLoginBanner.Location = new System.Drawing.Point(6, 64);
            this.gbLoginBanner.Name = "gbLoginBanner";
            this.gbLoginBanner.Size = new System.Drawing.Size(400, 130);
            this.gbLoginBanner.TabIndex = 1;
            this.gbLoginBanner.TabStop = false;
            this.gbLoginBanner.Text = "Login banner";
            // 
            // tbLoginBanner
            // 
            this.tbLoginBanner.AcceptsReturn = true;
            this.tbLoginBanner.Location = new System.Drawing.Point(9, 19);
            this.tbLoginBanner.Multiline = true;
            this.tbLoginBanner.Name = "tbLoginBanner";
            this.tbLoginBanner.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            this.tbLoginBanner.Size = new System.Drawing.Size(381, 100);
            this.tbLoginBanner.TabIndex = 0;
            this.tbLoginBanner.TextChanged += new System.EventHandler(this.ctrlTextChanged);
            // 
            // gbLicences
            // 
            this.gbLicences.Controls.Add(this.lLicenceNtp);
            this.gbLicences.Controls.Add(this.tbLicenceNtp);
            this.gbLicences.Controls.Add(this.lLicencePtp);
            this.gbLicences.Controls.Add(this.tbLicencePtp);
            this.gbLicences.Controls.Add(this.lLicenceAdvancedConfig);
            this.gbLicences.Controls.Add(this.tbLicenceAdvancedConfig);
            this.gbLicences.Controls.Add(this.lLicenceBlockInsecure);
            this.gbLicences.Controls.Add(this.tbLicenceBlockInsecure);
            this.gbLicences.Controls.Add(this.lLicenceInstall);
            this.gbLicences.Controls.Add(this.tbLicenceInstall);
            this.gbLicences.Controls.Add(this.lLicenceResult);
            this.gbLicences.Location = new System.Drawing.Point(6, 200);
            this.gbLicences.Name = "gbLicences";
            this.gbLicences.Size = new System.Drawing.Size(400, 182);
            this.gbLicences.TabIndex = 2;
            this.gbLicences.TabStop = false;
            this.gbLicences.Text = "Licences";
            // 
            // lLicenceNtp
            // 
            this.lLicenceNtp.AutoSize = true;
            this.lLicenceNtp.Location = new System.Drawing.Point(6, 22);
            this.lLicenceNtp.Name = "lLicenceNtp";
            this.lLicenceNtp.Text = "NTP";
            // 
            // tbLicenceNtp
            // 
            this.tbLicenceNtp.Location = new System.Drawing.Point(120, 19);
            this.tbLicenceNtp.Name = "tbLicenceNtp";
            this.tbLicenceNtp.ReadOnly = true;
            this.tbLicenceNtp.Size = new System.Drawing.Size(270, 20);
            this.tbLicenceNtp.TabIndex = 0;
            // 
            // lLicencePtp
            // 
            this.lLicencePtp.AutoSize = true;
            this.lLicencePtp.Location = new System.Drawing.Point(6, 48);
            this.lLicencePtp.Name = "lLicencePtp";
            this.lLicencePtp.Text = "PTP";
            // 
            // tbLicencePtp
            // 
            this.tbLicencePtp.Location = new System.Drawing.Point(120, 45);
            this.tbLicencePtp.Name = "tbLicencePtp";
            this.tbLicencePtp.ReadOnly = true;
            this.tbLicencePtp.Size = new System.Drawing.Size(270, 20);
            this.tbLicencePtp.TabIndex = 1;
            // 
            // lLicenceAdvancedConfig
            // 
            this.lLicenceAdvancedConfig.AutoSize = true;
            this.lLicenceAdvancedConfig.Location = new System.Drawing.Point(6, 74);
            this.lLicenceAdvancedConfig.Name = "lLicenceAdvancedConfig";
            this.lLicenceAdvancedConfig.Text = "Advanced config";
            // 
            // tbLicenceAdvancedConfig
            // 
            this.tbLicenceAdvancedConfig.Location = new System.Drawing.Point(120, 71);
            this.tbLicenceAdvancedConfig.Name = "tbLicenceAdvancedConfig";
            this.tbLicenceAdvancedConfig.ReadOnly = true;
            this.tbLicenceAdvancedConfig.Size = new System.Drawing.Size(270, 20);
            this.tbLicenceAdvancedConfig.TabIndex = 2;
            // 
            // lLicenceBlockInsecure
            // 
            this.lLicenceBlockInsecure.AutoSize = true;
            this.lLicenceBlockInsecure.Location = new System.Drawing.Point(6, 100);
            this.lLicenceBlockInsecure.Name = "lLicenceBlockInsecure";
            this.lLicenceBlockInsecure.Text = "Block insecure";
            // 
            // tbLicenceBlockInsecure
            // 
            this.tbLicenceBlockInsecure.Location = new System.Drawing.Point(120, 97);
            this.tbLicenceBlockInsecure.Name = "tbLicenceBlockInsecure";
            this.tbLicenceBlockInsecure.ReadOnly = true;
            this.tbLicenceBlockInsecure.Size = new System.Drawing.Size(270, 20);
            this.tbLicenceBlockInsecure.TabIndex = 3;
            // 
            // lLicenceInstall
            // 
            this.lLicenceInstall.AutoSize = true;
            this.lLicenceInstall.Location = new System.Drawing.Point(6, 130);
            this.lLicenceInstall.Name = "lLicenceInstall";
            this.lLicenceInstall.Text = "Install licence";
            // 
            // tbLicenceInstall
            // 
            this.tbLicenceInstall.Location = new System.Drawing.Point(120, 127);
            this.tbLicenceInstall.Name = "tbLicenceInstall";
            this.tbLicenceInstall.Size = new System.Drawing.Size(270, 20);
            this.tbLicenceInstall.TabIndex = 4;
            this.tbLicenceInstall.TextChanged += new System.EventHandler(this.ctrlTextChanged);
            // 
            // lLicenceResult
            // 
            this.lLicenceResult.AutoSize = true;
            this.lLicenceResult.Location = new System.Drawing.Point(117, 154);
            this.lLicenceResult.Name = "lLicenceResult";
            this.lLicenceResult.Text = "";
            // 
            // MaintenanceTab
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.White;
            this.Controls.Add(this.gbUnit);
            this.Controls.Add(this.gbLoginBanner);
            this.Controls.Add(this.gbLicences);
            this.Name = "MaintenanceTab";
            this.Size = new System.Drawing.Size(420, 390);
            this.gbUnit.ResumeLayout(false);
            this.gbUnit.PerformLayout();
            this.gbLoginBanner.ResumeLayout(false);
            this.gbLoginBanner.PerformLayout();
            this.gbLicences.ResumeLayout(false);
            this.gbLicences.PerformLayout();
            this.ResumeLayout(false);
        }
        #endregion

        private System.Windows.Forms.GroupBox gbUnit;
        private System.Windows.Forms.Label lUnitName;
        private System.Windows.Forms.TextBox tbUnitName;
        private System.Windows.Forms.GroupBox gbLoginBanner;
        private System.Windows.Forms.TextBox tbLoginBanner;
        private System.Windows.Forms.GroupBox gbLicences;
        private System.Windows.Forms.Label lLicenceNtp;
        private System.Windows.Forms.TextBox tbLicenceNtp;
        private System.Windows.Forms.Label lLicencePtp;
        private System.Windows.Forms.TextBox tbLicencePtp;
        private System.Windows.Forms.Label lLicenceAdvancedConfig;
        private System.Windows.Forms.TextBox tbLicenceAdvancedConfig;
        private System.Windows.Forms.Label lLicenceBlockInsecure;
        private System.Windows.Forms.TextBox tbLicenceBlockInsecure;
        private System.Windows.Forms.Label lLicenceInstall;
        private System.Windows.Forms.TextBox tbLicenceInstall;
        private System.Windows.Forms.Label lLicenceResult;
    }
}
