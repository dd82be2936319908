using System.Collections.Generic;

namespace Seldanor.View.Domain.InstrumentCommunication
{
    /// <summary>
    /// A setting whose Value is chosen from the keyed Entries list.
    /// </summary>
    public class EnumSetting : KeyAndName, ISettingExtension
    {
        public EnumSetting()
        {
            Entries = new List<EnumSettingEntry>();
        }

        public List<EnumSettingEntry> Entries { get; set; }

        public string Value { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the application need to save the setting to the instrument.
        /// </summary>
        public bool SaveRequired { get; set; }
    }
}
