using System;
using Comms;
using KAV;
using Solrenor.UnitWindow;

namespace Solrenor.Config
{
    /// <summary>
    /// this class formats hardware revision number and modstrap setting.
    /// </summary>
    class ConfigObjectHardwareFormatter : ConfigObjectFormatter
    {
        private string combinedNameFormat_;

        public ConfigObjectHardwareFormatter(string nameFormat, string combinedNameFormat)
            : base(nameFormat, null, null)
        {
            combinedNameFormat_ = combinedNameFormat;
        }

        /// <summary>
        /// Both the name and the pattern are the combined format, so revision and modstrap always
        /// appear under one label.
        /// </summary>
        public override string get_name(KavSet data, string key)
        {
            return combinedNameFormat_;
        }

        public override string get_name_pattern()
        {
            return combinedNameFormat_;
        }
        /// <summary>
        /// The class instance overrides this to provide the formatting of the value part
        /// </summary>
        /// <param name="translation">The object metadata for the item being processed</param>
        /// <param name="data">The full NodeList of objects
        /// returned from the device and available.</param>
        /// <param name="key">The key of the value we are computing the decsription for</param>
        /// <param name="processed">Objects processed, out if this object needed the
        /// NodeList to process to produce its output</param>
        /// <param name="valid">Valid all data needed to process this object was found</param>
        /// <returns></returns>
        public override string describe(ObjectMetadata translation, KavSet data, string key, out string[] processed, out bool valid)
        {
            ObjectName obj = new ObjectName(key);

            valid = true;
            // Both objects are marked processed whichever key triggered this, so neither gets a
            // separate row.
            processed = new string[] { "system.hardware.revision", "system.hardware.modstrap" };

            string hardware_version = null;
            string modstrap_setting = null;

            KavElement kv;
            // The IsValid state is not checked here; a present element's String is used as read.
            if (data.TryGetValueNP("system.hardware.revision", out kv))
            {
                hardware_version = kv.String;
            }

            if(data.TryGetValueNP("system.hardware.modstrap", out kv))
            {
                modstrap_setting = kv.String;
            }

            if(hardware_version != null && modstrap_setting != null)
            {
                // Both present gives revision, 'm', then modstrap; for example "3" and "2" give
                // "3m2".
                return String.Format("{0}m{1}",hardware_version, modstrap_setting);
            }
            else if(hardware_version != null)
            {
                return hardware_version;
            }
            else if(modstrap_setting != null)
            {
                return modstrap_setting;
            }
            else
            {
                return null;
            }
        }

    }
}
