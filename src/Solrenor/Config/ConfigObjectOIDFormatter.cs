using System;
using Comms;
using KAV;
using Solrenor.UnitWindow;

namespace Solrenor.Config
{
    /// <summary>
    /// This class overrides ConfigObjectFormatter in order to format oid values
    /// into a user displayable format.
    /// </summary>
    class ConfigObjectOIDFormatter : ConfigObjectFormatter
    {

        /// <summary>
        /// Constructor.. converts a UserNameFormat object to this class
        /// </summary>
        /// <param name="nameFormat"></param>
        public ConfigObjectOIDFormatter(string nameFormat)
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
        public override string describe(ObjectMetadata translation, KavSet data, string key, out string[] processed, out bool valid)
        {

            valid = true;
            processed = new string[] { key };

            string[] oids = null;
            KavElement kv;

            if (data.TryGetValueNP(key, out kv) && (kv != null) && kv.IsValid)
            {
                oids = kv.String.Split('.');
            }

            // Only the tenth and eleventh parts of the dotted value are examined; values with
            // fewer than ten parts show "None".
            if (oids != null && oids.Length >= 10)
            {
                //Last four for defining auth & encrypt values.
                switch(oids[8])
                {
                    case "1":
                        switch (oids[9])
                        {
                            case "2":
                                return "MD5";
                            case "3":
                                return "SHA1";
                            default:
                                return "None";
                        }
                    default:
                        switch (oids[9])
                        {
                            case "2":
                                return "DES";
                            case "4":
                                return "AES";
                            default:
                                return "None";
                        }
                }
            }
            

            return "None";

        }

    }
}
