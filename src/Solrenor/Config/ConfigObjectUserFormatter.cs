using System;
using Comms;
using KAV;
using Solrenor.UnitWindow;

namespace Solrenor.Config
{
    /// <summary>
    /// This class allows formatting of the Unit Window username/group files to
    /// produce a user readable name.
    /// </summary>
    class ConfigObjectUserFormatter : ConfigObjectFormatter
    {

        /// <summary>
        /// Constructor .. converts a UserNameFormat object to this class
        /// </summary>
        /// <param name="nameFormat">The nameFormat to be set</param>
        public ConfigObjectUserFormatter(string nameFormat)
            : base(nameFormat, null, null)
        {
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
        public override string describe(ObjectMetadata translation, KavSet data, string key, out string[] processed, out bool valid )
        {
            valid = true;

            string ret = null;

            // we process this one value
            processed = new string[] { key };

            KavElement kv;

            string group_object_name = "group.name.";

            if (data.TryGetValueNP(key, out kv) && kv.IsValid)
            {
                // The stored group number is zero-based while group names are one-based: a value
                // of 0 looks up "group.name.1".
                group_object_name += (kv.Int32 + 1).ToString();
                if (data.TryGetValueNP(group_object_name, out kv) && kv.IsValid)
                { // we got it .. plug it in
                    ret = kv.String;
                }
            }

            if(ret != null)
            {
                return ret;
            }

            // indicate we cannot find the value this way.
            return String.Format("** Key {0} not found.", key);
        }
    }

}
