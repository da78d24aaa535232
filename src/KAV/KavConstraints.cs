using System;
using System.Collections.Generic;

namespace KAV
{
    class KavConstraints
    {
        public Dictionary<string, int> values;
        /// <summary>
        /// Limits default to the full int range, so an unset bound allows any value.
        /// </summary>
        public int max = Int32.MaxValue;
        public int min = Int32.MinValue;
    }

    /// <summary>
    /// EventArguments specialized for KAV system events. Contains minimal info / references to
    ///     the key and value of the element that changed.
    /// </summary>
    class KavSetChangeEventArgs : EventArgs
    {
        /// <summary>
        /// Key and Value are only stored, so either may be null.
        /// </summary>
        public KavSetChangeEventArgs(string key, KavElement value)
        {
            this.Key = key;
            this.Value = value;
        }

        public string Key { get; set; }
        public KavElement Value { get; set; }
    }
}
