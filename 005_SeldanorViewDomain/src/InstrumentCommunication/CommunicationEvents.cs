/*
 * Read-only data for a dose bar change. DoseBarInfo holds the peak, the level and a saturation
 * flag, all set only by its constructor, and DoseBarChangedArgs passes one such snapshot to
 * handlers.
 */
using X2Sdk.Interfaces;

namespace Seldanor.View.Domain.InstrumentCommunication
{
    public class DoseBarInfo
    {
        public float Peak { get; private set; }
        public float Level { get; private set; }
        public bool Saturated { get; private set; }

        public DoseBarInfo(float peak, float level, bool saturated)
        {
            Peak = peak;
            Level = level;
            Saturated = saturated;
        }
    }

    public class DoseBarChangedArgs
    {
        public DoseBarInfo BarInfo { get; private set; }

        public DoseBarChangedArgs(DoseBarInfo barInfo)
        {
            BarInfo = barInfo;
        }
    }
}
