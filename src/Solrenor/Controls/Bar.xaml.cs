/*
 * Draws one vertical signal bar for a satellite. SetHeight scales a signal to a pixel height,
 * picks the GLONASS or GPS brush set from the satellite number, and colors the bar by hover state,
 * by whether the satellite is used, and by a good-signal threshold. The mouse enter and leave
 * handlers switch the highlight on and off and pass the satellite number to callbacks the host
 * registers. SetHeight stores the active brushes and the used flag, and MyMouseLeave reads them to
 * restore the colors.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Effects;

namespace Solrenor.Controls
{
    /// <summary>
    /// Interaction logic for Bar.xaml
    /// </summary>
    public partial class Bar : UserControl
    {
        /// <summary>
        /// The full bar height in pixels; signals are scaled into the range 0 to this value.
        /// </summary>
        private const double BarHeight = 105;
        /// <summary>
        /// The lower and upper satellite numbers, both inclusive, that SetHeight colors with the
        /// GLONASS brushes.
        /// </summary>
        private static int[] GLONASS_Numbers = new int[2]{65, 97};
        private Callback MyEnter, MyLeave;
        public delegate void Callback(int SatNumber);
        int MySatNumber;
        bool AmFocused = false;

        /// <summary>
        /// The mouse handlers set this flag, and SetHeight reads it so that a redraw during a hover
        /// keeps the highlight.
        /// </summary>
        public bool GetFocused
        {
            get { return AmFocused; }
        }

        /// <summary>
        /// This is the number from the last SetHeight call with a nonzero signal, because a zero
        /// signal returns before MySatNumber is updated.
        /// </summary>
        public int SatNumber
        {
            get { return MySatNumber; }
        }

        public Bar()
        {
            // Field initializers run before this body, so the four branding brushes below replace
            // the hard-coded good and low brushes for GPS and GLONASS. The not-used brushes keep
            // their initializer colors.
            InitializeComponent();

            //set main brand color
            GPS_GoodSigBrush = new SolidColorBrush(Color.FromRgb(ApplicationBranding.Branding.ColorBrand.R,
                                                                   ApplicationBranding.Branding.ColorBrand.G,
                                                                   ApplicationBranding.Branding.ColorBrand.B));

            GPS_LowSigBrush = new SolidColorBrush(Color.FromRgb(ApplicationBranding.Branding.ColorBrandLight.R,
                                                                   ApplicationBranding.Branding.ColorBrandLight.G,
                                                                   ApplicationBranding.Branding.ColorBrandLight.B));

            GLONASS_GoodSigBrush = new SolidColorBrush(Color.FromRgb(ApplicationBranding.Branding.ColorGLONASS.R,
                                                                   ApplicationBranding.Branding.ColorGLONASS.G,
                                                                   ApplicationBranding.Branding.ColorGLONASS.B));

            GLONASS_LowSigBrush = new SolidColorBrush(Color.FromRgb(ApplicationBranding.Branding.ColorGLONASSLight.R,
                                                                   ApplicationBranding.Branding.ColorGLONASSLight.G,
                                                                   ApplicationBranding.Branding.ColorGLONASSLight.B));
            
        }

        /// <summary>
        /// Either callback may be null; the mouse handlers check for null before calling them.
        /// </summary>
        public void SetCallback(Callback enter, Callback leave)
        {
            MyEnter = enter;
            MyLeave = leave;
        }

        private double MyMaxSignal = 60;
        private double MyGoodSignal = 35;
        /// <summary>
        /// This is the good-signal threshold in pixels. The GoodSignal and MaxSignal setters
        /// recompute it, and its start value matches (int)(35 / 60 * 105) = 61.
        /// </summary>
        private int GoodSig = 61;
        bool MyIsUsed = true;

        private SolidColorBrush GPS_GoodSigBrush = new SolidColorBrush(Color.FromRgb(0xDF, 0xE2, 0xe3));
        private SolidColorBrush GPS_LowSigBrush = new SolidColorBrush(Color.FromRgb(0x9B, 0xa7, 0xaa));
        private SolidColorBrush GPS_NotUsedBrush = new SolidColorBrush(Color.FromRgb(0xdF, 0xE2, 0xe3));

        private SolidColorBrush GLONASS_GoodSigBrush = new SolidColorBrush(Color.FromRgb(0x79, 0x47, 0x64));  //Berry.Dark
        private SolidColorBrush GLONASS_LowSigBrush = new SolidColorBrush(Color.FromRgb(0xC0, 0xAA, 0xb7));//our lighter berry color
        private SolidColorBrush GLONASS_NotUsedBrush = new SolidColorBrush(Color.FromRgb(0xdF, 0xE2, 0xe3));


        /// <summary>
        /// These are the active brushes. SetHeight copies the GPS or GLONASS set into them, and
        /// MyMouseLeave reuses whichever set was copied last.
        /// </summary>
        private SolidColorBrush GoodSigBrush = new SolidColorBrush(Color.FromRgb(0xDF, 0xE2, 0xe3));
        private SolidColorBrush LowSigBrush = new SolidColorBrush(Color.FromRgb(0x9B, 0xa7, 0xaa));
        private SolidColorBrush NotUsedBrush = new SolidColorBrush(Color.FromRgb(0xdF, 0xE2, 0xe3));
        private SolidColorBrush HighliteBrush = new SolidColorBrush(Color.FromRgb(0x64, 0x7A, 0x80));

        public double GoodSignal
        {
            get { return MyGoodSignal; }
            // Both setters recompute the threshold from the current pair, so GoodSignal and
            // MaxSignal can be set in either order.
            set { MyGoodSignal = value; GoodSig = (int)((MyGoodSignal / MyMaxSignal) * BarHeight); }
        }
        public double MaxSignal
        {
            get { return MyMaxSignal; }
            set { MyMaxSignal = value; GoodSig = (int)((MyGoodSignal / MyMaxSignal) * BarHeight); }
        }

        public void SetHeight(int SatNumber, double signal, bool IsUsed)
        {
            MyIsUsed = IsUsed;

            //Is GLONASS? 65 thru 97 inclusive
            if (SatNumber >= GLONASS_Numbers[0] && SatNumber <= GLONASS_Numbers[1])
            {
                GoodSigBrush = GLONASS_GoodSigBrush;
                LowSigBrush = GLONASS_LowSigBrush;
                NotUsedBrush = GLONASS_NotUsedBrush;
            }
            else  //use the gps color
            {
                GoodSigBrush = GPS_GoodSigBrush;
                LowSigBrush = GPS_LowSigBrush;
                NotUsedBrush = GPS_NotUsedBrush;
            }


            // A zero signal blanks the bar and both labels. It also skips the coloring and leaves
            // MySatNumber unchanged.
            if (signal == 0)
            {
                Rect.Height = 0;
                Value.Text = " ";
                SatNum.Text = " ";
                return;
            }

            // The signal is scaled to pixels, truncated, and capped at the bar height. With the
            // default maximum of 60, a signal of 40 gives 70 pixels, and a signal of 80 gives 140,
            // which is capped to 105.
            int height = (int)((signal / MyMaxSignal) * BarHeight);
            if (height > (int)BarHeight)
                height = (int)BarHeight;
            Rect.Height = height;
            Thickness marg = Value.Margin;
            // The value label sits 2 pixels above the bar's top, stacked over the satellite number
            // label.
            marg.Bottom = height + 2 + SatNum.Height;
            Value.Margin = marg;
            // Hover takes priority, then the not-used state, then the threshold coloring.
            if (AmFocused)
            {
                Rect.Fill = HighliteBrush;

                Value.Foreground = HighliteBrush;
                SatNum.Foreground = HighliteBrush;
            }
            else if (!MyIsUsed)
            {
                Rect.Fill = NotUsedBrush;

                Value.Foreground = NotUsedBrush;
                SatNum.Foreground = NotUsedBrush;
            }
            else
            {

                // A 70-pixel bar meets the default threshold of 61 and gets the good brush; a
                // 50-pixel bar gets the low brush.
                if (height >= GoodSig)
                    Rect.Fill = GoodSigBrush;
                else
                    Rect.Fill = LowSigBrush;

                Value.Foreground = Brushes.Black;
                SatNum.Foreground = Brushes.Black;
            }
                Value.Text = signal.ToString();
            SatNum.Text = SatNumber.ToString();
            MySatNumber = SatNumber;
        }

        /// <summary>
        /// The highlight applies at once, and AmFocused makes later SetHeight calls keep it until
        /// the mouse leaves.
        /// </summary>
        public void MyMouseEnter(object sender, MouseEventArgs e)
        {
            Rect.Fill = HighliteBrush;

            Value.Foreground = HighliteBrush;
            SatNum.Foreground = HighliteBrush;

            AmFocused = true;
            if (MyEnter != null)
            {
                MyEnter(MySatNumber);
            }
        }

        public void MyMouseLeave(object sender, MouseEventArgs e)
        {
            if (!MyIsUsed)
            {
                Rect.Fill = NotUsedBrush;

                Value.Foreground = NotUsedBrush;
                SatNum.Foreground = NotUsedBrush;
            }
            else
            {
                // The bar's current rendered height is compared with the pixel threshold, so this
                // gives the same result as SetHeight's check on the last drawn height.
                if (Rect.Height >= GoodSig)
                    Rect.Fill = GoodSigBrush;
                else
                    Rect.Fill = LowSigBrush;

                Value.Foreground = Brushes.Black;
                SatNum.Foreground = Brushes.Black;

            }
            
            AmFocused = false;
            if (MyLeave != null)
            {
                MyLeave(MySatNumber);
            }
        }

    }
}
