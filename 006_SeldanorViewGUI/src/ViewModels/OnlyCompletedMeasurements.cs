/*
 * Filters a measurement sequence lazily with LINQ down to the measurements whose Type is
 * Completed.
 */
namespace Seldanor.View.GUI.ViewModels
{
    using System.Collections.Generic;
    using System.Linq;
    using Seldanor.View.Domain.Session;

    public static class OnlyCompletedMeasurements
    {
        public static IEnumerable<IMeasurement> GetOnlyCompletedMeasurements(IEnumerable<IMeasurement> measurements)
        {
            return measurements.Where(it => it.Type == Seldanor.View.Domain.Session.MeasurementType.Completed);
        }
    }
}
