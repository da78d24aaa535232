/*
 * Edits the settings of one IRIG output through four controls, each registered as a UserElement
 * with a setter and a getter that move values between the controls and the configuration set. The
 * output number, 1 or 2, is picked from the name and sent along with every notification. The
 * extensions combo box stands for two boolean configuration variables packed into one index.
 * SetExtensions reads that index and GetExtensions writes it back, both using the same bit order.
 * Control changes and extensions loads raise MyIrigChanged with the output number and a digit from
 * GetLastIrigDigit, and its subscribers come only through SetCallBack.
 */
using System;
using System.Drawing;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace Solrenor.UnitWindow
{
    class IRIGB_SubTab : UserTabControl
    {
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.CheckBox cbUseUtcTime;
        private System.Windows.Forms.CheckBox cbBinarySeconds;
        private System.Windows.Forms.Label lParity;
        private System.Windows.Forms.Label lExtensions;
        private System.Windows.Forms.ComboBox cbParity;
        private System.Windows.Forms.ComboBox cbExtensions;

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
            this.lParity = new System.Windows.Forms.Label();
            this.lExtensions = new System.Windows.Forms.Label();
            this.cbParity = new System.Windows.Forms.ComboBox();
            this.cbBinarySeconds = new System.Windows.Forms.CheckBox();
            this.cbExtensions = new System.Windows.Forms.ComboBox();
            this.cbUseUtcTime = new System.Windows.Forms.CheckBox();
            this.SuspendLayout();
            // 
            // lParity
            // 
            this.lParity.AutoSize = true;
            this.lParity.Location = new System.Drawing.Point(44, 86);
            this.lParity.Name = "lParity";
            this.lParity.Size = new System.Drawing.Size(33, 13);
            this.lParity.TabIndex = 7;
            this.lParity.Text = "Parity";
            // 
            // lExtensions
            // 
            this.lExtensions.AutoSize = true;
            this.lExtensions.Location = new System.Drawing.Point(44, 46);
            this.lExtensions.Name = "lExtensions";
            this.lExtensions.Size = new System.Drawing.Size(58, 13);
            this.lExtensions.TabIndex = 6;
            this.lExtensions.Text = "Extensions";
            // 
            // cbParity
            // 
            this.cbParity.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbParity.FormattingEnabled = true;
            this.cbParity.Items.AddRange(new object[] {
            "Even",
            "Odd"});
            this.cbParity.Location = new System.Drawing.Point(47, 102);
            this.cbParity.Name = "cbParity";
            this.cbParity.Size = new System.Drawing.Size(120, 21);
            this.cbParity.TabIndex = 5;
            this.cbParity.SelectedIndexChanged += new System.EventHandler(this.cbSelectedIndexChanged);
            // 
            // cbBinarySeconds
            // 
            this.cbBinarySeconds.AutoSize = true;
            this.cbBinarySeconds.CheckAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.cbBinarySeconds.Location = new System.Drawing.Point(31, 3);
            this.cbBinarySeconds.Name = "cbBinarySeconds";
            this.cbBinarySeconds.Size = new System.Drawing.Size(136, 17);
            this.cbBinarySeconds.TabIndex = 1;
            this.cbBinarySeconds.Text = "Binary seconds in code";
            this.cbBinarySeconds.UseVisualStyleBackColor = false;
            this.cbBinarySeconds.CheckedChanged += new System.EventHandler(this.cbCheckedChanged);
            // 
            // cbExtensions
            // 
            this.cbExtensions.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbExtensions.FormattingEnabled = true;
            this.cbExtensions.Items.AddRange(new object[] {
            "none",
            "C37.118.1",
            "AFNOR S87-500"});
            this.cbExtensions.Location = new System.Drawing.Point(47, 62);
            this.cbExtensions.Name = "cbExtensions";
            this.cbExtensions.Size = new System.Drawing.Size(120, 21);
            this.cbExtensions.TabIndex = 4;
            this.cbExtensions.SelectedIndexChanged += new System.EventHandler(this.cbSelectedIndexChanged);
            // 
            // cbUseUtcTime
            // 
            this.cbUseUtcTime.AutoSize = true;
            this.cbUseUtcTime.CheckAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.cbUseUtcTime.Location = new System.Drawing.Point(71, 26);
            this.cbUseUtcTime.Name = "cbUseUtcTime";
            this.cbUseUtcTime.Size = new System.Drawing.Size(96, 17);
            this.cbUseUtcTime.TabIndex = 3;
            this.cbUseUtcTime.Text = "Use UTC Time";
            this.cbUseUtcTime.UseVisualStyleBackColor = true;
            this.cbUseUtcTime.CheckedChanged += new System.EventHandler(this.cbCheckedChanged);
            // 
            // IRIGB_SubTab
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.AutoSize = true;
            this.BackColor = System.Drawing.Color.White;
            this.Controls.Add(this.lParity);
            this.Controls.Add(this.lExtensions);
            this.Controls.Add(this.cbParity);
            this.Controls.Add(this.cbBinarySeconds);
            this.Controls.Add(this.cbExtensions);
            this.Controls.Add(this.cbUseUtcTime);
            this.Name = "IRIGB_SubTab";
            this.Size = new System.Drawing.Size(211, 139);
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion
        /// <summary>
        /// Output number, set in the constructor from the name and passed to every UserElement and
        /// every IrigChanged. "(A)" is tested first and anything without "(B)" falls back to 1, so
        /// only a name with "(B)" and no "(A)" gives 2.
        /// </summary>
        private int MyIndex;

        public override string ToString()
        {
            return this.MyName;
        }
        /// <summary>
        /// Raised after control changes and extensions loads; handlers are added only by
        /// SetCallBack.
        /// </summary>
        private event EventHandler MyIrigChanged;

        public IRIGB_SubTab(string name, KAV.KavSet config, UserTabControl.HasChanged changed)
			: base(config)
        {
            this.InitializeComponent();
            MyName = name;
            MyChangeFunct = changed;

			if (name.Contains("(A)"))
			{
                MyIndex = 1;
			}
			else if (name.Contains("(B)"))
			{
                MyIndex = 2;
			}
			else
			{
				MyIndex = 1;
			}

			// The variable templates carry a {0} placeholder, and MyIndex is passed alongside them
			// to each element.
			MyStaticElements.Add("cbBinarySeconds", new UserElement(MyIndex, SetBool, GetBool, new string[] { "output.irig.binary_seconds.{0}" }, new string[] { "IRIG {0} Output Binary Seconds" }, this.cbBinarySeconds));
			MyStaticElements.Add("cbUseUtcTime", new UserElement(MyIndex, SetBool, GetBool, new string[] { "output.irig.use_utc_time.{0}" }, new string[] { "IRIG {0} Use UTC Time" }, this.cbUseUtcTime));
            MyStaticElements.Add("cbParity", new UserElement(MyIndex, SetComboBool, GetComboBool, new string[] { "output.irig.odd_parity.{0}" }, new string[] { "IRIG {0} Use Odd Parity" }, this.cbParity, this.lParity));
            // The only element bound to two variables, listed AFNOR first; both SetExtensions and
            // GetExtensions take their bit positions from this order.
            MyStaticElements.Add("cbExtensions", new UserElement(MyIndex, SetExtensions, GetExtensions, new string[] { "output.irig.afnor_nf_s87_500.{0}", "output.irig.ieee1344_extensions.{0}" }, new string[] { "IRIG {0} Extensions" }, this.cbExtensions, this.lExtensions));
        }

		/// <summary>
		/// Calling this twice with the same list adds each handler twice, so each change would
		/// reach it twice.
		/// </summary>
		internal void SetCallBack(List<EventHandler> list)
		{
			foreach (var ev in list)
			{
				MyIrigChanged += ev.Invoke;
			}
		}

		private void SetExtensions(UserElement me, KAV.KavSet NewData, bool UpdateOnly)
		{
			//try to set variables from NewData;
			//second input is old value, but can only use to overwrite index IF NOT set to NEW value later
			//or combobox will have an "invalid item" unless index is -1 ... need to detect IF changed;
			//this does not work well for generic varsets, since these guys have 2 set vars to 1 getbox
			try
			{
				// Each variable shifts index left and then adds its bool, so the first name
				// becomes the high bit. AFNOR true and IEEE false gives binary 10 = 2, "AFNOR
				// S87-500"; IEEE alone gives 1, "C37.118.1"; neither gives 0, "none". A variable
				// missing from NewData still shifts and counts as false.
				int index = 0, bits = 0;
				bool anyChanged = false;
				foreach (string var in me.VariableNames)
				{
					index <<= 1;
					KAV.KavElement keyout;
					if (NewData.TryGetValue(var, out keyout))
					{
						anyChanged = true;
						index |= keyout.Bool ? 1 : 0;
						if (keyout.Bool) bits++;
					}
				}

				// Nothing changes unless NewData held at least one of the variables.
				if (anyChanged)
				{
					// Fewer than two set bits keeps index within 0 to 2, the item range; both
					// flags set would give 3.
					if (bits < 2)
					{
						//here we can trust keyout;
						if (!UpdateOnly) me.OldValue = cbExtensions.Items[index].ToString();
						cbExtensions.SelectedIndex = index;
						MyChangeFunct(me.GetVariableNames, me.OldValue, cbExtensions.Text);
						MyIrigChanged(this, new IrigChanged(MyIndex, GetLastIrigDigit()));
					}
					else
					{
						//this indicates old style of setting IEEE extensions is in use;
						//in this case we can't trust keyout, since it may hold old bits which are to be cleared;
						//so instead we reset the combobox to C37.118 and then set the MyOldValue to bark the
						//user into sending a new setting;
						cbExtensions.SelectedIndex = 1;
						// This text matches no item, so GetExtensions sees OldValue differ from
						// the shown text and writes both flags on the next fetch.
						me.OldValue = "must Change";
						MyChangeFunct(me.GetVariableNames, me.OldValue, cbExtensions.Text);
                        MyIrigChanged(this, new IrigChanged(MyIndex, GetLastIrigDigit()));
					}   
				}
			}
			catch { }
		}
        /// <summary>
        /// Writes the selected index back as one bool per variable, starting from the highest bit.
        /// With two variables, mask starts at 2, so index 2 sets AFNOR true and IEEE false, the
        /// reverse of SetExtensions.
        /// </summary>
        private void GetExtensions(UserElement me, KAV.KavSet data, bool FetchAll)
        {
            ComboBox currentbox = (ComboBox)me.Controls.First();
            // Writes only when an item is selected and either fetching all or the shown text
            // differs from the value last loaded.
            if ((currentbox.SelectedIndex != -1) && (FetchAll || ((me.OldValue != null) && (me.OldValue != currentbox.Text))))
            {
				//construct the flags from Number of Variables/extensions we need to set
				int flags = currentbox.SelectedIndex;
				int mask = 1 << (me.VariableNames.Length - 1);
				foreach (string var in me.VariableNames)
				{
					data.Set(var, (flags & mask) == 0 ? false : true);
					mask >>= 1;
				}
			}
		}
        /// <summary>
        /// Adds 4 to the extension index when binary seconds is checked. For example, C37.118.1
        /// with binary seconds gives 1 + 4 = 5, which returns '0'; "none" without binary seconds
        /// gives 0, which returns '2'. No selection gives -1, or 3 with binary seconds, and falls
        /// through to 'X'.
        /// </summary>
        public char GetLastIrigDigit()
        {
            switch (cbExtensions.SelectedIndex + (cbBinarySeconds.Checked ? 4 : 0))
            {
                case 0:
                    return '2';
                case 1:
                case 2:
                    return '1';
                case 4:
                    return '3';
                case 5:
                case 6:
                    return '0';
            }
            return 'X';
        }
        /// <summary>
        /// Both checkboxes use this handler; the base handling runs before the digit is recomputed
        /// and sent.
        /// </summary>
        internal override void cbCheckedChanged(object sender, EventArgs e)
        {
            base.cbCheckedChanged(sender, e);
			MyIrigChanged(this, new IrigChanged(MyIndex, GetLastIrigDigit()));
		}
		/// <summary>
		/// Both combo boxes use this handler, so a parity change also notifies subscribers.
		/// </summary>
		internal override void cbSelectedIndexChanged(object sender, EventArgs e)
		{
			base.cbSelectedIndexChanged(sender, e);
			if (cbExtensions.SelectedIndex != -1)
			{
				// Parity is shown only while C37.118.1 is selected; a cleared selection (-1)
				// leaves visibility as it was.
				cbParity.Visible = (cbExtensions.SelectedIndex == 1);
				lParity.Visible = (cbExtensions.SelectedIndex == 1);
			}
			MyIrigChanged(this, new IrigChanged(MyIndex, GetLastIrigDigit()));
		}
	}
}
