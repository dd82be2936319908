/*
 * Joins two strings with a separator and counts how often a substring occurs.
 */
using System;

namespace Seldanor.View.Utils
{
    public static class StringExtensions
    {
        public static string ConcatStringsWithSeparator(this string thisString, string addString, string separator)
        {
            // If either side is null or empty, the other is returned unchanged, so no stray
            // separator appears.
            if (string.IsNullOrEmpty(thisString))
                return addString;
            if (string.IsNullOrEmpty(addString))
                return thisString;

            return string.Format("{0}{1}{2}", thisString, separator ?? string.Empty, addString);
        }
        public static int NrOfOccurencesOf(this string thisString, string searchString)
        {
            if (string.IsNullOrEmpty(thisString))
                return 0;
            if (string.IsNullOrEmpty(searchString))
                return 0;
            if (thisString.Length < searchString.Length)
                return 0;

            var patternSize = searchString.Length;
            // Removing every match shortens the text by the match count times the pattern length.
            // For example, "abab" with "ab" leaves "", so (4-0)/2 = 2.
            return (thisString.Length - thisString.Replace(searchString, "").Length) / patternSize;
        }
    }
}
