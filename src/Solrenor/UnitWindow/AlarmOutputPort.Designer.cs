using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace Solrenor.UnitWindow
{
    partial class AlarmOutputPort
    {
        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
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
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.gbAlarms = new System.Windows.Forms.GroupBox();
            this.lvAlarms = new System.Windows.Forms.ListView();
            this.Alarm = new System.Windows.Forms.ColumnHeader();
            this.Status = new System.Windows.Forms.ColumnHeader();
            this.cbAlarmEnable = new System.Windows.Forms.CheckBox();
            this.cbAlarmInvert = new System.Windows.Forms.CheckBox();
            this.gbAlarms.SuspendLayout();
            this.SuspendLayout();
            // 
            // gbAlarms
            // 
            this.gbAlarms.Controls.Add(this.lvAlarms);
            this.gbAlarms.Controls.Add(this.cbAlarmEnable);
            this.gbAlarms.Controls.Add(this.cbAlarmInvert);
            this.gbAlarms.Location = new System.Drawing.Point(3, 3);
            this.gbAlarms.Name = "gbAlarms";
            this.gbAlarms.Size = new System.Drawing.Size(388, 188);
            this.gbAlarms.TabIndex = 0;
            this.gbAlarms.TabStop = false;
            this.gbAlarms.Text = "Alarms";
            // 
            // lvAlarms
            // 
            this.lvAlarms.CheckBoxes = true;
            this.lvAlarms.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.Alarm,
            this.Status});
            this.lvAlarms.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Nonclickable;
            this.lvAlarms.Location = new System.Drawing.Point(6, 42);
            this.lvAlarms.MultiSelect = false;
            this.lvAlarms.Name = "lvAlarms";
            this.lvAlarms.Size = new System.Drawing.Size(376, 140);
            this.lvAlarms.TabIndex = 2;
            this.lvAlarms.UseCompatibleStateImageBehavior = false;
            this.lvAlarms.View = System.Windows.Forms.View.Details;
            this.lvAlarms.ItemChecked += new System.Windows.Forms.ItemCheckedEventHandler(this.lvAlarm_ItemChecked);
            // 
            // Alarm
            // 
            this.Alarm.Text = "Alarm Enable";
            this.Alarm.Width = 190;
            // 
            // Status
            // 
            this.Status.Text = "Alarm Status";
            this.Status.Width = 149;
            // 
            // cbAlarmEnable
            // 
            this.cbAlarmEnable.AutoSize = true;
            this.cbAlarmEnable.Location = new System.Drawing.Point(6, 19);
            this.cbAlarmEnable.Name = "cbAlarmEnable";
            this.cbAlarmEnable.Size = new System.Drawing.Size(118, 17);
            this.cbAlarmEnable.TabIndex = 0;
            this.cbAlarmEnable.Text = "Alarm global enable";
            this.cbAlarmEnable.UseVisualStyleBackColor = true;
            this.cbAlarmEnable.Visible = false;
            this.cbAlarmEnable.CheckedChanged += new System.EventHandler(this.cbCheckedChanged);
            // 
            // cbAlarmInvert
            // 
            this.cbAlarmInvert.AutoSize = true;
            this.cbAlarmInvert.Location = new System.Drawing.Point(201, 19);
            this.cbAlarmInvert.Name = "cbAlarmInvert";
            this.cbAlarmInvert.Size = new System.Drawing.Size(156, 17);
            this.cbAlarmInvert.TabIndex = 1;
            this.cbAlarmInvert.Text = "Alarm state is normally open";
            this.cbAlarmInvert.UseVisualStyleBackColor = true;
            this.cbAlarmInvert.Visible = false;
            this.cbAlarmInvert.CheckedChanged += new System.EventHandler(this.cbCheckedChanged);
            // 
            // AlarmOutputPort
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.White;
            this.Controls.Add(this.gbAlarms);
            this.Name = "AlarmOutputPort";
            this.Size = new System.Drawing.Size(394, 194);
            this.gbAlarms.ResumeLayout(false);
            this.gbAlarms.PerformLayout();
            this.ResumeLayout(false);

        }

        #endregion

        GroupBox gbAlarms;
        private System.Windows.Forms.ListView lvAlarms;
        private System.Windows.Forms.ColumnHeader Alarm;
        private System.Windows.Forms.ColumnHeader Status;
        private System.Windows.Forms.CheckBox cbAlarmEnable;
        private System.Windows.Forms.CheckBox cbAlarmInvert;

    }
}
