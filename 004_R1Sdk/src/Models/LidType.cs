namespace R1Sdk.Models
{
    /// <summary>
    /// Values 0 to 2 have display names; Other stands for any other value.
    /// </summary>
    public enum LidType : byte
    {
        Counter = 0,
        AmbientDoseEquivalent,
        Kerma,
        Other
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
