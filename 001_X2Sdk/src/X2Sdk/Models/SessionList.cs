using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace X2Sdk.Models
{
    /// <summary>
    /// Contains identifiers and start dates of a list of <see cref="MeasurementSession"/>.
    /// </summary>
    public class SessionList : ReadOnlyCollection<KeyValuePair<string, DateTime>>
    {
        /// <summary>
        /// Initializes a new instance.
        /// </summary>
        /// <param name="list">The list to wrap.</param>
        internal SessionList(IList<KeyValuePair<string, DateTime>> list) : base(list)
        { }
    }
}
