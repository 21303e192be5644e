using System;
using System.Globalization;
using System.Linq;
using System.Net.Mail;
using System.Text;
using System.Text.RegularExpressions;

namespace sytevel.Common.Extensions
{
    /// <summary>
    /// Erweiterungsmethoden für Zeichenfolgen.
    /// </summary>
    public static class StringExtensions
    {
        /// <summary>
        /// Liefert die ersten <paramref name="length"/> Zeichen; eine kürzere Zeichenfolge wird
        /// ganz zurückgegeben, null bleibt null.
        /// </summary>
        public static string Left(this string input, int length)
        {
            if (input == null || input.Length <= length)
            {
                return input;
            }

            return input.Substring(0, Math.Max(length, 0));
        }

        /// <summary>
        /// Entfernt alle Leerraumzeichen (Leerzeichen, Tabulatoren, Zeilenumbrüche).
        /// </summary>
        public static string RemoveWhiteSpaces(this string input)
        {
            return input == null ? null : new string(input.Where(c => !char.IsWhiteSpace(c)).ToArray());
        }

        /// <summary>
        /// Entfernt alle Leerzeichen.
        /// </summary>
        public static string RemoveSpaces(this string input)
        {
            return input?.Replace(" ", string.Empty);
        }

        /// <summary>
        /// Prüft, ob die Zeichenfolge nur aus Ziffern besteht (mindestens eine).
        /// </summary>
        public static bool IsNumeric(this string input)
        {
            return !string.IsNullOrEmpty(input) && input.All(c => c >= '0' && c <= '9');
        }

        /// <summary>
        /// Prüft, ob die Zeichenfolge dem regulären Ausdruck entspricht.
        /// </summary>
        public static bool IsValidRegExMatch(this string input, string pattern)
        {
            return input != null && Regex.IsMatch(input, pattern);
        }

        /// <summary>
        /// Prüft eine E-Mail-Adresse (name@domain.tld).
        /// </summary>
        /// <param name="input">E-Mail-Adresse.</param>
        /// <param name="allowEmpty"><c>true</c> eine leere Angabe gilt als gültig.</param>
        /// <param name="throwOnException"><c>true</c> eine ungültige Adresse löst eine <see cref="ArgumentException"/> aus.</param>
        public static bool IsValidEMailAddress(this string input, bool allowEmpty, bool throwOnException)
        {
            if (string.IsNullOrEmpty(input))
            {
                return Check(allowEmpty, throwOnException, "Die E-Mail Adresse ist leer.");
            }

            bool result;
            try
            {
                result = new MailAddress(input).Address == input && Regex.IsMatch(input, @"^[^@\s]+@[^@\s]+\.[^@\s.]{2,}$");
            }
            catch (FormatException)
            {
                result = false;
            }

            return Check(result, throwOnException, $"Die E-Mail Adresse '{input}' ist ungültig.");
        }

        /// <summary>
        /// Prüft ein Institutionskennzeichen: 9 Ziffern, die Prüfziffer (Stelle 9) ist die
        /// Quersummen-Summe der Stellen 3 bis 8, von rechts abwechselnd mit 1 und 2 gewichtet, modulo 10.
        /// </summary>
        public static bool IsValidIK(this string input, bool throwOnException)
        {
            if (input == null || input.Length != 9 || !input.IsNumeric())
            {
                return Check(false, throwOnException, $"Die Eingabezeichenfolge '{input}' ist kein gültiges Institutionskennzeichen.");
            }

            var sum = 0;
            var factor = 1;
            for (var position = 7; position >= 2; position--)
            {
                var product = (input[position] - '0') * factor;
                sum += product / 10 + product % 10;
                factor = factor == 1 ? 2 : 1;
            }

            return Check(input[8] - '0' == sum % 10, throwOnException, $"Das IK '{input}' ist ungültig. (Prüfziffer)");
        }

        /// <summary>
        /// Prüft eine Krankenversichertennummer: ein Großbuchstabe und 9 Ziffern; die Prüfziffer
        /// (Stelle 10) ergibt sich aus der Buchstabenposition (zweistellig) und den Ziffern 1 bis 8,
        /// abwechselnd mit 1 und 2 gewichtet (Produkte über 9 minus 9), modulo 10.
        /// </summary>
        public static bool IsValidVSNR(this string input, bool throwOnException)
        {
            if (input == null || input.Length != 10 || input[0] < 'A' || input[0] > 'Z' || !input.Substring(1).IsNumeric())
            {
                return Check(false, throwOnException, $"Die Krankenversichertennummer '{input}' ist ungültig.");
            }

            var digits = (input[0] - 'A' + 1).ToString("00", CultureInfo.InvariantCulture) + input.Substring(1, 8);
            var sum = 0;
            for (var i = 0; i < digits.Length; i++)
            {
                var product = (digits[i] - '0') * (i % 2 == 0 ? 1 : 2);
                sum += product > 9 ? product - 9 : product;
            }

            return Check(input[9] - '0' == sum % 10, throwOnException, $"Die Krankenversichertennummer '{input}' ist ungültig (Prüfziffer).");
        }

        /// <summary>
        /// Prüft eine Mandantennummer: genau 5 Ziffern.
        /// </summary>
        public static bool IsValidMandantennummer(this string input, bool throwOnException)
        {
            return Check(input != null && input.Length == 5 && input.IsNumeric(), throwOnException, $"Die Mandantennummer '{input}' ist ungültig.");
        }

        /// <summary>
        /// Wandelt eine Zeichenfolge in einen scheinbaren Guid um (links auf 32 Stellen mit '0' aufgefüllt).
        /// </summary>
        public static Guid ToPseudoGuid(this string input)
        {
            return new Guid(input.PadLeft(32, '0'));
        }

        /// <summary>
        /// Wandelt einen Namen in Konstantenschreibweise um, z.B. InProgress in IN_PROGRESS;
        /// Namen in dieser Schreibweise bleiben unverändert.
        /// </summary>
        public static string ToConstantCase(this string input)
        {
            if (string.IsNullOrEmpty(input))
            {
                return input;
            }

            var builder = new StringBuilder(input.Length + 8);
            for (var i = 0; i < input.Length; i++)
            {
                var c = input[i];
                if (i > 0 && char.IsUpper(c) && input[i - 1] != '_'
                    && (char.IsLower(input[i - 1]) || char.IsDigit(input[i - 1]) || (i + 1 < input.Length && char.IsLower(input[i + 1]) && char.IsUpper(input[i - 1]))))
                {
                    builder.Append('_');
                }

                builder.Append(char.ToUpperInvariant(c));
            }

            return builder.ToString();
        }

        /// <summary>
        /// Wandelt einen Namen in Konstantenschreibweise in PascalCase um, z.B. IN_PROGRESS in
        /// InProgress; Namen ohne Unterstrich in gemischter Schreibweise bleiben unverändert.
        /// </summary>
        public static string ToPascalCase(this string input)
        {
            if (string.IsNullOrEmpty(input) || (input.IndexOf('_') < 0 && input != input.ToUpperInvariant()))
            {
                return input;
            }

            return string.Concat(input.Split(new[] { '_' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(part => char.ToUpperInvariant(part[0]) + part.Substring(1).ToLowerInvariant()));
        }

        /// <summary>
        /// Liefert das Prüfergebnis oder löst bei <paramref name="throwOnException"/> eine Ausnahme aus.
        /// </summary>
        private static bool Check(bool result, bool throwOnException, string message)
        {
            if (!result && throwOnException)
            {
                throw new ArgumentException(message);
            }

            return result;
        }
    }
}
