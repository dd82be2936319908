using System;

namespace X2Sdk.Models
{
    /// <summary>
    /// Contains a name and some string.
    /// </summary>
    public class NamedString
    {
        /// <summary>
        /// Gets the name of the contained string.
        /// </summary>
        public string Name { get; private set; }

        /// <summary>
        /// Gets the string.
        /// </summary>
        public string Text { get; private set; }

        /// <summary>
        /// Initializes a new instance.
        /// </summary>
        /// <param name="name">Name.</param>
        /// <param name="text">Text.</param>
        /// <exception cref="System.ArgumentNullException">parameter <paramref name="name"/> is null or parameter <paramref name="text"/> is null.</exception>
        internal NamedString(string name, string text)
        {
            // Both strings are required, since Equals and GetHashCode use them directly.
            if (name == null) throw new ArgumentNullException("name");
            if (text == null) throw new ArgumentNullException("text");

            Name = name;
            Text = text;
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
            // The as cast also accepts derived types, so a Metadata can be compared with a plain
            // NamedString here by Name and Text only.
            NamedString other = obj as NamedString;
            if (other == null) return false;

            var a = other.Name == Name;
            var b = other.Text == Text;

            return a && b;
        }

        /// <summary>
        /// Computes the hash code for the current instance.
        /// </summary>
        /// <returns>
        /// An integer that is a hash code for the current instance of this object.
        /// </returns>
        public override int GetHashCode()
        {
            // The hash combines Name and Text with XOR, so a name and text that are the same
            // string give 0.
            return Name.GetHashCode() ^ Text.GetHashCode();
        }
    }
}
