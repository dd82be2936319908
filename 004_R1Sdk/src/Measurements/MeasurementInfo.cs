using System.Collections.Generic;

namespace R1Sdk.Measurements
{
    /// <summary>
    /// The meter's lookup tables: the measurement type and the unit codes in value reports are
    /// indexes into these lists.
    /// </summary>
    internal class MeasurementInfo
    {
        private readonly List<MeasurementTypeInfo> measurementTypes;
        private readonly List<string> unitStrings;

        public MeasurementInfo(List<MeasurementTypeInfo> measurementTypes, List<string> unitStrings)
        {
            this.measurementTypes = measurementTypes;
            this.unitStrings = unitStrings;
        }

        public string GetUnit(byte unitCode)
        {
            return unitStrings[unitCode];
        }

        public MeasurementTypeInfo GetMeasurementType(byte measType)
        {
            return measurementTypes[measType];
        }
    }
}
