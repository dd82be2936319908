using System.Collections.ObjectModel;
using System.Linq;

namespace X2Sdk.Models
{
    /// <summary>
    /// Contains meta-information about a <see cref="X2Device"/> instance, i.e. identification information and firmware versions.
    /// </summary>
    public class MetaInfo
    {
        /// <summary>
        /// Gets a collection of <see cref="Identity" /> instances.
        /// </summary>
        public ReadOnlyCollection<Identity> Identities { get; private set; }

        /// <summary>
        /// Gets a collection of <see cref="Apk" /> instances.
        /// </summary>
        public ReadOnlyCollection<Apk> Apks { get; private set; }

        /// <summary>
        /// Gets a collection of <see cref="Firmware" /> instances.
        /// </summary>
        public ReadOnlyCollection<Firmware> Firmwares { get; private set; }

        /// <summary>
        /// Initializes a new instance. The new instance contains meta-information about a device including identification information and firmware versions.
        /// </summary>
        /// <param name="identities">Identification information.</param>
        /// <param name="apks">Apk metainformation.</param>
        /// <param name="firmwares">Firmware versions.</param>
        /// <exception cref="System.ArgumentNullException">Parameter <paramref name="identities"/> is null or parameter <paramref name="identities"/> contains null <paramref name="apks"/> is null or parameter <paramref name="apks"/> contains null or parameter <paramref name="firmwares"/> is null or parameter <paramref name="firmwares"/> contains null.</exception>.
        internal MetaInfo(Collection<Identity> identities, Collection<Apk> apks, Collection<Firmware> firmwares)
        {
            // Each collection must be non-null and free of null entries, though any of them may be
            // empty.
            if (identities == null || identities.Contains(null)) throw new System.ArgumentNullException("identities");
            if (apks == null || apks.Contains(null)) throw new System.ArgumentNullException("apks");
            if (firmwares == null || firmwares.Contains(null)) throw new System.ArgumentNullException("firmwares");

            // The three wrappers share the caller's collections and do not copy them.
            Identities = new ReadOnlyCollection<Identity>(identities);
            Apks = new ReadOnlyCollection<Apk>(apks);
            Firmwares = new ReadOnlyCollection<Firmware>(firmwares);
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
            MetaInfo other = obj as MetaInfo;
            if (other == null) return false;

            // All three lists must match in the same order, with each element compared by its own
            // Equals.
            var a = Identities.SequenceEqual(other.Identities);
            var b = Apks.SequenceEqual(other.Apks);
            var c = Firmwares.SequenceEqual(other.Firmwares);

            return a && b && c;
        }

        /// <summary>
        /// Computes the hash code for the current instance.
        /// </summary>
        /// <returns>
        /// An integer that is a hash code for the current instance of this object.
        /// </returns>
        public override int GetHashCode()
        {
            // The hash uses only the three counts. Equal instances have equal counts, but many
            // different devices with the same counts share a hash. XOR can also cancel: counts 1,
            // 1, 0 give 0.
            return Identities.Count ^ Apks.Count ^ Firmwares.Count;
        }
    }
}
