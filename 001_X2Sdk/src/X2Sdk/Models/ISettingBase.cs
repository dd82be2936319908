namespace X2Sdk.Models
{
    /// <summary>
    /// Common functions to Setting and Parameter are extracted in this interface so that both can be
    /// used in derived settings.
    /// </summary>
    public interface ISettingBase
    {
        /// <summary>
        /// This key used for the setting is important because two setting with different names can
        /// refer to the same hardware settings. For example, a 45° and a V1 angle are two different settings
        /// but use the same key "ANGLE_ONE".
        /// </summary>
        string Key { get; }

        /// <summary>
        /// Readable name used to identify the entry.
        /// </summary>
        string Name { get; }
    }
}
