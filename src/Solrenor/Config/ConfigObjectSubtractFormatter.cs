using System;
using System.Collections.Generic;
using System.Linq;
using Comms;
using KAV;
using Solrenor.UnitWindow;

namespace Solrenor.Config
{
    /// <summary>
    /// This formatter will subtract many object values for a peer.
    /// </summary>
    class ConfigObjectSubtractFormatter : ConfigObjectFormatter
    {
        // these values are for a peer object
        private String[] objects_;
        private String PrintUnit_;
        private String FormattUnit_;
        private Dictionary<uint, String> enumeration_ = new Dictionary<uint, String>();

        /// <summary>
        /// Constructor.. converts a namepattern into a UserNameFormat object
        /// :string:string:string
        /// </summary>
        /// <param name="namePattern">the name start and end</param>
        /// <param name="valueObjects">the last part of the valueObjects to be subtracted</param>
        public ConfigObjectSubtractFormatter(string namePattern, params string[] valueObjects)
          : base(namePattern.Split(';').First(), null, null)
        {
            // The first object is the minuend and every later one is subtracted from it, so the
            // order of the params matters.
            objects_ = valueObjects;
            // The text after the last ';' is the unit; with no ';' in the pattern the whole
            // pattern becomes the unit as well as the name.
            PrintUnit_ = namePattern.Split(';').Last().Trim();
            if (PrintUnit_ != null)
            {
                FormattUnit_ = string.Copy(PrintUnit_);
            }
        }

        /// <summary>
        /// The class instance overrides this to provide the formatting of the value part of
        /// the display.  It is not called if we are using a translation element.
        /// </summary>
        /// <param name="translation">The object metadata for the item being processed</param>
        /// <param name="data">The full NodeList of objects
        /// returned from the device and available.</param>
        /// <param name="key">The key of the value we are computing the decsription for</param>
        /// <param name="processed">Objects processed, out if this object needed the
        /// NodeList to produce its output</param>
        /// <param name="valid">Valid all data needed to process this object was found</param>
        /// <returns></returns>
        public override string describe(ObjectMetadata translation, KavSet data, string key, out string[] processed, out bool valid)
        {
            int value = 0;
            KavElement kv = null;

            valid = true;
            processed = new string[] { key };

            // A missing or invalid first object leaves the start at zero, so the result can come
            // out negative.
            if (data.TryGetValueNP(objects_.First().Trim(), out kv) && kv.IsValid)
            {
                value = kv.Int32;
            }
            for (int inc = 1; inc < objects_.Length; inc++)
            {
                // Missing or invalid objects are skipped rather than marking the result invalid.
                if (data.TryGetValueNP(objects_[inc].Trim(), out kv) && kv.IsValid)
                {
                    value -= kv.Int32;
                }
            }

            string formattedinput = string.Format("{0}", value);
            if(FormattUnit_ != null)
            {
                // unitConversion may rescale the number and replaces the printed unit through
                // PrintUnit_, so the field changes on every call.
                formattedinput = unitConversion(formattedinput, FormattUnit_, out PrintUnit_);
            }
            // Plural "s" is added unless the text is exactly "1"; for example 5 with unit "second"
            // gives "5 seconds", and 1 gives "1 second".
            return string.Format("{0} {1}", formattedinput, (formattedinput != "1" ? PrintUnit_ + "s" : PrintUnit_));
        }
    }
}
