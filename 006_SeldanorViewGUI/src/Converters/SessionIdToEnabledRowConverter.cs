using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using Seldanor.View.Domain.Session;

namespace Seldanor.View.GUI.Converters
{
    /// <summary>
    /// IMultiValueConverter that checks if a SessionID matches the MeasurementContext's SessionID of a MeasurementIdentifier. If it does and the number of measurements with 
    /// imported type for this session are equal to the total number of measurements for this session, returns false, otherwise return true. 
    /// </summary>
    public sealed class SessionIdToEnabledRowConverter : IMultiValueConverter
    {
        /// <summary>
        /// Determine if a gridrow for a session should be enabled or disabled. Returns false if all the measurements for a session that has been imported already has been imported
        /// Returns true if one or more of the measurements has not been imported and gridrow should be enabled. This converter is use for disabling gridrows whose measurements are all selected and locked in the measurements list.
        /// </summary>
        /// <param name="values">Object array that contains the binding values. Contains the item SessionID od type string, the item SessionController of type ISessionController and the item ImportedMeasurments of type IEnumerable of MeasurementIdentifier</param>        
        /// <param name="targetType">The type of the binding target property.</param>
        /// <param name="parameter">The converter parameter.</param>
        /// <param name="culture">The culture to use in the converter.</param>
        /// <returns>The converted value.</returns>
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // Binding values are expected as session ID, session controller, then imported
            // measurement list. The casts throw if the types differ.
            var sessionId = (string)values[0];
            // While the controller binding is unresolved the row stays disabled.
            if (values[1] == DependencyProperty.UnsetValue)
            {
                return false;
            }
            var sessionController = (ISessionController)values[1];
            var importedMeasurements = (List<MeasurementIdentifier>) values[2];

            // This counts completed (imported) measurements that belong to this session, taken
            // from the controller's session.
            var measurementForCurrentSession = CountImportedMeasurementsOfSession(sessionId, sessionController.Session.Measurements);

            // The row is disabled only when at least one imported measurement exists and the count
            // equals the size of the whole imported list. For example, 3 of 3 disables the row,
            // while 0 of 0 or 2 of 3 keeps it enabled.
            if (measurementForCurrentSession > 0 && measurementForCurrentSession == importedMeasurements.Count)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// The parameter is filtered by type here, so callers may pass every measurement, not only
        /// imported ones.
        /// </summary>
        private static int CountImportedMeasurementsOfSession(string sessionId, IEnumerable<IMeasurement> importedMeasurements)
        {
            return importedMeasurements.Where(m => m.Type == MeasurementType.Completed).Count(m => m.MeasurementContext.SessionId.Equals(sessionId));
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter,
            CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
