namespace sytevel.Common.Extensions
{
    /// <summary>
    /// Fixed-width text fields.
    /// </summary>
    public static class PadStringExtensions
    {
        /// <summary>
        /// Pads the text on the right with blanks to <paramref name="length"/> characters or cuts it
        /// to that length; null counts as empty.
        /// </summary>
        public static string PadRStr(this string input, int length)
        {
            return (input ?? string.Empty).PadRight(length).Substring(0, length);
        }
    }
}
