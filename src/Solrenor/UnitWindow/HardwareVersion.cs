/*
 * Maps a reading to an index by finding the first entry in an ascending threshold table that
 * exceeds it. Each threshold is computed once from a pair of bounds. A final large sentinel
 * catches readings above the last computed threshold.
 */
namespace Solrenor.UnitWindow
{
    /// <summary>
    /// Calculate the displayed hardware version from a UI-24 ADC value.
    /// </summary>
    class HardwareVersion
    {
        /// <summary>
        /// The table has 19 entries, so indices run 0 to 18. tap(1500, 1800) gives 3512, so
        /// readings from 3512 to 99998 return 18.
        /// </summary>
        private static readonly int[] taps = new int[]
                {
                    tap(   0,    100),
                    tap( 100,   120),
                    tap( 120,  150),
                    tap( 150,  180),
                    tap( 180,  220),
                    tap( 220,  240),
                    tap( 240,  270),
                    tap( 270,  330),
                    tap( 330,  390),
                    tap( 390,  470),
                    tap( 470,  510),
                    tap( 510,  560),
                    tap( 560,  680),
                    tap( 680,  820),
                    tap( 820, 1000),
                    tap(1000, 1200),
                    tap(1200, 1500),
                    tap(1500, 1800),
                    99999
                };

        private static int tap(int LowValue, int HighValue)
        {
            // The midpoint uses integer division. For tap(0, 100): mid 50, 13516.8 * 50 / 4750 =
            // 142.28, truncated to 142.
            int mid = (LowValue + HighValue) / 2;
            return (int)(13516.8 * (mid / (4700.0 + mid)));
        }

        /// <summary>
        /// Value(100) returns 0 because 100 &lt; 142. A reading of 99999 or more passes every entry
        /// and returns -1.
        /// </summary>
        public int Value(int value)
        {
            for (int i = 0; i < taps.Length; i++)
            {
                if (value < taps[i])
                    return i;
            }

            return -1;
        }
    }
}
