using System;

namespace sytevel.Common.Extensions
{
    /// <summary>
    /// Text helpers the practice database uses for keys and names.
    /// </summary>
    public static class TextExtensions
    {
        /// <summary>
        /// The last <paramref name="length"/> characters; a shorter text is returned whole, null stays null.
        /// </summary>
        public static string Right(this string input, int length)
        {
            if (input == null || input.Length <= length)
            {
                return input;
            }

            return input.Substring(input.Length - Math.Max(length, 0));
        }

        /// <summary>
        /// The text in the form in which two texts are compared: without white space, and in upper
        /// case for the comparisons that ignore case ("Muster Anna" and "MusterAnna" are equal).
        /// </summary>
        public static string Normalize(this string input, StringComparison comparisonType)
        {
            string text = input.RemoveWhiteSpaces();
            switch (comparisonType)
            {
                case StringComparison.CurrentCultureIgnoreCase:
                    return text?.ToUpper();
                case StringComparison.InvariantCultureIgnoreCase:
                case StringComparison.OrdinalIgnoreCase:
                    return text?.ToUpperInvariant();
                default:
                    return text;
            }
        }
    }
}
