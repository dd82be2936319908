namespace R1Sdk.Settings
{
    /// <summary>
    /// An on/off setting; the device value is 0 for off and 1 for on.
    /// </summary>
    public class BoolSetting : Setting
    {
        internal BoolSetting(ushort id, string key, string name)
        {
            Id = id;
            Key = key;
            Name = name;
        }

        public bool Value
        {
            get => Data != 0;
            set => Data = value ? 1 : 0;
        }
    }
}
