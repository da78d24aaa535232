using Comms;
using KAV;
using Solrenor.UnitWindow;

namespace Solrenor.Config
{
    /// <summary>
    /// This class overrides ConfigObjectFormatter in order to format eth.auto_neg & eth.fast & eth.full_duplex values
    /// into a user displayable format.
    /// </summary>
    class ConfigObjectEthernetFormatter : ConfigObjectFormatter
    {
        /// <summary>
        /// Constructor.. converts a UserNameFormat object to this class
        /// </summary>
        /// <param name="nameFormat"></param>
        public ConfigObjectEthernetFormatter(string nameFormat)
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

            //Default setting to everything being enable.
            KavElement kv;
            // Any missing or invalid setting counts as enabled, so an absent auto_neg shows as
            // auto-negotiation on.
            bool Auto_Neg = true;
            bool fast = true;
            bool full_duplex = true;


            if(data.TryGetValueNP("eth.auto_neg", out kv) && (kv != null) && kv.IsValid)
            {
                Auto_Neg = kv.Bool;
            }
            if(data.TryGetValueNP("eth.fast", out kv) && (kv != null) && kv.IsValid)
            {
                fast = kv.Bool;
            }
            if(data.TryGetValueNP("eth.full_duplex", out kv) && (kv != null) && kv.IsValid )
            {
                full_duplex = kv.Bool;
            }

            // With auto-negotiation on, speed and duplex have no meaning, so all three objects are
            // marked processed and only "True" is shown.
            if(Auto_Neg)
            {
                processed = new string[] { "eth.auto_neg", "eth.fast", "eth.full_duplex" };
                return Auto_Neg.ToString();
            }
            else
            {
                // With auto-negotiation off, each object is described on its own row under its own
                // key.
                processed = new string[] { key };
                switch (key)
                {
                    case "eth.auto_neg":
                        return Auto_Neg.ToString();
                    case "eth.fast":
                        return fast.ToString();
                    case "eth.full_duplex":
                        return full_duplex.ToString();
                }
            }

            // Reached only when auto-negotiation is off and the key is not one of the three
            // ethernet objects.
            return "No Value";
        }
    }
}
