/*
 * Replaces every occurrence of a substring under a caller-chosen StringComparison, using a loop
 * that searches, removes and inserts.
 */
using System;

namespace sytevel.Common.Logging.Extensions
{
    public static class StringExtensions
    {
        public static string Replace(this string input, string oldValue, string newValue, StringComparison comparisonType)
        {
            // Null or empty input or oldValue, and null newValue, all throw, so the length check below
            // never returns early.
            if (string.IsNullOrEmpty(input))
            {
                throw new ArgumentNullException(nameof(input));
            }

            if (string.IsNullOrEmpty(oldValue))
            {
                throw new ArgumentNullException(nameof(oldValue));
            }

            if (newValue == null)
            {
                throw new ArgumentNullException(nameof(newValue));
            }

            if (input.Length == 0 || oldValue.Length == 0)
            {
                return input;
            }

            // Each new search starts just past the inserted text, so a newValue that contains
            // oldValue is not matched again. For example, replacing "a" with "aa" in "aba" finds 0
            // and gives "aaba", then searches from 2, finds 3 and gives "aabaa", then searches
            // from 5 and stops.
            for (int index = input.IndexOf(oldValue, comparisonType); index >= 0; index = input.IndexOf(oldValue, index + newValue.Length, comparisonType))
            {
                input = input.Remove(index, oldValue.Length);
                input = input.Insert(index, newValue);
            }

            return input;
        }
    }
}
