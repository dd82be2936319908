/*
 * Supplies the identifiers for the R1 device and three display layouts, one per detector type,
 * each pairing a detector key with an ordered list of measurement keys. Each layout property
 * builds its PanelLayout on first read and keeps it in a static field. Later reads return that
 * same instance, so a change made to it by one caller is seen by every other caller.
 */
using R1Sdk.Enums;
using R1Sdk.Models;
using Seldanor.View.Domain.Session;
using System.Collections.Generic;

namespace Seldanor.View.Domain.InstrumentCommunication.R1
{
    public static class R1Constants
    {
        /// <summary>
        /// nameof yields the enum member's name as a compile-time constant, so this key follows any
        /// rename of DeviceType.R1.
        /// </summary>
        public const string R1Key = nameof(DeviceType.R1);
        public const string R1Name = "452";

        public const string GmSensor = "Gm";
        public const string SsSensor = "Ss";

        /// <summary>
        /// Stays null until AirKermaPanelLayout is first read; the null check in the getter makes
        /// creation happen only once.
        /// </summary>
        private static PanelLayout airKermaPanelLayout;
        public static PanelLayout AirKermaPanelLayout
        {
            get
            {
                if (airKermaPanelLayout == null)
                {
                    // All three layouts share one column per row, font scale 10 and R1Name as
                    // their name. They differ only in DetectorKey, which is taken from the LidType
                    // member name, and in the Keys list.
                    airKermaPanelLayout = new PanelLayout
                    {
                        ColumnsPerRow = 1,
                        DetectorKey = LidType.AirKerma.ToString(),
                        FontScale = 10,
                        Keys = new List<string>
                        {
                            "AIR_KERMA_DOSE_RATE",
                            "AIR_KERMA_DOSE",
                            "AIR_KERMA_DOSE_RATE_PEAK",
                            "MEAN_ENERGY"
                        },
                        Name = R1Name
                    };
                }
                return airKermaPanelLayout;
            }
        }

        /// <summary>
        /// Uses the same lazy pattern as airKermaPanelLayout, keyed to LidType.H10.
        /// </summary>
        private static PanelLayout h10PanelLayout;
        public static PanelLayout H10PanelLayout
        {
            get
            {
                if (h10PanelLayout == null)
                {
                    h10PanelLayout = new PanelLayout
                    {
                        ColumnsPerRow = 1,
                        DetectorKey = LidType.H10.ToString(),
                        FontScale = 10,
                        Keys = new List<string>
                        {
                            "H_STAR_10_DOSE_RATE",
                            "H_STAR_10_DOSE",
                            "H_STAR_10_DOSE_RATE_PEAK",
                            "MEAN_ENERGY"
                        },
                        Name = R1Name
                    };
                }
                return h10PanelLayout;
            }
        }

        /// <summary>
        /// Uses the same lazy pattern, keyed to LidType.Count; unlike the other two layouts, its
        /// keys include no dose values.
        /// </summary>
        private static PanelLayout countPanelLayout;
        public static PanelLayout CountPanelLayout
        {
            get
            {
                if (countPanelLayout == null)
                {
                    countPanelLayout = new PanelLayout
                    {
                        ColumnsPerRow = 1,
                        DetectorKey = LidType.Count.ToString(),
                        FontScale = 10,
                        Keys = new List<string>
                        {
                            "COUNT_RATE",
                            "COUNTS",
                            "MEAN_ENERGY",
                            "Dummy"
                        },
                        Name = R1Name
                    };
                }
                return countPanelLayout;
            }
        }
    }
}
