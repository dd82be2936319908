using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;

namespace X2Sdk.Models
{
    /// <summary>
    /// Contains a single piece of meta-information. The meta-information can contain child meta-information itself.
    /// </summary>
    public class Metadata : NamedString, IEnumerable<Metadata>
    {
        /// <summary>
        /// Gets the unique key.
        /// </summary>
        public string Key { get; private set; }

        /// <summary>
        /// Gets a collection of child <see cref="Metadata"/> instances.
        /// </summary>
        public ReadOnlyCollection<Metadata> Children { get; private set; }

        /// <summary>
        /// Gets a value indicating whether this instance has child meta-informations.
        /// </summary>
        public bool HasChildren { get { return Children.Count > 0; } }

        /// <summary>
        /// Gets the child <see cref="Metadata" /> with the specified key.
        /// </summary>
        /// <param name="key">The key of the child <see cref="Metadata"/> instance.</param>
        /// <returns>The child meta-information with the specified identifier.</returns>
        public Metadata this[string key]
        {
            // SingleOrDefault throws InvalidOperationException when two children share a key. A
            // missing key returns null.
            get { return Children.SingleOrDefault(t => t.Key == key); }
        }

        /// <summary>
        /// Initializes a new instance. The new instance contains meta-information about a value or sensor setting.
        /// </summary>
        /// <param name="key">The unique key.</param>
        /// <param name="name">A verbose description of the value.</param>
        /// <param name="text">The value of the meta-information.</param>
        internal Metadata(string key, string name, string text) : this(key, name, text, new Collection<Metadata>())
        {

        }

        /// <summary>
        /// Initializes a new instance. The new instance contains meta-information about a value or sensor setting.
        /// </summary>
        /// <param name="key">The unique key.</param>
        /// <param name="name">A verbose description of the value.</param>
        /// <param name="text">The value of the meta-information.</param>
        /// <param name="children">The child meta-information instance.</param>
        /// <exception cref="System.ArgumentNullException">Parameter <paramref name="key"/> is null or parameter <paramref name="children"/> is null or parameter <paramref name="children"/> contains null.</exception>.
        internal Metadata(string key, string name, string text, Collection<Metadata> children) : base(name, text)
        {
            // Name and text are checked by the base constructor, which runs before these checks.
            if (key == null) throw new ArgumentNullException("key");
            if (children == null) throw new ArgumentNullException("children");
            // Null children are rejected because ToString recursion and Equals would dereference
            // them.
            if (children.Contains(null)) throw new ArgumentNullException("children");

            Key = key;
            // The children are wrapped rather than copied. An empty collection makes HasChildren
            // false.
            Children = new ReadOnlyCollection<Metadata>(children);
        }

        /// <summary>
        /// Returns an enumerator that iterates through the child <see cref="Metadata"/> instances.
        /// </summary>
        /// <returns>An <see cref="IEnumerator{T}"/> that can be used to iterate through the child meta-informations.</returns>
        public IEnumerator<Metadata> GetEnumerator()
        {
            return Children.GetEnumerator();
        }

        /// <summary>
        /// Returns an enumerator that iterates through a collection.
        /// </summary>
        /// <returns>An <see cref="IEnumerator" /> that can be used to iterate through the child meta-informations.</returns>
        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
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
            Metadata other = obj as Metadata;
            if (other == null) return false;

            // The base comparison checks Name and Text, and this override adds the key and the
            // whole child tree in order.
            var a = base.Equals(obj);
            var b = Key.Equals(other.Key);
            // SequenceEqual calls Equals on each child, so this comparison recurses through the
            // whole tree.
            var c = Children.SequenceEqual(other.Children);
            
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
            // The hash combines the key with the hash of Name and Text, leaving out the children.
            // Equal nodes still hash alike.
            return Key.GetHashCode() ^ base.GetHashCode();
        }

        public override string ToString()
        {
            var builder = new StringBuilder();

            RecurseMetaBuild(builder, 0, this);

            return builder.ToString();
        }

        private static void RecurseMetaBuild(StringBuilder builder, int depth, Metadata metadata)
        {
            // A node with children gets a leading "+" before its indentation, so parent lines are
            // one character wider than leaf lines at the same depth.
            if (metadata.HasChildren)
                builder.Append("+");

            // Each level adds two spaces. For example, a leaf at depth 2 starts with four spaces.
            for (int i = 0; i < depth; ++i)
            {
                builder.Append("  ");
            }

            // Each node becomes one line of the form "key: name: text" ending in "\n". Children
            // follow depth-first in stored order.
            builder.Append(string.Format("{0}: {1}: {2}\n", metadata.Key, metadata.Name, metadata.Text));

            foreach (var child in metadata)
            {
                RecurseMetaBuild(builder, depth + 1, child);
            }

        }
    }
}
