using System;

namespace Solrenor.Controls
{
    /// <summary>
    /// One step of a SpinButton: the direction (+1 up, -1 down), how many steps this press has
    /// made, and the delay before the next one. A handler may set Cancel to stop the repeat or
    /// change NextInterval.
    /// </summary>
    public class SpinEventArgs : EventArgs
    {
        public SpinEventArgs(int direction, int count, int interval)
        {
            Direction = direction;
            Count = count;
            NextInterval = interval;
        }

        public int Direction { get; private set; }
        public int Count { get; private set; }
        public bool Cancel { get; set; }
        public int NextInterval { get; set; }
    }
}
