using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;
using System.Windows.Forms;

namespace Solrenor.Controls
{
    /// <summary>
    /// A pie of values, one slice each, drawn clockwise from twelve o'clock. Slice i is filled with
    /// brushes[i]; UpdateBrushes gives each colour that has no brush yet a solid one, so a caller
    /// may supply its own brushes or only colours. The back colour may be transparent.
    /// </summary>
    public class PieChart : UserControl, IPrintableControl
    {
        public List<Color> colours { get; set; }
        public List<Brush> brushes { get; private set; }
        public List<double> values { get; set; }

        public PieChart()
        {
            colours = new List<Color>();
            brushes = new List<Brush>();
            values = new List<double>();
            SetStyle(ControlStyles.SupportsTransparentBackColor | ControlStyles.ResizeRedraw | ControlStyles.OptimizedDoubleBuffer, true);
            Name = "PieChart";
        }

        public void UpdateBrushes()
        {
            for (int i = brushes.Count; i < colours.Count; i++)
                brushes.Add(new SolidBrush(colours[i]));
        }

        public void Print(Graphics g, RectangleF bounds)
        {
            UpdateBrushes();
            DrawPie(g, bounds);
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            UpdateBrushes();
            DrawPie(e.Graphics, ClientRectangle);
        }

        /// <summary>
        /// Draws the pie as a circle centred in bounds. Nothing is drawn while the values add up to
        /// nothing; a slice without a brush is left out.
        /// </summary>
        void DrawPie(Graphics g, RectangleF bounds)
        {
            double total = values.Sum();
            float diameter = Math.Min(bounds.Width, bounds.Height) - 1;
            if (total <= 0 || diameter <= 0)
                return;
            RectangleF circle = new RectangleF(bounds.Left + (bounds.Width - diameter) / 2, bounds.Top + (bounds.Height - diameter) / 2, diameter, diameter);

            SmoothingMode oldMode = g.SmoothingMode;
            g.SmoothingMode = SmoothingMode.AntiAlias;
            float start = -90f;
            for (int i = 0; i < values.Count && i < brushes.Count; i++)
            {
                float sweep = (float)(values[i] / total * 360.0);
                if (sweep > 0)
                {
                    g.FillPie(brushes[i], circle.X, circle.Y, circle.Width, circle.Height, start, sweep);
                    g.DrawPie(Pens.Black, circle.X, circle.Y, circle.Width, circle.Height, start, sweep);
                }
                start += sweep;
            }
            g.SmoothingMode = oldMode;
        }
    }
}
