using System.Collections.ObjectModel;
using System.Linq;

namespace Seldanor.View.GUI.Utilities
{
    /// <summary>
    ///     The Observable collection sorting extentions
    /// </summary>
    internal static class ObservableCollectionExtentions
    {
        /// <typeparam name="T">Type contained within the Observable Collection.</typeparam>
        /// <param name="collection">The collection</param>
        public static void Sort<T>(this ObservableCollection<T> collection) where T : System.IComparable
        {
            // Items are moved one by one rather than cleared and re-added, so bound views get Move
            // notifications and keep the same instances. Each IndexOf is a linear scan.
            var sorted = collection.OrderBy(x => x).ToList();
            for (var i = 0; i < sorted.Count(); i++)
                collection.Move(collection.Skip(i).ToList().IndexOf(sorted[i]) + i, i);
        }
    }
}
