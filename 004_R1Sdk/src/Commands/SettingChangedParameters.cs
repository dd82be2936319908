/*
 * Reuses the 8-byte setting layout of SetSettingParameters for a setting-changed payload.
 */
using R1Sdk.Settings;

namespace R1Sdk.Commands
{
    internal class SettingChangedParameters : SetSettingParameters
    {
        public SettingChangedParameters(SettingGroup group, ushort id, float data) : base(group, id, data)
        {
        }

        /// <summary>
        /// Creates an empty instance for Deserialize to fill.
        /// </summary>
        public SettingChangedParameters(): base()
        {
        }
    }
}
