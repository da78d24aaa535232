/*
 * Draws a pair of up and down triangles and turns a held mouse button into a stream of steps. A
 * press above or below the middle gap sets direction to +1 or -1, fires one step at once through
 * Clicker and starts clickTimer. Each tick steps again, adds the direction to value and raises
 * Change with a SpinEventArgs whose handler may cancel the repeat or change the next interval.
 * Releasing the button clears direction and stops the timer. Paint draws the triangle for the held
 * direction shifted onto its shadow so it looks pressed.
 */
using System;
using System.ComponentModel;
using System.Drawing.Drawing2D;
using System.Drawing;
using System.Windows.Forms;

namespace Solrenor.Controls
{
    public class SpinButton : UserControl
    {
        private System.ComponentModel.IContainer components;
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        private void InitializeComponent()
        {
            this.SuspendLayout();
            // 
            // SpinButton
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.Transparent;
            this.Name = "SpinButton";
            this.Size = new System.Drawing.Size(15, 20);
            this.Paint += new System.Windows.Forms.PaintEventHandler(this.SpinButton_Paint);
            this.MouseDown += new System.Windows.Forms.MouseEventHandler(this.SpinButton_MouseDown);
            this.MouseUp += new System.Windows.Forms.MouseEventHandler(this.SpinButton_MouseUp);
            this.ResumeLayout(false);
        }
        #endregion
        #region Event Properties
        /// <summary>
        /// Event properties
        /// </summary>
        [Description("Fires when the associated value should change.")]
        [Category("Action")]
        public event EventHandler<SpinEventArgs> Change;

        #endregion

        Color colorMouseOver = Color.Black;
        Color colorDisabled = Color.Gray;
        Color colorNormal = Color.Black;
        Color colorShadow = Color.Gray;
        Color colorDown = Color.White;

        /// <summary>
        /// Repeat timing in milliseconds. With a handler that keeps the offered interval, holding a
        /// half produces steps at 0, 800, 1200, 1600, 2000 and 2400, then one every 100.
        /// </summary>
        int intervalFirstRepeat = 800;
        int intervalNextRepeat = 400;
        int intervalFastRepeat = 100;
        int countFastStart = 5;

        /// <summary>
        /// Height of the dead band between the triangles. Paint sets it; until the first paint it
        /// is 0.
        /// </summary>
        float seperation;

        Timer clickTimer = new Timer();

        /// <summary>
        /// direction is +1, -1 or 0 when idle. count is the number of steps in the current press,
        /// and value is the running total of directions.
        /// </summary>
        int direction = 0;
        int count = 0;
        public int value = 0;

        public SpinButton()
        {
            InitializeComponent();

            clickTimer.Tick += new EventHandler(Clicker);
        }

        /// <summary>
        /// Handles both the first step on a press and each timer tick. A zero direction means the
        /// button was released between ticks, so the timer is stopped and no step is taken.
        /// </summary>
        void Clicker(object sender, EventArgs e)
        {
            if (direction == 0)
            {
                clickTimer.Enabled = false;
                count = 0;
                return;
            }
            value += direction;

            int interval;
            // count is incremented before the comparison, so steps 1 to 5 offer 400 ms and step 6
            // onward 100 ms.
            if (++count > countFastStart)
                interval = intervalFastRepeat;
            else
                interval = intervalNextRepeat;

            SpinEventArgs spin = new SpinEventArgs(direction, count, interval);
            if (Change != null)
                Change(this, spin);

            if (spin.Cancel)
                clickTimer.Enabled = false;

            // Whatever the args report as NextInterval becomes the timer interval, so a handler
            // can set the pace of each step.
            interval = spin.NextInterval;
            clickTimer.Interval = interval;
        }
        private void DrawUpTriangle(Graphics gfx, Rectangle bounds, Brush brush, int offset)
        {
            PointF[] points = new PointF[3];
            points[0] = new PointF(bounds.Left + (bounds.Width / 2), bounds.Top);
            // The base of the up triangle sits half the separation above the middle. For bounds
            // height 18 and separation 3 that is 9 - 1.5 = 7.5, with the apex at the top.
            points[1] = new PointF(bounds.Left, bounds.Top + (bounds.Height / 2 - (seperation / 2)));
            points[2] = new PointF(bounds.Left + bounds.Width, bounds.Top + (bounds.Height / 2 - (seperation / 2)));
            if (offset != 0)
                gfx.TranslateTransform(offset, offset);
            gfx.FillPolygon(brush, points);
            gfx.ResetTransform();
        }
        private void DrawDownTriangle(Graphics gfx, Rectangle bounds, Brush brush, int offset)
        {
            PointF[] points = new PointF[3];
            points[0] = new PointF(bounds.Left + (bounds.Width / 2), bounds.Top + (bounds.Height));
            // Mirror of the up triangle: for the same numbers the base is at 10.5 and the apex at
            // the bottom.
            points[1] = new PointF(bounds.Left, bounds.Top + (bounds.Height / 2 + (seperation / 2)));
            points[2] = new PointF(bounds.Left + bounds.Width, bounds.Top + (bounds.Height / 2 + (seperation / 2)));
            if (offset != 0)
                gfx.TranslateTransform(offset, offset);
            gfx.FillPolygon(brush, points);
            gfx.ResetTransform();
        }

        private void SpinButton_Paint(object sender, PaintEventArgs e)
        {
            e.Graphics.SmoothingMode = SmoothingMode.HighQuality;
            // For the default 15x20 size, integer division gives shadow 1 and separation 3.
            // clipRect is then 13x18, so the shifted shadow still fits.
            int shadow = this.Height / 12;
            seperation = this.Height / 6;
            Rectangle clipRect = new Rectangle(0, 0, this.Width - (1 + shadow), this.Height - (1 + shadow));

            Brush uShadow = new SolidBrush(colorShadow);
            Brush dShadow = new SolidBrush(colorShadow);
            DrawUpTriangle(e.Graphics, clipRect, uShadow, shadow);
            DrawDownTriangle(e.Graphics, clipRect, dShadow, shadow);

            Brush uBrush = new SolidBrush(colorNormal);
            Brush dBrush = new SolidBrush(colorNormal);
            // A triangle pressed in its direction is drawn at the shadow offset, covering its
            // shadow exactly. The other triangle stays unshifted, with its shadow visible.
            DrawUpTriangle(e.Graphics, clipRect, uBrush, (direction > 0) ? shadow : 0);
            DrawDownTriangle(e.Graphics, clipRect, dBrush, (direction < 0) ? shadow : 0);
        }

        private void SpinButton_MouseDown(object sender, MouseEventArgs e)
        {
            int momentum = direction;
            // Tests against the control's full Height, not clipRect, and a press inside the gap
            // leaves direction unchanged. With Height 20 and separation 3, y below 8.5 is up and y
            // above 11.5 is down.
            if (e.Y < (this.Height / 2 - (seperation / 2)))
                direction = 1;
            else if (e.Y > (this.Height / 2 + (seperation / 2)))
                direction = -1;
            if (momentum != direction)
            {
                if (direction != 0)
                {
                    // Steps once immediately. The interval that Clicker set is then replaced by
                    // the longer first-repeat delay.
                    Clicker(sender, e);
                    clickTimer.Interval = intervalFirstRepeat;
                    clickTimer.Enabled = true;
                }
                this.Invalidate();
            }
        }

        /// <summary>
        /// Acts only while a direction is held. Clearing count here restarts the 400/100 schedule
        /// on the next press.
        /// </summary>
        private void SpinButton_MouseUp(object sender, MouseEventArgs e)
        {
            if (direction != 0)
            {
                direction = 0;
                count = 0;
                clickTimer.Enabled = false;
                this.Invalidate();
            }
        }
    }
}
