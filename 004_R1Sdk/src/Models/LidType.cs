namespace R1Sdk.Models
{
    /// <summary>
    /// Values 0 to 2 have display names; Other stands for any other value. Other is 100, not the
    /// next number in order.
    /// The later names are other names for the same values: NoLid, HStar10 and AirKerma, and the
    /// detector keys the domain uses (None, lead, titanium; Count, H10). A detector key is saved as
    /// ToString() of the value, and the domain compares it with ToString() of these names, so an
    /// R1 key reads back as R1 whichever name ToString() gives.
    /// </summary>
    public enum LidType : byte
    {
        Counter = 0,
        AmbientDoseEquivalent,
        Kerma,
        Other = 100,

        NoLid   = Counter,
        HStar10 = AmbientDoseEquivalent,
        AirKerma = Kerma,

        None = Counter,
        lead = AmbientDoseEquivalent,
        titanium = Kerma,

        Count = Counter,
        H10 = AmbientDoseEquivalent
    }

    public static class LidTypeHelper
    {
        private static readonly string[] visibleLidTypeNames = new[] { "Counter", "Ambient dose equivalent", "Air kerma" };

        public static string GetVisibleLidTypeName(int lidTypeNumber)
        {
            // A negative number throws here, as it passes this check and indexes the array.
            if (lidTypeNumber < visibleLidTypeNames.Length)
            {
                return visibleLidTypeNames[lidTypeNumber];
            }
            else
            {
                return string.Empty;
            }
        }

        public static LidType Byte2LidType(byte lidTypeNumber)
        {
            // Bytes 0 to 2 map directly; anything above gives Other.
            if (lidTypeNumber < visibleLidTypeNames.Length)
            {
                return (LidType)lidTypeNumber;
            }
            else
            {
                return LidType.Other;
            }
        }

        /// <summary>
        /// Matches display names ignoring case, for example "air kerma" gives Kerma; unknown names
        /// give Other.
        /// </summary>
        public static LidType NameToLidType(string lidTypeName)
        {
            for (int i = 0; i < visibleLidTypeNames.Length; i++)
            {
                if (string.Equals(visibleLidTypeNames[i], lidTypeName, System.StringComparison.OrdinalIgnoreCase))
                {
                    return (LidType)i;
                }
            }
            return LidType.Other;
        }
    }
}
