/*
 * Draws a printable satellite availability panel: a heading, a four-entry legend with percentages,
 * and a child pie chart whose slices group per-channel-count usage from a GPS data logger. The
 * constructor sets up the colours, fill brushes, labels and starting values. setFromDataLogger
 * replaces the four slice values. OnResize sizes the pie and lays out the legend marker squares
 * that OnPaint later fills. Print renders the same OnPaint output, plus any printable children,
 * onto a printer Graphics at a given rectangle.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;
using System.Windows.Forms;
using Comms;

namespace Solrenor.Controls
{
    class PrintableSatellitePie : UserControl, IPrintableControl
    {
        PieChart pieChart;

        /// <summary>
        /// Legend squares, one per slice, laid out by OnResize; until the first resize they are
        /// empty rectangles.
        /// </summary>
        Rectangle[] markers = new Rectangle[4];
        string[] labels = new string[4];
        string heading = "Satellite Availability";

        public PrintableSatellitePie()
            : base()
        {
            pieChart = new PieChart();
            pieChart.colours = new List<Color>();
            // Four shades step from the light brand colour to the full brand colour, and the
            // brushes below add denser hatching per slice, so slices differ by pattern as well as
            // shade.
            pieChart.colours.Add(Gradient(ApplicationBranding.Branding.ColorBrandVLight, ApplicationBranding.Branding.ColorBrand, 0));
            pieChart.colours.Add(Gradient(ApplicationBranding.Branding.ColorBrandVLight, ApplicationBranding.Branding.ColorBrand, .25));
            pieChart.colours.Add(Gradient(ApplicationBranding.Branding.ColorBrandVLight, ApplicationBranding.Branding.ColorBrand, .5));
            pieChart.colours.Add(Gradient(ApplicationBranding.Branding.ColorBrandVLight, ApplicationBranding.Branding.ColorBrand, 1));
            pieChart.brushes.Add(new HatchBrush(HatchStyle.Percent20, pieChart.colours[0], Color.Transparent));
            pieChart.brushes.Add(new HatchBrush(HatchStyle.Percent40, pieChart.colours[1], Color.Transparent));
            pieChart.brushes.Add(new HatchBrush(HatchStyle.Percent80, pieChart.colours[2], Color.Transparent));
            pieChart.brushes.Add(new SolidBrush(pieChart.colours[3]));
            // Starting values 1 to 4 give a nonzero total of 10, so OnPaint can compute
            // percentages before setFromDataLogger runs.
            pieChart.values = new List<double>();
            pieChart.values.Add(1);
            pieChart.values.Add(2);
            pieChart.values.Add(3);
            pieChart.values.Add(4);
            labels[0] = "0";
            labels[1] = "1 to 3";
            labels[2] = "4 to 8";
            labels[3] = "> 8";
            Controls.Add(pieChart);
        }

        /// <summary>
        /// Interpolates each RGB channel linearly and returns an opaque colour; e.g. R from 200 to
        /// 100 at progress .25 gives 200 + (-100 × .25) = 175.
        /// </summary>
        static Color Gradient(Color begin, Color end, double progress)
        {
            return Color.FromArgb(
                (int)Math.Round(begin.R + (end.R - begin.R) * progress, 1),
                (int)Math.Round(begin.G + (end.G - begin.G) * progress, 1),
                (int)Math.Round(begin.B + (end.B - begin.B) * progress, 1)
            );
        }

        public void Print(System.Drawing.Graphics ctx, RectangleF bounds)
        {
            // The local rectangle starts at 0,0 because the graphics is translated to the bounds
            // origin below.
            Rectangle offsetBounds = new Rectangle(0, 0, (int)bounds.Width, (int)bounds.Height);
            IntPtr hDC = ctx.GetHdc();
            // The Graphics built on the HDC is disposed before ReleaseHdc, since ctx cannot be
            // drawn on while its HDC is held.
            using (Graphics myGraphics = Graphics.FromHdc(hDC))
            {
                myGraphics.TranslateTransform(bounds.Left, bounds.Top);
                PaintEventArgs pe = new PaintEventArgs(myGraphics, offsetBounds);
                OnPaint(pe);
                foreach (IPrintableControl control in Controls.OfType<IPrintableControl>())
                {
                    // Each child rectangle is trimmed so it does not run past the right or bottom
                    // edge of bounds, and is skipped when nothing is left.
                    RectangleF controlbounds = new RectangleF(bounds.Left + control.Left, bounds.Top + control.Top, control.Width, control.Height);

                    if (controlbounds.Right > bounds.Right)
                        controlbounds.Width -= controlbounds.Right - bounds.Right;
                    if (controlbounds.Bottom > bounds.Bottom)
                        controlbounds.Height -= controlbounds.Bottom - bounds.Bottom;

                    if (controlbounds.Width > 0 && controlbounds.Height > 0)
                        control.Print(myGraphics, controlbounds);
                }
            }
            ctx.ReleaseHdc(hDC);
        }

        public void setFromDataLogger(GPSDataLogger dataLogger)
        {
            uint sum = 0;
            // Slots are grouped by channel count: slot 0 alone, slots 1 to 3, slots 4 to 8, and 9
            // up to MaxChannels. The last bucket is only written when i reaches MaxChannels + 1,
            // so usage must hold MaxChannels + 1 entries.
            for (int i = 0; i <= dataLogger.MaxChannels; )
            {
                sum += dataLogger.usage[i];
                // The pre-increment makes i the count of entries already summed, so i == 4 fires
                // right after usage[3] is added. With MaxChannels 12, usage[9] to usage[12] form
                // the last slice.
                if (++i == 1)
                {
                    pieChart.values[0] = sum;
                    sum = 0;
                }
                else if (i == 4)
                {
                    pieChart.values[1] = sum;
                    sum = 0;
                }
                else if (i == 9)
                {
                    pieChart.values[2] = sum;
                    sum = 0;
                }
                else if (i == dataLogger.MaxChannels + 1)
                {
                    pieChart.values[3] = sum;
                    return;
                }
            }
        }

        protected override void OnResize(EventArgs e)
        {
            // The pie gets half the width, capped by the height left under one text row. E.g.
            // Width 300, Height 120, font 15: height 105, diameter 150 is capped to 105, Left =
            // 150 − 10 = 140, Top = 15.
            float rowHeight = this.Font.GetHeight();
            float height = Height - rowHeight;
            int diameter = Width / 2;
            if (diameter >= height)
                diameter = (int)Math.Floor(height);
            pieChart.Width = diameter;
            pieChart.Height = diameter;
            pieChart.Left = Width / 2 - diameter / 10;
            pieChart.Top = (int)Math.Ceiling(this.Font.GetHeight());
            // The legend is sized from the pie. With diameter 105, spacing is 17 (integer
            // division), markers are 13 px square at x = 20, and rows fall at y = 15 + 17 × (i +
            // 1).
            float spacing = diameter / 6;
            diameter = pieChart.Width / 8;
            for (int i = 0; i < markers.Length; i++)
            {
                markers[i] = new Rectangle((int)Math.Round(diameter * 1.5), (int)Math.Round(rowHeight + spacing * (i + 1)), diameter, diameter);
            }

            base.OnResize(e);
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            pieChart.UpdateBrushes();
            // With values 1, 2, 3, 4 the slices read 10, 20, 30 and 40%. The last percentage
            // absorbs any floating-point remainder so the four add up to exactly 100.
            double total = pieChart.values.Sum();
            double[] percentages = pieChart.values.Select(x => { return x / total * 100.0; }).ToArray();
            percentages[percentages.Length - 1] += 100.0 - percentages.Sum();

            e.Graphics.DrawString(heading, Font, Brushes.Black, 0, 0);
            for (int i = 0; i < markers.Length; i++)
            {
                // Legend entry i pairs labels[i], brushes[i] and percentages[i]. The text starts
                // half a marker width right of the square and is vertically centred on it.
                string label = string.Format("{0} ({1}%)", labels[i], (int)Math.Round(percentages[i]));
                e.Graphics.FillRectangle(pieChart.brushes[i], markers[i]);
                e.Graphics.DrawRectangle(Pens.Black, markers[i]);
                e.Graphics.DrawString(label, Font, Brushes.Black, (float)(markers[i].Right + markers[i].Width / 2), markers[i].Top + (markers[i].Height / 2 - Font.GetHeight(e.Graphics) / 2));
            }

            base.OnPaint(e);
        }

        #region IPrintableControl

        /// <summary>
        /// These explicit members forward to the Control's own position and size, which Print reads
        /// when placing children.
        /// </summary>
        int IPrintableControl.Left
        {
            get
            {
                return Left;
            }
            set
            {
                Left = value;
            }
        }

        int IPrintableControl.Top
        {
            get
            {
                return Top;
            }
            set
            {
                Top = value;
            }
        }

        int IPrintableControl.Width
        {
            get
            {
                return Width;
            }
            set
            {
                Width = value;
            }
        }

        int IPrintableControl.Height
        {
            get
            {
                return Height;
            }
            set
            {
                Height = value;
            }
        }

        #endregion
    }
}
