using System.Globalization;

namespace sytevel.Common.Extensions
{
    /// <summary>
    /// Erweiterungsmethoden für numerische Werte.
    /// </summary>
    public static class NumericExtensions
    {
        private const string Numbers36 = "0123456789ABCDEFGHIJKLMNOPQRSTUVWXYZ";

        /// <summary>
        /// Maximale Basis (36)
        /// </summary>
        public static int MaxBasis => Numbers36.Length;

        /// <summary>
        /// Wandelt eine Dezimalzahl in eine Zahl mit der Base 36.
        /// </summary>
        /// <param name="dec">Dezimalzahl</param>
        /// <param name="basis">Base</param>
        /// <param name="len">Länge</param>
        /// <returns>Umgewandelte Zahl,</returns>
        public static string DecToStr36(this double dec, int basis, int len)
        {
            var result = string.Empty;
            // Substring throws when basis is above 36 or negative.
            string basissNumbers = Numbers36.Substring(0, basis);
            // Writes exactly len digits from the highest place down, e.g. 35 base 16 len 3 gives
            // "023"; a value too big for len digits makes part exceed the alphabet and Substring
            // throws.
            while ((len = len - 1) >= 0)
            {
                int part = (int)(dec / System.Math.Pow(basis, len));
                dec %= System.Math.Pow(basis, len);
                result += basissNumbers.Substring(part, 1);
            }

            return result;
        }

        /// <summary>
        /// Wandelt eine Dezimalzahl in eine Zahl mit der Base 36.
        /// </summary>
        /// <param name="dec">Dezimalzahl</param>
        /// <param name="basis">Base</param>
        /// <param name="len">Länge</param>
        /// <returns>Umgewandelte Zahl,</returns>
        public static string DecToStr36(this int dec, int basis, int len)
        {
            var result = string.Empty;
            string basissNumbers = Numbers36.Substring(0, basis);
            while ((len = len - 1) >= 0)
            {
                int part = (int)(dec / System.Math.Pow(basis, len));
                // Pow returns double, so the remainder is cast back to int.
                dec = (int)(dec % System.Math.Pow(basis, len));
                result += basissNumbers.Substring(part, 1);
            }

            return result;
        }

        /// <summary>
        /// Wandelt eine Zahl in Base 36 in eine Dezimalzahl um.
        /// </summary>
        /// <param name="str36">Zahl in Base 36.</param>
        /// <param name="basis">Basis.</param>
        /// <returns>Dezimalzahl</returns>
        public static double Str36ToDec(this string str36, int basis)
        {
            if (string.IsNullOrEmpty(str36))
            {
                throw new System.ArgumentNullException(nameof(str36));
            }

            // Characters not in the first basis digits give IndexOf -1 and subtract instead of
            // failing.
            string basisNumbers = Numbers36.Substring(0, basis);

            double dec = 0.0;
            int basispos;
            int len = str36.Length;
            int powerpos = 0;

            str36 = str36.ToUpperInvariant();
            // Digits are read from the right, so the last character has power 0, e.g. "1Z" base 36
            // is 1*36 + 35 = 71.
            while ((len = len - 1) >= 0)
            {
                basispos = basisNumbers.IndexOf(str36.Substring(len, 1), System.StringComparison.OrdinalIgnoreCase);
                dec += System.Math.Pow(basis, powerpos++) * basispos;
            }

            return dec;
        }

        /// <summary>
        /// Konvertiert eine Zahl in eine Zeichenfolge mit einer bestimmten Stelle Länge.
        /// </summary>
        /// <param name="dec">Zahl.</param>
        /// <param name="len">Anzahl der Stellen.</param>
        /// <param name="decimals">Anzahl der Dezimalstellen.</param>
        /// <param name="showdecimalpoint">Schreibe das Dezimal- oder nicht.</param>
        public static string DecToZeroStr(this double dec, int len, int decimals, bool showdecimalpoint)
        {
            var result = string.Empty;
            string template = "{0:";

            // len counts all digits including decimals, e.g. len 6 and decimals 2 build
            // "{0:0000.00}".
            len = len - decimals;

            while ((len = len - 1) >= 0)
            {
                template += "0";
            }

            if (decimals > 0)
            {
                template += ".";
                while ((decimals = decimals - 1) >= 0)
                {
                    template += "0";
                }
            }

            template += "}";

            // The sign is dropped, so -12.5 and 12.5 give the same text; an integer part wider
            // than the template is still written in full.
            result = string.Format(CultureInfo.InvariantCulture, template, System.Math.Abs(dec));

            if (!showdecimalpoint)
            {
                // Without the point, 12.5 with len 6 and decimals 2 becomes "001250".
                result = result.Replace(".", string.Empty);
            }

            return result;
        }

        /// <summary>
        /// Konvertiert eine Zahl in eine Zeichenfolge mit einer bestimmten Stelle Länge.
        /// </summary>
        /// <param name="dec">Zahl.</param>
        /// <param name="len">Anzahl der Stellen.</param>
        /// <param name="decimals">Anzahl der Dezimalstellen.</param>
        public static string DecToZeroStr(this double dec, int len, int decimals)
        {
            return DecToZeroStr(dec, len, decimals, false);
        }

        /// <summary>
        /// Ermittelt, ob der Wert eine Null ist.
        /// </summary>
        /// <param name="value">Der zu prüfende Wert.</param>
        /// <returns>
        /// <c>true</c> Wert Null.<br/>
        /// <c>false</c> sonst.
        /// </returns>
        public static bool IsNull(this decimal value)
        {
            bool result = false;

            // Values below 0.005 in magnitude count as zero, so 0.004 is treated as zero but 0.005
            // is not.
            if (System.Math.Abs(value) < System.Convert.ToDecimal(0.005))
            {
                result = true;
            }

            return result;
        }

        /// <summary>
        /// Ermittelt, ob der Wert eine Null ist.
        /// </summary>
        /// <param name="value">Der zu prüfende Wert.</param>
        /// <returns>
        /// <c>true</c> Wert Null.<br/>
        /// <c>false</c> sonst.
        /// </returns>
        public static bool IsNull(this decimal? value)
        {
            bool result = false;

            if (!value.HasValue)
            {
                // A null value throws rather than counting as zero.
                throw new System.ArgumentNullException(nameof(value));
            }

            if (System.Math.Abs(value.Value) < System.Convert.ToDecimal(0.005))
            {
                result = true;
            }

            return result;
        }

        /// <summary>
        /// Konvertiert eine ganze Zahl in einen scheinbaren Guid.
        /// </summary>
        /// <param name="input">Eingabewert.</param>
        /// <returns>Guid</returns>
        public static System.Guid ToPseudoGuid(this int input)
        {
            // The digits are padded to 32 characters, e.g. 42 becomes 000…0042; a negative number
            // puts a '-' in the text and Guid parsing throws.
            return new System.Guid(input.ToString(CultureInfo.InvariantCulture).PadLeft(32, '0'));
        }

        /// <summary>
        /// Konvertiert eine null fähige ganze Zahl in einen scheinbaren Guid.
        /// </summary>
        /// <param name="input">Eingabewert.</param>
        /// <returns>Guid</returns>
        public static System.Guid ToPseudoGuid(this int? input)
        {
            if (!input.HasValue)
            {
                return System.Guid.Empty;
            }

            return ToPseudoGuid(input.Value);
        }
    }
}
