/*
 * Shows a time either as a read-only label or in an editable masked text box, with ReadOnly
 * choosing which one is visible. The Time and Hour24 setters format MyTime into the active
 * control, but they leave the text box untouched while Editing is set. Editing runs from a click
 * on the text box until the box loses focus. Each text change in that span is parsed back into
 * MyTime and reported through MyTimeChanged. setup stores the callbacks and picks visibility and
 * hour format from a ClockType.
 */
using System;
using System.Windows.Forms;
using Solrenor.UnitWindow;


namespace Solrenor.Controls
{
	/// <summary>
	/// Description of DigitalClockControl.
	/// </summary>
	public class DigitalClockControl : UserControl
    {
        #region Public members

        public delegate void TimeChanged();
        public TimeChanged MyTimeChanged;

              
        public DigitalClockControl()
		{
            InitializeComponent();
		}


        #endregion


        bool MyReadonly = true;
        /// <summary>
        /// Invoked by Clock_Click when the label is clicked; it stays null until setup supplies it.
        /// </summary>
        ctrl_deligate.ClickDelegate MyClickDelegate;

        DateTime MyTime;
        public bool Changed;
        bool Editing;
        bool MyHour24;


        #region Form Items not automatically managed by designer

        private System.ComponentModel.IContainer components = null;


        private MaskedTextBox mtTime;
        private Label lTime;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }


        private void InitializeComponent()
        {
            this.mtTime = new System.Windows.Forms.MaskedTextBox();
            this.lTime = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // mtTime
            // 
            this.mtTime.BackColor = System.Drawing.SystemColors.Window;
            this.mtTime.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.mtTime.Font = new System.Drawing.Font("Microsoft Sans Serif", 14.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.mtTime.InsertKeyMode = System.Windows.Forms.InsertKeyMode.Overwrite;
            this.mtTime.Location = new System.Drawing.Point(1, 25);
            this.mtTime.Mask = "99\\:99\\:99";
            this.mtTime.Name = "mtTime";
            this.mtTime.PromptChar = ' ';
            this.mtTime.Size = new System.Drawing.Size(136, 22);
            this.mtTime.TabIndex = 1;
            this.mtTime.Text = "000000";
            this.mtTime.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            this.mtTime.Visible = false;

            this.mtTime.Click += new System.EventHandler(this.mtTime_Click);
            this.mtTime.TextChanged += new System.EventHandler(this.mtTime_TextChanged);
            this.mtTime.Leave += new System.EventHandler(this.mtTime_Leave);
            // 
            // lTime
            // 
            this.lTime.Dock = System.Windows.Forms.DockStyle.Fill;
            this.lTime.Font = new System.Drawing.Font("Microsoft Sans Serif", 14.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lTime.Location = new System.Drawing.Point(0, 0);
            this.lTime.Name = "lTime";
            this.lTime.RightToLeft = System.Windows.Forms.RightToLeft.No;
            this.lTime.Size = new System.Drawing.Size(140, 75);
            this.lTime.TabIndex = 2;
            this.lTime.Text = "33:33:33 p.m.";
            this.lTime.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;

            this.lTime.Click += new System.EventHandler(this.Clock_Click);
            // 
            // DigitalClockControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.White;
            this.Controls.Add(this.lTime);
            this.Controls.Add(this.mtTime);
            this.Name = "DigitalClockControl";
            this.Size = new System.Drawing.Size(140, 75);
            this.ResumeLayout(false);
            this.PerformLayout();
        }



        
        #endregion



        #region Public properties

        /// <summary>
        /// Sets/gets whether the user is allowed to edit the time.
        /// </summary>
        public bool ReadOnly
        {
            set
            {
                MyReadonly = value;
                lTime.Visible = value;
                mtTime.Visible = !value;
            }
        }

        public DateTime Time
		{
			get
			{
				return MyTime;
			}
			set
			{
				MyTime = value;
				if ( MyReadonly)
				{
					// "H:mm:ss" shows 21:05:07 as "21:05:07" and 9:05:07 as "9:05:07", while "T"
					// uses the culture's long time pattern, such as "9:05:07 PM".
					if (MyHour24)
						lTime.Text = MyTime.ToString("H:mm:ss");
					else
						lTime.Text = MyTime.ToString("T");
                    this.Refresh();
                }
				else
				{
					// Skipped while editing so that updates don't overwrite what the user is
					// typing; "HH:mm:ss" keeps two-digit fields, such as 09:05:07, to fit the
					// 99:99:99 mask.
					if (!Editing)
					{
						mtTime.Text = MyTime.ToString("HH:mm:ss");
						this.Refresh();
					}
				}
			}
		}

        /// <summary>
        /// Sets/gets whether the clock shows in 24hour format or 12 hour format
        /// </summary>
		public bool Hour24
		{
			set
			{
				MyHour24 = value;
				if (MyReadonly)
				{
					if (MyHour24)
						lTime.Text = MyTime.ToString("H:mm:ss");
					else
						lTime.Text = MyTime.ToString("T");
				}
				else
				{
					if (!Editing)
					{
                        mtTime.Text = MyTime.ToString("HH:mm:ss");
					}

				}
                this.Refresh();
            }
		}
        #endregion

        #region Public methods

      


        public void setup( ctrl_deligate.ClickDelegate OnClick, ClockType clockType, TimeChanged updateTime = null)
        {
            MyClickDelegate = OnClick;
            MyTimeChanged = updateTime;

          // Setting Hour24 re-renders the time in the chosen format, and a value not listed here
          // leaves Visible and Hour24 as they are.
          switch (clockType)
          {
              case (ClockType.Analog):
              {
                  //No digital just show analog.
                  Visible = false;
                  break;
              }
              case (ClockType.Digital12):
              {
                  Visible = true;
                  Hour24 = false;
                  break;
              }
              case (ClockType.Digital24):
              {
                  Visible = true;
                  Hour24 = true;
                  break;
              }
          }
        }

        #endregion

        #region Private methods

        private void Clock_Click(object sender, EventArgs e)
        {
            if (MyClickDelegate != null) MyClickDelegate();
        }

        private void mtTime_TextChanged(object sender, EventArgs e)
        {
            if (Editing)
            {
                try
                {
                    // Keeps MyTime's date and swaps in the typed time of day, so a box reading
                    // 13:45:10 adds 13:45:10 to that date's midnight.
                    DateTime newTime = new DateTime(MyTime.Year, MyTime.Month, MyTime.Day);
                    MyTime = newTime.Add(Convert.ToDateTime(mtTime.Text).TimeOfDay);
                    MyTimeChanged();
                }
                catch
                {
                    // Text that fails to parse, such as 25:00:00, is replaced by the last accepted
                    // time.
                    mtTime.Text = MyTime.ToString("HH:mm:ss");
                }
            }
        }

        private void mtTime_Click(object sender, EventArgs e)
        {
            Editing = true;
        }

        private void mtTime_Leave(object sender, EventArgs e)
        {
            Editing = false;
        }

        #endregion

    }
}
