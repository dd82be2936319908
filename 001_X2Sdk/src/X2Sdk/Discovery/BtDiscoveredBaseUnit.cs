using X2Sdk.Interfaces;

namespace X2Sdk.Discovery
{
    /// <summary>
    /// Represents a base unit discovered by <see cref="BtBaseUnitDiscovery" />
    /// </summary>
    /// <seealso cref="X2Sdk.Interfaces.IDiscoveredBaseUnit" />
    public class BtDiscoveredBaseUnit : IDiscoveredBaseUnit
    {
        public string Name { get; }

        public string Address { get; }

        internal BtDiscoveredBaseUnit(string name, string address)
        {
            Name = name;
            Address = address;
        }
    }
}
