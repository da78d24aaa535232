/*
 * A custom-drawn bar that shows a numeric strength on a fixed scale from 23 to 50. The shared
 * labels and values arrays drive both the tick marks drawn on the bar and the static
 * strengthComment lookup. Each paint draws a horizontal gradient, a label above and a number below
 * each threshold, a 2-pixel pointer at the clamped value and a boxed readout of the unclamped
 * value. Painting reads the public value field at that moment.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Drawing2D;
using ApplicationBranding;

namespace Solrenor.Controls
{
    public class StrengthBar : UserControl
    {
        /// <summary>
        /// Parallel to values: labels[i] names the band that starts at values[i].
        /// </summary>
        private static string[] labels = { "Poor", "Average", "Good", "Excellent" };
        private static double[] values = { 23, 32, 38, 50 };
        private Color lowStrength;
        private Color highStrength;
        private System.ComponentModel.IContainer components;

        /// <summary>
        /// These must equal the first and last entries of values so that the end ticks sit on the
        /// bar's edges.
        /// </summary>
        private double minimum = 23D;
        private double maximum = 50D;

        public double value = 40d;

        public StrengthBar()
        {
            InitializeComponent();
            // Both colours come from Branding after InitializeComponent has set up the control.
            lowStrength = Branding.ColorBrandVLight;
            highStrength = Branding.ColorBrand;
        }

        /// <summary>
        /// Band cut-offs fall midway between neighbouring thresholds: 27.5, 35 and 44, then 50. For
        /// example, 30 is not below 27.5 but is below 35, so it gives "Average". Any value of 50 or
        /// more falls through to the last label.
        /// </summary>
        public static string strengthComment(double value)
        {
            double lastValue = 0;
            for (int i = 0; i < values.Length; i++)
            {
                lastValue = values[i];

                if ((i + 1) < values.Length)
                {
                    lastValue = lastValue + ((values[i + 1] - values[i]) / 2);
                }

                if (value < lastValue) { return labels[i]; }
            }
            return labels.Last();
        }

        private void StrengthBar_Paint(object sender, PaintEventArgs e)
        {
            // Half the width of the first label is reserved on the left so that label, centred on
            // the bar's left edge, is not clipped.
            SizeF s = e.Graphics.MeasureString(labels.First(), this.Font);
            float labelOffset = ((s.Width / 2f));

            // Room on the right for the value readout, sized from a sample string and including
            // the 6-pixel gap placed after the pointer.
            s = e.Graphics.MeasureString("55.55", this.Font);
            float textBoxOffset = s.Width + 6;

            // The bar starts one font height down to leave a row for labels and is two font
            // heights shorter, leaving a row below it for the numbers.
            Rectangle barRectangle = new Rectangle((int) Math.Ceiling(labelOffset), this.Font.Height,
                                       (int) Math.Ceiling(this.Width - (labelOffset + textBoxOffset)), this.Height - (this.Font.Height * 2));

            LinearGradientBrush lgb = new LinearGradientBrush(new System.Drawing.Point(barRectangle.Left, 0), new System.Drawing.Point(barRectangle.Right, 0), lowStrength, highStrength);
            e.Graphics.FillRectangle(lgb, barRectangle);

            for (int i = 0; i < labels.Length; i++)
            {
                // Linear map from the scale to pixels; 38 lands (38-23)/(50-23), about 56%, of the
                // way across the bar.
                double linePosition = barRectangle.Left + (((values[i] - minimum) / (maximum - minimum) * barRectangle.Width));

                double labelBreak = linePosition - (e.Graphics.MeasureString(labels[i], this.Font).Width / 2f);
                string str = string.Format("{0}", values[i]);
                e.Graphics.DrawString(labels[i], this.Font, System.Drawing.Brushes.Black, (float)labelBreak, 0);
                labelBreak = linePosition - (e.Graphics.MeasureString(str, this.Font).Width / 2f);
                e.Graphics.DrawString(str, this.Font, System.Drawing.Brushes.Black, (float)labelBreak, barRectangle.Bottom);
            }

            // Clamping keeps the pointer inside the bar, while the readout below still prints the
            // unclamped value.
            double currentValue = value;
            if (currentValue > maximum)
            {
                currentValue = maximum;
            }
            else if (currentValue < minimum)
            {
                currentValue = minimum;
            }

            double pointerPosition = barRectangle.Left + (((currentValue - minimum) / (maximum - minimum) * barRectangle.Width));

            // Starts one pixel left of the computed position so the 2-pixel pointer is centred on
            // it.
            Rectangle pointerRectangle = new Rectangle((int) Math.Round(pointerPosition - 1), barRectangle.Top, 2, barRectangle.Height);
            e.Graphics.FillRectangle(Brushes.Black, pointerRectangle);
            // The "F" format prints two decimals under the current culture, e.g. 40 becomes
            // "40.00".
            string s1 = string.Format("{0:F}", value);
            SizeF sr = e.Graphics.MeasureString(s1, this.Font);
            // The readout sits 6 pixels right of the pointer and is vertically centred within the
            // bar.
            Rectangle textRectangle = new Rectangle(
                (int) Math.Round(pointerPosition + 6d),
                (int) Math.Floor(barRectangle.Top + ((barRectangle.Height - sr.Height) / 2f)),
                (int) Math.Ceiling(sr.Width),
                (int) Math.Ceiling(sr.Height));
            e.Graphics.FillRectangle(new SolidBrush(lowStrength), textRectangle);
            e.Graphics.DrawRectangle(Pens.Black, textRectangle);
            e.Graphics.DrawString(s1, this.Font, System.Drawing.Brushes.Black, (float)textRectangle.Left + 1, (float)textRectangle.Top + 1);
        }

        /// <summary>
        /// Disposes the designer's component container when disposing is true, then lets the base
        /// control release its own resources.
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
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.SuspendLayout();
            // 
            // StrengthBar
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.Transparent;
            this.DoubleBuffered = true;
            this.Name = "StrengthBar";
            this.Size = new System.Drawing.Size(303, 113);
            this.Paint += new System.Windows.Forms.PaintEventHandler(this.StrengthBar_Paint);
            this.ResumeLayout(false);

        }
        #endregion


    }
}
