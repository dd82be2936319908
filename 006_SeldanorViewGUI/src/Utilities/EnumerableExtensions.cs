using System.Collections;

namespace Seldanor.View.GUI.Utilities
{
    public static class EnumerableExtensions
    {
        /// <summary>
        ///     This function gives the count of enumerated objects and also last enumerated object.
        /// </summary>
        /// <param name="array">enumerable collection of objects.</param>
        /// <param name="lastObject">last enumerated object.</param>
        /// <returns>Count of enumerated objects.</returns>
        public static int GetLastObjectAndCount(this IEnumerable array, out object lastObject)
        {
            // For null or empty input, lastObject stays the boxed int 0 rather than null, so check
            // the returned count before using it.
            var count = 0;
            lastObject = 0;
            if (array != null)
            {
                foreach (var a in array)
                {
                    count++;
                    lastObject = a;
                }
            }
            return count;
        }


        /// <summary>
        ///     This function gives count of items in enumerated collection.
        /// </summary>
        /// <param name="array">enumerable collection of objects</param>
        /// <returns>Count of enumerated items.</returns>
        public static int Count(this IEnumerable array)
        {
            // Walks the whole sequence each call. Null counts as 0.
            var count = 0;

            if (array != null)
            {
                foreach (var unused in array)
                {
                    count++;
                }
            }

            return count;
        }


        /// <summary>
        ///     This function gives last enumerated object.
        /// </summary>
        /// <param name="array">enumerable collection of objects.</param>
        /// <returns>Last enumerated object.</returns>
        public static object GetLast(this IEnumerable array)
        {
            // Null or empty input returns the boxed int 0, not null.
            object last = 0;
            if (array != null)
            {
                foreach (var a in array)
                {
                    last = a;
                }
            }

            return last;
        }
    }
}
