using System;
using System.Collections;
using System.Collections.Generic;

namespace Seldanor.View.Domain.Session
{
    /// <summary>
    /// Class used for metadata
    /// </summary>
    public class Metadata : IEnumerable
    {
        /// <summary>
        /// A list of child metadata
        /// </summary>
        public IList<Metadata> Data { get; set; }

        /// <summary>
        /// Metadata name
        /// </summary>
        public string Name { get; set; }
        
        /// <summary>
        /// Metadata text
        /// </summary>
        public string Text { get; set; }
        
        /// <summary>
        /// string containing the tag of the metadata
        /// </summary>
        public string Key { get; set; }

        /// <summary>
        /// Create new instance of Metadata
        /// </summary>
        public Metadata()
        {
            Data = new List<Metadata>();
        }

        /// <summary>
        /// Equality method which compared against different instances of Metadata
        /// </summary>
        /// <param name="obj">the potential new instance to compare with that not nessesarily is an Metadata</param>
        public override bool Equals(object obj)
        {
            // Only another Metadata instance can compare equal; null and other types give false.
            var metadata = obj as Metadata;
            if (metadata == null)
            {
                return false;
            }

            return MetadataEquals(metadata, this); 
        }

        /// <summary>
        /// Hash function implementation
        /// </summary>
        public override int GetHashCode()
        {
            // Throws if Name, Text or Key is null, even though the equality check allows a null
            // Key.
            return Name.GetHashCode() ^ Text.GetHashCode() ^ Key.GetHashCode();
        }

        private static bool MetadataEquals(Metadata metadata, Metadata thisMetadata)
        {
            // Child counts are checked first so that the indexed child comparison below stays in
            // range.
            if (metadata.Data.Count != thisMetadata.Data.Count)
            {
                return false;
            }

            // When the compared Key is null, names, texts and children are not compared at all, so
            // two such items with equal child counts are equal.
            if (metadata.Key == null)
            {
                return thisMetadata.Key == null;
            }

            if (!metadata.Name.Equals(thisMetadata.Name) ||
                !metadata.Text.Equals(thisMetadata.Text) ||
                !metadata.Key.Equals(thisMetadata.Key))
            {
                return false;
            }

            //Compare child objects
            for (var i = 0; i < metadata.Data.Count; i++)
            {
                // Children are compared by position, so the same children in a different order are
                // not equal.
                var success = MetadataEquals(metadata.Data[i], thisMetadata.Data[i]);
                if (!success)
                {
                    return false;
                }
            }
            
            return true;
        }

        /// <summary>
        /// Returns a string with the metadata name and text
        /// </summary>
        public string NameWithText { get { return string.Format("{0} {1}", Name, Text); } }
        #region IEnumerable Members

        /// <summary>
        /// Enumerating a Metadata yields its direct children only, not the whole tree.
        /// </summary>
        public IEnumerator<Metadata> GetEnumerator()
        {
            return Data.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        #endregion
    }
}
