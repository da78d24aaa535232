using System;
using System.Data;
using System.Linq;

using Comms;
using KAV;
using Solrenor.UnitWindow;

namespace Solrenor.Config
{
    /// <summary>
    /// This class overrides ConfigObjectFormatter in order to format PSK values
    /// into a user displayable format.
    /// </summary>
    class ConfigObjectMD5Formatter : ConfigObjectFormatter
    {
        /// <summary>
        /// Constructor .. converts a UserNameFormat object to this class
        /// </summary>
        /// <param name="nameFormat">The nameFormat to be set</param>
        public ConfigObjectMD5Formatter(string nameFormat, string linkedObjects)
          : base(nameFormat, linkedObjects, null)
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

            byte[] PSKByteArray = null;

            KavElement kv;
            // Only a present, valid element is read; otherwise the key falls through to the "No
            // Value" branch.
            if (data.TryGetValueNP(key, out kv) && (kv != null) && kv.IsValid)
            {
                PSKByteArray = kv.ByteArray;
            }

            if(PSKByteArray != null && PSKByteArray.Length > 0)
            {

                System.Text.UTF8Encoding encoding = new System.Text.UTF8Encoding();
                Char[] PSKCharArray = encoding.GetChars(PSKByteArray);
    

                // A single control character makes the whole key print as dash-separated hex
                // bytes, for example "41-0A-42".
                foreach (Char c in PSKCharArray)
                {
                    //It there is a bad character anywhere in the string,
                    //Print it out in hex value. (Error)
                    if (Char.IsControl(c))
                    {
                        return BitConverter.ToString(PSKByteArray);
                    }
                }

                //Nothing bad found, so pass as a string.
                return new string(PSKCharArray);
            }
            else
            {
                // No key found: the result is invalid, and the key plus each linked object,
                // renamed with the same index as the key, are all marked processed.
                valid = false;
                if(linkedObjects_ !=  null)
                {
                    ObjectName obj = new ObjectName(key);
                    processed = new string[1 + linkedObjects_.Length];
                    processed[0] = key;
                    for (int inc = 0; inc < linkedObjects_.Length; inc++)
                    {
                        obj.NameOnly = linkedObjects_[inc];
                        processed[inc + 1] = obj.Full;
                    }

                }


            }
            return "No Value";
        }

    }
}
