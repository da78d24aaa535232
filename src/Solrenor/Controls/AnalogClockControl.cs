using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace Solrenor.Controls
{
    /// <summary>
    /// A clock face with hour, minute and second hands showing Time. The analog twin of
    /// DigitalClockControl: setup shows it only for ClockType.Analog.
    /// </summary>
    public class AnalogClockControl : UserControl
    {
        DateTime MyTime;
        ctrl_deligate.ClickDelegate MyClickDelegate;

        public AnalogClockControl()
        {
            InitializeComponent();
        }

        private void InitializeComponent()
        {
            this.SuspendLayout();
            // 
            // AnalogClockControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.White;
            this.DoubleBuffered = true;
            this.Name = "AnalogClockControl";
            this.Size = new System.Drawing.Size(140, 75);
            this.ResizeRedraw = true;
            this.ResumeLayout(false);
        }

        #region Public properties

        public DateTime Time
        {
            get
            {
                return MyTime;
            }
            set
            {
                MyTime = value;
                Invalidate();
            }
        }

        #endregion

        #region Public methods

        /// <summary>
        /// Analog shows this control; both digital types hide it.
        /// </summary>
        public void setup(ctrl_deligate.ClickDelegate OnClick, ClockType clockType)
        {
            MyClickDelegate = OnClick;
            Visible = clockType == ClockType.Analog;
        }

        #endregion

        #region Private methods

        /// <summary>
        /// The face fills the whole control, so a click on it goes to the click delegate, as a
        /// click on DigitalClockControl's face does; one click then moves the display on once.
        /// Without a delegate the Click event is raised instead.
        /// </summary>
        protected override void OnClick(EventArgs e)
        {
            if (MyClickDelegate != null)
                MyClickDelegate();
            else
                base.OnClick(e);
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            Graphics g = e.Graphics;
            g.SmoothingMode = SmoothingMode.AntiAlias;

            float diameter = Math.Min(ClientSize.Width, ClientSize.Height) - 4;
            if (diameter <= 0)
                return;
            float radius = diameter / 2;
            PointF centre = new PointF(ClientSize.Width / 2f, ClientSize.Height / 2f);

            using (Pen rim = new Pen(ForeColor, 1.5f))
                g.DrawEllipse(rim, centre.X - radius, centre.Y - radius, diameter, diameter);

            // Twelve hour marks; the quarter hours are longer.
            using (Pen mark = new Pen(ForeColor, 1f))
            {
                for (int i = 0; i < 12; i++)
                {
                    float inner = radius * (i % 3 == 0 ? 0.80f : 0.88f);
                    g.DrawLine(mark, Hand(centre, inner, i * 30f), Hand(centre, radius * 0.95f, i * 30f));
                }
            }

            float seconds = MyTime.Second;
            float minutes = MyTime.Minute + seconds / 60f;
            float hours = (MyTime.Hour % 12) + minutes / 60f;

            using (Pen hourHand = new Pen(ForeColor, 3f))
                g.DrawLine(hourHand, centre, Hand(centre, radius * 0.5f, hours * 30f));
            using (Pen minuteHand = new Pen(ForeColor, 2f))
                g.DrawLine(minuteHand, centre, Hand(centre, radius * 0.75f, minutes * 6f));
            using (Pen secondHand = new Pen(Color.Red, 1f))
                g.DrawLine(secondHand, centre, Hand(centre, radius * 0.85f, seconds * 6f));
        }

        /// <summary>
        /// The point at length from the centre, at an angle in degrees clockwise from twelve.
        /// </summary>
        static PointF Hand(PointF centre, float length, float degrees)
        {
            double rad = degrees * Math.PI / 180.0;
            return new PointF(centre.X + (float)(length * Math.Sin(rad)), centre.Y - (float)(length * Math.Cos(rad)));
        }

        #endregion
    }
}
