namespace R1Sdk.Settings
{
    /// <summary>
    /// One choice of an EnumSetting. Number is the value the device stores for it.
    /// </summary>
    public class EnumData
    {
        public string Key { get; set; }
        public string Name { get; set; }
        internal float Number { get; set; }
    }
}
