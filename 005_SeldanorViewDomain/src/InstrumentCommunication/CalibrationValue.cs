/*
 * Plain mutable data holders for a calibration preview. Each value pairs a context and a
 * percentage with scaled and unscaled measurements, and the report wraps the list of values.
 */
using System.Collections.Generic;
using X2Sdk.Discovery;
using Seldanor.View.Domain.Session;

namespace Seldanor.View.Domain.InstrumentCommunication
{
    public class CalibrationValue
    {

        public string Context
        {
            set;
            get;
        }

        public float Percent
        {
            set;
            get;
        }

        public MeasurementValue ScaledValue
        {
            set; get;
        }

        public MeasurementValue UnscaledValue
        {
            set; get;
        }
    }

    public class CalibrationPreviewReport { 

        public List<CalibrationValue> CalibrationValues
        {
            set; get;

        }


        /// <summary>
        /// Stores the given list reference as is, so later changes to that list show through the
        /// report.
        /// </summary>
        public CalibrationPreviewReport (List<CalibrationValue> calibrationValues)
        {
            this.CalibrationValues = calibrationValues;


        }

    
    }
    
}
