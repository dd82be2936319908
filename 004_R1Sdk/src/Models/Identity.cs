namespace R1Sdk.Models
{
    /// <summary>
    /// Device serial number and name.
    /// </summary>
    public class Identity
    {
        public uint SerialNumber { get; }
        public string Name { get; }

        public Identity(uint serialNumber, string name)
        {
            SerialNumber = serialNumber;
            Name = name;
        }
    }
}
