using System.Drawing;

namespace ApplicationBranding
{
    /// <summary>
    /// The program's name, colours and images. The images are blank placeholders drawn in code.
    /// </summary>
    public static class Branding
    {
        private static Icon windowIcon;

        public static string Name => "Time Server";

        // The brand colour is the one the main window's designer gives its buttons.
        public static Color ColorBrand => Color.FromArgb(0, 85, 104);
        public static Color ColorBrandLight => Color.FromArgb(102, 153, 164);
        public static Color ColorBrandVLight => Color.FromArgb(204, 221, 225);
        public static Color ColorGLONASS => Color.FromArgb(150, 60, 40);
        public static Color ColorGLONASSLight => Color.FromArgb(213, 158, 148);

        public static Image Logo => Blank(82, 40, Color.Transparent);

        public static Icon WindowIcon
        {
            get
            {
                if (windowIcon == null)
                {
                    using (Bitmap bmp = Blank(32, 32, ColorBrand))
                    {
                        windowIcon = Icon.FromHandle(bmp.GetHicon());
                    }
                }
                return windowIcon;
            }
        }

        /// <summary>
        /// Refresh, store, load, save, change password, print and about, in that order.
        /// </summary>
        public static Image[] ButtonImages
        {
            get
            {
                Image[] images = new Image[7];
                for (int i = 0; i < images.Length; i++)
                {
                    images[i] = Blank(48, 48, ColorBrandVLight);
                }
                return images;
            }
        }

        private static Bitmap Blank(int width, int height, Color color)
        {
            Bitmap bmp = new Bitmap(width, height);
            using (Graphics g = Graphics.FromImage(bmp))
            {
                g.Clear(color);
            }
            return bmp;
        }
    }
}
