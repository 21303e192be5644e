using System;
using System.Linq;

namespace sytevel.Common.Extensions
{
    /// <summary>
    /// Checks of the two key forms entities carry: a GUID, or a UOID issued from the licence table.
    /// </summary>
    public static class IdentityStringExtensions
    {
        /// <summary>
        /// Length of a UOID: site code (4), station code (2) and counter (6), all hex digits,
        /// e.g. "12340A00001A".
        /// </summary>
        private const int UOID_LENGTH = 12;

        /// <summary>
        /// Prüft, ob die Zeichenfolge eine GUID in einem der üblichen Formate ist.
        /// </summary>
        public static bool IsGuid(this string value)
        {
            return Guid.TryParse(value, out _);
        }

        /// <summary>
        /// Prüft, ob die Zeichenfolge eine UOID ist (12 Hex-Ziffern). A GUID, also one without dashes,
        /// is no UOID.
        /// </summary>
        public static bool IsUOID(this string value)
        {
            return value != null && value.Length == UOID_LENGTH && value.All(Uri.IsHexDigit);
        }
    }
}
