/*
 * Shows a tab panel for the IRIG-B input port, with two configuration checkboxes and read-only
 * quality readouts. The constructor builds the layout, then registers each checkbox under a config
 * key with SetBool/GetBool for the port at the given index. It also registers the quality labels
 * as slow-polled dynamic elements that SetQuality fills in. The fiber quality row is registered
 * only for a port whose name mentions fiber; otherwise that row is hidden.
 */
using KAV;
using System;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace Solrenor.UnitWindow
{
    /// <summary>A panel to display the pulse input port configuration.</summary>
    internal class PulseInputPort : UserTabControl
    {
        private IContainer components;
        private GroupBox gbConfig;
        private TableLayoutPanel tableLayoutPanel1;
        private Label lCopperQualityLabel;
        private Label lCopperQualityData;
        private CheckBox cbIrigMonitor;
        private CheckBox cbEnableEventRecording;
        private Label lFiberQualityLabel;
        private Label lFiberQualityData;

        /// <summary>Clean up any resources being used.</summary>
        ///
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>Required method for Designer support - do not modify the contents of this method with the code editor.</summary>
        private void InitializeComponent()
        {
            this.gbConfig = new System.Windows.Forms.GroupBox();
            this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
            this.lCopperQualityLabel = new System.Windows.Forms.Label();
            this.lCopperQualityData = new System.Windows.Forms.Label();
            this.cbIrigMonitor = new System.Windows.Forms.CheckBox();
            this.cbEnableEventRecording = new System.Windows.Forms.CheckBox();
            this.lFiberQualityLabel = new System.Windows.Forms.Label();
            this.lFiberQualityData = new System.Windows.Forms.Label();
            this.gbConfig.SuspendLayout();
            this.tableLayoutPanel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // gbConfig
            // 
            this.gbConfig.Controls.Add(this.tableLayoutPanel1);
            this.gbConfig.Location = new System.Drawing.Point(3, 3);
            this.gbConfig.Name = "gbConfig";
            this.gbConfig.Size = new System.Drawing.Size(388, 157);
            this.gbConfig.TabIndex = 3;
            this.gbConfig.TabStop = false;
            this.gbConfig.Text = "Input IRIG-B004 (with IEEE1344)";
            // 
            // tableLayoutPanel1
            // 
            this.tableLayoutPanel1.ColumnCount = 3;
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 20F));
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tableLayoutPanel1.Controls.Add(this.lCopperQualityLabel, 1, 1);
            this.tableLayoutPanel1.Controls.Add(this.lCopperQualityData, 2, 1);
            this.tableLayoutPanel1.Controls.Add(this.cbIrigMonitor, 1, 3);
            this.tableLayoutPanel1.Controls.Add(this.cbEnableEventRecording, 1, 4);
            this.tableLayoutPanel1.Controls.Add(this.lFiberQualityLabel, 1, 0);
            this.tableLayoutPanel1.Controls.Add(this.lFiberQualityData, 2, 0);
            this.tableLayoutPanel1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tableLayoutPanel1.Location = new System.Drawing.Point(3, 16);
            this.tableLayoutPanel1.Margin = new System.Windows.Forms.Padding(2);
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            this.tableLayoutPanel1.RowCount = 5;
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 25F));
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 20F));
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 16F));
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 20F));
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanel1.Size = new System.Drawing.Size(382, 138);
            this.tableLayoutPanel1.TabIndex = 1;
            // 
            // lCopperQualityLabel
            // 
            this.lCopperQualityLabel.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left;
            this.lCopperQualityLabel.AutoSize = true;
            this.lCopperQualityLabel.Location = new System.Drawing.Point(22, 32);
            this.lCopperQualityLabel.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.lCopperQualityLabel.Name = "lCopperQualityLabel";
            this.lCopperQualityLabel.Size = new System.Drawing.Size(141, 13);
            this.lCopperQualityLabel.TabIndex = 1;
            this.lCopperQualityLabel.Text = "Copper IRIG-B Input Quality:";
            // 
            // lCopperQualityData
            // 
            this.lCopperQualityData.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left;
            this.lCopperQualityData.AutoSize = true;
            this.lCopperQualityData.Location = new System.Drawing.Point(167, 32);
            this.lCopperQualityData.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.lCopperQualityData.Name = "lCopperQualityData";
            this.lCopperQualityData.Size = new System.Drawing.Size(26, 13);
            this.lCopperQualityData.TabIndex = 2;
            this.lCopperQualityData.Text = "1nS";
            // 
            // cbIrigMonitor
            // 
            this.cbIrigMonitor.AutoSize = true;
            this.tableLayoutPanel1.SetColumnSpan(this.cbIrigMonitor, 2);
            this.cbIrigMonitor.Location = new System.Drawing.Point(22, 63);
            this.cbIrigMonitor.Margin = new System.Windows.Forms.Padding(2);
            this.cbIrigMonitor.Name = "cbIrigMonitor";
            this.cbIrigMonitor.Size = new System.Drawing.Size(129, 16);
            this.cbIrigMonitor.TabIndex = 3;
            this.cbIrigMonitor.Text = "Monitor IRIG-B Input  ";
            this.cbIrigMonitor.UseVisualStyleBackColor = true;
            this.cbIrigMonitor.CheckedChanged += new System.EventHandler(this.cbCheckedChanged);
            // 
            // cbEnableEventRecording
            // 
            this.cbEnableEventRecording.AutoSize = true;
            this.tableLayoutPanel1.SetColumnSpan(this.cbEnableEventRecording, 2);
            this.cbEnableEventRecording.Location = new System.Drawing.Point(22, 83);
            this.cbEnableEventRecording.Margin = new System.Windows.Forms.Padding(2);
            this.cbEnableEventRecording.Name = "cbEnableEventRecording";
            this.cbEnableEventRecording.Size = new System.Drawing.Size(142, 17);
            this.cbEnableEventRecording.TabIndex = 4;
            this.cbEnableEventRecording.Text = "Enable Event Recording";
            this.cbEnableEventRecording.UseVisualStyleBackColor = true;
            this.cbEnableEventRecording.CheckedChanged += new System.EventHandler(this.cbCheckedChanged);
            // 
            // lFiberQualityLabel
            // 
            this.lFiberQualityLabel.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left;
            this.lFiberQualityLabel.AutoSize = true;
            this.lFiberQualityLabel.Location = new System.Drawing.Point(22, 12);
            this.lFiberQualityLabel.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.lFiberQualityLabel.Name = "lFiberQualityLabel";
            this.lFiberQualityLabel.Size = new System.Drawing.Size(130, 13);
            this.lFiberQualityLabel.TabIndex = 5;
            this.lFiberQualityLabel.Text = "Fiber IRIG-B Input Quality:";
            // 
            // lFiberQualityData
            // 
            this.lFiberQualityData.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left;
            this.lFiberQualityData.AutoSize = true;
            this.lFiberQualityData.Location = new System.Drawing.Point(167, 12);
            this.lFiberQualityData.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.lFiberQualityData.Name = "lFiberQualityData";
            this.lFiberQualityData.Size = new System.Drawing.Size(26, 13);
            this.lFiberQualityData.TabIndex = 6;
            this.lFiberQualityData.Text = "1nS";
            // 
            // PulseInputPort
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.White;
            this.Controls.Add(this.gbConfig);
            this.Name = "PulseInputPort";
            this.Size = new System.Drawing.Size(394, 194);
            this.gbConfig.ResumeLayout(false);
            this.tableLayoutPanel1.ResumeLayout(false);
            this.tableLayoutPanel1.PerformLayout();
            this.ResumeLayout(false);

        }

        #endregion Windows Form Designer generated code

        /// <summary>Constructor for the pulse input control.</summary>
        ///
        /// <param name="name">    Name.</param>
        /// <param name="config">  The configuration.</param>
        /// <param name="changed"> The changed.</param>
        /// <param name="index">The instance of the port currently being handled.</param>
        public PulseInputPort(string name, KavSet config, HasChanged changed, int index)
            : base(config)
        {
            // This must run first, because the registrations below pass the controls it creates,
            // and those fields are null until then.
            InitializeComponent();
            MyName = name;
            MyChangeFunct = changed;

            // Set the configuration checkboxes
            MyStaticElements.Add("cbIrigMonitor",new UserElement(index,SetBool,GetBool,new[] {"input.irig.monitor"},new[] {"Monitor Input IRIG-B"},cbIrigMonitor));
            MyStaticElements.Add("cbEnableEventRecording",new UserElement(index,SetBool,GetBool,new[] {"input.event_recording.enable"},new[]{"Enable Input Event Recording"},cbEnableEventRecording));

            // The copper readout is registered for every port, and the data label is passed before
            // its caption.
            MyDynamicElements.Add("lCopperQualityText",new UserElement(SetQuality, UserElement.pollSpeed.Slow, new[] {"input.irig.ieee1344.quality.copper"}, lCopperQualityData,lCopperQualityLabel));
            
            // Only these two spellings match, so a name such as "FIBER" hides the fiber row.
            if (MyName.Contains("Fiber") || MyName.Contains("fiber"))
            {
                MyDynamicElements.Add("lFiberQualityText",new UserElement(SetQuality, UserElement.pollSpeed.Slow, new[] {"input.irig.ieee1344.quality.fibre"}, lFiberQualityData,lFiberQualityLabel));
            }
            else
            {
                // The row stays in the layout but is never registered, so it is never updated.
                lFiberQualityData.Visible = false;
                lFiberQualityLabel.Visible = false;
            }
        }

        private void SetQuality(UserElement me, KavSet DynamicData, bool UpdateOnly)
        {
            KavElement varElement;
            // If the key is absent from this poll, the label keeps whatever text it already shows.
            if (DynamicData.TryGetValue(me.VariableNames.First(), out varElement))
            {
                try
                {
                    string Data;
                    // Reading the value and setting the text sit inside the try, so any exception
                    // is swallowed and the label is left unchanged.
                    int Value = varElement.Int32;
                    // The code is turned into text: for example 3 gives "100nS", and 0 gives
                    // "Good". Any value outside 0 to 11, such as 12 or -1, gives "No Input
                    // Detected".
                    switch (Value)
                    {
                        case 0: Data = "Good"; break;
                        case 1: Data = "1nS"; break;
                        case 2: Data = "10nS"; break;
                        case 3: Data = "100nS"; break;
                        case 4: Data = "1uS"; break;
                        case 5: Data = "10uS"; break;
                        case 6: Data = "100uS"; break;
                        case 7: Data = "1mS"; break;
                        case 8: Data = "10mS"; break;
                        case 9: Data = "100mS"; break;
                        case 10: Data = "1S"; break;
                        case 11: Data = "10S"; break;
                        default: Data = "No Input Detected"; break;
                    }
                    // The first control is the data label, since it was passed first at
                    // registration. The text is assigned only when it differs, so an unchanged
                    // poll does not touch the label.
                    if (me.Controls.First().Text != Data)
                    {
                        me.Controls.First().Text = Data;
                    }
                }
                catch { }
            }
        }

        /// <summary>Handles the CheckedChanged event of the configuration checkboxes.</summary>
        ///
        /// <param name="sender">The sender.</param>
        /// <param name="e">     Event information.</param>
        internal override void cbCheckedChanged(object sender, EventArgs e)
        {
            // Both checkboxes are wired to this handler, and it passes the event straight to the
            // base class.
            base.cbCheckedChanged(sender, e);
        }
    }
}
