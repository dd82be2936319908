using System.Net;
using X2Sdk.Interfaces;

namespace X2Sdk.Discovery
{
    /// <summary>
    /// Represents a base unit discovered by <see cref="HttpBaseUnitDiscovery" />
    /// </summary>
    /// <seealso cref="X2Sdk.Interfaces.IDiscoveredBaseUnit" />
    public class HttpDiscoveredBaseUnit : IDiscoveredBaseUnit
    {
        /// <summary>
        /// This is the name exactly as the unit sent it in its UDP reply.
        /// </summary>
        public string Name { get; }

        public IPAddress Address { get; }

        internal HttpDiscoveredBaseUnit(string name, IPAddress address)
        {
            Name = name;
            Address = address;
        }
    }
}
