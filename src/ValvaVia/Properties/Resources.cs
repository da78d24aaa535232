namespace ValvaVia.Properties
{
    using System.Drawing;

    /// <summary>
    /// The program's resources, written by hand in the shape of a generated resource class. The
    /// images are blank placeholders drawn in code.
    /// </summary>
    internal class Resources
    {
        internal Resources()
        {
        }

        internal static Bitmap GE_82px => Blank(82, 40);

        internal static Bitmap bpa_logo => Blank(120, 60);

        internal static Bitmap bpa_map => Blank(240, 160);

        /// <summary>
        /// The starting text of the serial-string boxes; the ports write their own text into them.
        /// </summary>
        internal static string SerialString => string.Empty;

        private static Bitmap Blank(int width, int height)
        {
            Bitmap bmp = new Bitmap(width, height);
            using (Graphics g = Graphics.FromImage(bmp))
            {
                g.Clear(Color.Transparent);
            }
            return bmp;
        }
    }
}
