namespace X2Sdk.Models
{
    /// <summary>
    /// Represents the identification information of a sensor module.
    /// </summary>
    /// <remarks>
    /// All units, i.e. A, °C, s, etc. are international and metric units.
    /// </remarks>
    public class Identity
    {
        /// <summary>
        /// Gets the name of the module or sensor, i.e. "ECG Module".
        /// </summary>
        public string Name { get; private set; }

        /// <summary>
        /// Gets the article number of the module, i.e. "BF-1004".
        /// </summary>
        public string ArticleNumber { get; private set; }

        /// <summary>
        /// Gets the serial number of the module, i.e. "10020001".
        /// </summary>
        public string SerialNumber { get; private set; }

        /// <summary>
        /// Gets the device-specific unique id.
        /// </summary>
        public string UniqueId { get; private set; }

        /// <summary>
        /// Initializes a new instance. The new instance contains identification information as returned by a sensor module.
        /// </summary>
        /// <param name="name">The name of the module or sensor, i. e. "ECG Module".</param>
        /// <param name="articleNumber">The article number of the module, i. e. "BF-1004".</param>
        /// <param name="serialNumber">The serial number of the module, i. e. "10020001".</param>
        /// <param name="uniqueId">The device-specific unique id.</param>
        /// <exception cref="System.ArgumentNullException">Parameter <paramref name="name"/> is null or parameter <paramref name="articleNumber"/> is null or parameter <paramref name="serialNumber"/> is null or parameter <paramref name="uniqueId"/> is null.</exception>.
        internal Identity(string name, string articleNumber, string serialNumber, string uniqueId)
        {
            // Every identification field must be non-null, because Equals and GetHashCode
            // dereference them without checks.
            if (name == null) throw new System.ArgumentNullException("name");
            if (articleNumber == null) throw new System.ArgumentNullException("articleNumber");
            if (serialNumber == null) throw new System.ArgumentNullException("serialNumber");
            if (uniqueId == null) throw new System.ArgumentNullException("uniqueId");

            Name = name;
            ArticleNumber = articleNumber;
            SerialNumber = serialNumber;
            UniqueId = uniqueId;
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
            Identity other = obj as Identity;
            if (other == null) return false;

            // All four fields must match for equality. Two modules with the same UniqueId but a
            // different name or article number are not equal.
            var a = Name.Equals(other.Name);
            var b = ArticleNumber.Equals(other.ArticleNumber);
            var c = SerialNumber.Equals(other.SerialNumber);
            var d = UniqueId.Equals(other.UniqueId);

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
            // The hash uses only UniqueId, a field Equals also requires to match. Equal identities
            // therefore always hash alike.
            return UniqueId.GetHashCode();
        }
    }
}
