using Comms;
using KAV;
using Solrenor.UnitWindow;

namespace Solrenor.Config
{
    /// <summary>
    /// This routine ignores the passed object, the valid flag is forced to true. this
    /// is intended to allow information on a part to propogate.
    /// </summary>
    class ConfigObjectIgnoreFormatter : ConfigObjectFormatter
    {
        /// <summary>
        /// Constructor.. converts a UserNameFormat object to this class
        /// </summary>
        /// <param name="nameFormat"></param>
        public ConfigObjectIgnoreFormatter(string nameFormat)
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
            // Reports the key as processed and valid with no text, so the object is consumed
            // without a row of its own.
            processed = new string[] { key };
            valid = true;
            return null;
            
        }

    }
}
