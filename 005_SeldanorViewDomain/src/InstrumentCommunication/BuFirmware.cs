/*
 * Holds the identity of a base-unit firmware: its name, version code, version name and an optional
 * PC interface generation. Value equality is defined over all four fields.
 */
using System;

namespace Seldanor.View.Domain.InstrumentCommunication
{
    public class BuFirmware
    {
        public string Name { get; private set; }
        public string VersionCode { get; private set; }
        public string VersionName { get; private set; }
        public int? PcInterfaceGeneration { get; private set; }

        /// <summary>
        /// Only the generation may be null. Rejecting null strings lets Equals and GetHashCode call
        /// methods on them without checks.
        /// </summary>
        public BuFirmware(string name, string versionCode, string versionName, int? pcInterfaceGeneration = null)
        {
            if (name == null)
                throw new ArgumentNullException("name");
            if (versionCode == null)
                throw new ArgumentNullException("versionCode");
            if (versionName == null)
                throw new ArgumentNullException("versionName");

            Name = name;
            VersionCode = versionCode;
            VersionName = versionName;
            PcInterfaceGeneration = pcInterfaceGeneration;
        }

        /// <summary>
        /// True only when all four fields match. Two null generations count as equal; null compared
        /// with 3 does not.
        /// </summary>
        public override bool Equals(object obj)
        {
            BuFirmware buFirmware = obj as BuFirmware;

            if(buFirmware == null)
                return false;

            bool nameEqual = Name.Equals(buFirmware.Name);
            bool versionCodeEqual = VersionCode.Equals(buFirmware.VersionCode);
            bool versionNameEqual = VersionName.Equals(buFirmware.VersionName);
            bool pcInterfaceGenerationEqual = PcInterfaceGeneration == buFirmware.PcInterfaceGeneration;

            return nameEqual & versionCodeEqual & versionNameEqual & pcInterfaceGenerationEqual;
        }

        /// <summary>
        /// Uses only Name and VersionCode. This stays consistent with Equals, because equal
        /// instances always share those two values.
        /// </summary>
        public override int GetHashCode()
        {
            return Name.GetHashCode() ^ VersionCode.GetHashCode();
        }
    }
}
