namespace R1Sdk.Measurements
{
    /// <summary>
    /// One kind of value the meter measures, as listed in info/meastypes.json.
    /// </summary>
    internal class MeasurementTypeInfo
    {
        public MeasurementTypeInfo(string key, string name)
        {
            Key = key;
            Name = name;
        }

        public string Key { get; }
        public string Name { get; }
    }
}
