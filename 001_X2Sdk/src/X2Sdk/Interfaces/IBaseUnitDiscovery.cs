using System;
using System.Collections.ObjectModel;

namespace X2Sdk.Interfaces
{
    public interface IBaseUnitDiscovery
    {
        /// <summary>
        /// Returns true if the discovery is ongoing.
        /// </summary>
        bool IsSearching { get; }

        /// <summary>
        /// Type of the objects reported in the discovery events.
        /// </summary>
        Type DiscoveredBaseUnitType { get; }

        /// <summary>
        /// Start the BU search.
        /// </summary>
        /// <param name="duration">The amount of time in seconds to look for a base unit.
        /// By default, it will search indefinitely.</param>
        void StartSearch(int duration = -1);

        /// <summary>
        /// Cancel the search even if the duration hasn't elapsed. 
        /// </summary>
        void CancelSearch();

        /// <summary>
        /// Name matches IDiscoveredBaseUnit.Name.
        /// </summary>
        void ForgetBaseUnit(string name);

        /// <summary>
        /// Carries a read-only snapshot of units found, which callers cannot modify.
        /// </summary>
        event EventHandler<ReadOnlyCollection<IDiscoveredBaseUnit>> BaseUnitsDiscovered;

        event EventHandler<ReadOnlyCollection<IDiscoveredBaseUnit>> SearchFinished;
    }

    public interface IDiscoveredBaseUnit
    {
        string Name { get; }
    }

    /// <summary>
    /// Raised for files the unit sends without a request, with the whole file content.
    /// </summary>
    public delegate void FileReceivedEventHandler(string fileName, byte[] fileData);

    /// <summary>
    /// Progress is reported as a current value out of a maximum, not as a percentage.
    /// </summary>
    public delegate void FileProgressEventHandler(
        string fileName, int currentProgress, int maxProgress);
}
