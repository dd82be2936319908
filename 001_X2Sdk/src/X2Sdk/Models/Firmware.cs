namespace X2Sdk.Models
{
    /// <summary>
    /// Contains data about single firmware component.
    /// </summary>
    /// <remarks>
    /// All units, i.e. A, °C, s, etc. are international and metric units.
    /// </remarks>
    public class Firmware
    {
        /// <summary>
        /// Gets the designation of the firmware component, i.e. firmware for ECG Module.
        /// </summary>
        public string Name { get; private set; }

        /// <summary>
        /// Gets the version number as an integer used by the firmware.
        /// </summary>
        public string VersionCode { get; private set; }

        /// <summary>
        /// Gets the version number as a string.
        /// </summary>
        public string VersionName { get; private set; }

        /// <summary>
        /// Gets the current PC interface generation that the firmware determines. <value>null</value>, is no PC interface version was returned.
        /// </summary>
        public int? PcInterfaceGeneration { get; private set; }

        /// <summary>
        /// Initializes a new instance. The new instance contains meta-information about a firmware component for X² modules.
        /// </summary>
        /// <param name="name">The designation of the firmware component, i. e. firmware for ECG Module.</param>
        /// <param name="versionCode">The version number as an integer used by the firmware.</param>
        /// <param name="versionName">The version number as a string.</param>
        /// <param name="pcInterfaceGeneration">The current PC interface generation that the firmware determines. <value>null</value>, is no PC interface version was returned.</param>
        /// <exception cref="System.ArgumentNullException">Parameter <paramref name="name"/> is null or parameter <paramref name="versionCode"/> is null or parameter <paramref name="versionName"/> is null.</exception>.
        internal Firmware(string name, string versionCode, string versionName, int? pcInterfaceGeneration = null)
        {
            // Each argument is checked before any property is set, so a failing call never leaves
            // a half-built instance. Equals and GetHashCode later call methods on Name and
            // VersionCode without null checks, which is safe only because of these guards.
            if (name == null) throw new System.ArgumentNullException("name");
            if (versionCode == null) throw new System.ArgumentNullException("versionCode");
            if (versionName == null) throw new System.ArgumentNullException("versionName");

            Name = name;
            VersionCode = versionCode;
            VersionName = versionName;
            PcInterfaceGeneration = pcInterfaceGeneration;
        }

        /// <summary>
        /// Compares the current instance with another object of the same type.
        /// </summary>
        /// <param name="obj">The object to compare against the current instance.</param>
        /// <returns>
        /// An integer <c>(</c> <c>true: != 0, false: = 0</c> <c>)</c> that indicates whether the current instance differs or is identical to <paramref name="obj"/>.
        /// </returns>
        public override bool Equals(object obj)
        {
            Firmware other = obj as Firmware;
            if (other == null) return false;

            // Every field takes part in equality, including the optional interface generation. Two
            // components that differ only in that generation compare unequal.
            var a = Name.Equals(other.Name);
            var b = VersionCode.Equals(other.VersionCode);
            var c = VersionName.Equals(other.VersionName);
            // Comparing two int? values is true when both are null and false when only one is
            // null. A component with no reported generation therefore never equals one that
            // reports a generation.
            var d = PcInterfaceGeneration == other.PcInterfaceGeneration;

            return a && b && c && d;
        }

        /// <summary>
        /// Computes the hash code for the current instance.
        /// </summary>
        /// <returns>
        /// An integer that is a hash code for the current instance of this object.
        /// </returns>
        public override int GetHashCode()
        {
            // Only Name and VersionCode feed the hash, which is a subset of the fields Equals
            // compares. Equal instances still get equal hashes, and instances that differ only in
            // VersionName or generation share a bucket.
            return Name.GetHashCode() ^ VersionCode.GetHashCode();
        }
    }
}
