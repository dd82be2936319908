/*
 * Compares two lists for equality in two ways: ContainsEqualObjects treats them as sets, and
 * ListsEqual treats them as ordered sequences. Both use the element type's default equality, count
 * two null lists as equal and count a single null list as unequal.
 */
namespace Seldanor.View.Domain.Utilities
{
    using System.Collections.Generic;
    using System.Linq;

    public class ListComparer<T>
    {
        public static bool ContainsEqualObjects(List<T> list1, List<T> list2)
        {
            if (list1 == null)
            {
                return list2 == null;
            }

            if (list2 == null)
            {
                return false;
            }

            // Except works on distinct values, so duplicates and order are ignored: [1, 1, 2] and
            // [2, 1] count as equal here.
            var nonSharedElementsInList1 = list1.Except(list2).ToList();
            var nonSharedElementsInList2 = list2.Except(list1).ToList();

            return !nonSharedElementsInList1.Any() && !nonSharedElementsInList2.Any();
        }

        public static bool ListsEqual(List<T> list1, List<T> list2)
        {
            if (list1 == null && list2 == null)
            {
                return true;
            }

            if (list1 == null)
            {
                return false;
            }

            if (list2 == null)
            {
                return false;
            }

            if (list1.Count != list2.Count)
            {
                return false;
            }

            return list1.SequenceEqual(list2);
        }
    }
}
