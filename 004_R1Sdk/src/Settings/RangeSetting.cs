namespace R1Sdk.Settings
{
    /// <summary>
    /// A number from MinValue to MaxValue in steps of Step, shown with Unit.
    /// </summary>
    public class RangeSetting : Setting
    {
        internal RangeSetting(ushort id, string key, string name, float minValue, float maxValue, float step, string unit)
        {
            Id = id;
            Key = key;
            Name = name;
            MinValue = minValue;
            MaxValue = maxValue;
            Step = step;
            Unit = unit;
        }

        public float MinValue { get; }
        public float MaxValue { get; }
        public float Step { get; }
        public string Unit { get; }

        public float Value
        {
            get => Data;
            set => Data = value;
        }
    }
}
