/*
 * Format and check-digit validation, as string extensions, for three identifiers: a nine-digit
 * institution number, a five-digit registration number and a ten-character insured-person number
 * starting with a letter. Each method first passes null or empty input to ExceptionFactory. It
 * then runs either a branch that reports each failure through ExceptionFactory or a branch that
 * only returns false. The two branches repeat the same checksum loop, so a change to an algorithm
 * must be made in both.
 */
using System;
using sytevel.Common.Extensions;

namespace sytevel.Common.Core.Extensions
{
    public static class ValidationExtensions
    {
        /// <summary>
        /// Prüft ob das angegebene Institutionskennzeichen gültig ist.
        /// </summary>
        /// <param name="input">Institutionskennzeichen.</param>
        /// <returns>True wenn gültig, sonst False</returns>
        public static Boolean IsValidInstitutionNo(this String input, Boolean throwOnException = true)
        {
            // This check runs regardless of throwOnException, so null or empty input goes to
            // ExceptionFactory even in the non-throwing mode.
            ExceptionFactory.ThrowIfArgumentIsNullOrEmpty(input, nameof(input));

            var result = false;

            // throwOnException defaults to true here, unlike in the other two validators.
            if (throwOnException)
            {
                //Die Standardlänge beträgt 9 Ziffern
                ExceptionFactory.ThrowIfArgumentOutOfRange(input.Length != 9, nameof(input));

                //Das IK besteht aus reinen Ziffern
                ExceptionFactory.ThrowIfArgument(!input.IsNumeric(), nameof(input), $"Die Eingabezeichenfolge '{input}' ist kein gültiges Institutionskennzeichen. (Keine Ziffern)");

                // Walks indexes 7 down to 2, so the first two digits and the check digit at index
                // 8 are left out. Weights alternate 1, 2 starting at index 7, and each product
                // contributes its digit sum. For "101234561": 6*1=6, 5*2=10 gives 1, 4*1=4, 3*2=6,
                // 2*1=2 and 1*2=2, so the sum is 21 and the check digit 1 matches.
                var factor = 1;
                var sum = 0;
                for (var iPosition = input.Length - 2; iPosition >= 2; iPosition--) //Wir beginnen eine Stelle von hinten und lassen die Prüfziffer aus
                {
                    if (int.TryParse(input.Substring(iPosition, 1), out var number))
                    {
                        // Turning the product into text and adding its characters gives its digit
                        // sum. Products are at most 18, so a product above 9 contributes 1 plus
                        // its last digit.
                        var stringResult = Convert.ToString(number * factor);
                        var temp = 0;
                        for (var i = 0; i < stringResult.Length; i++)
                        {
                            temp += Convert.ToInt32(stringResult.Substring(i, 1));
                        }

                        sum += temp;
                        if (factor == 1)
                        {
                            factor = 2;
                        }
                        else if (factor == 2)
                        {
                            factor = 1;
                        }
                    }
                    else
                    {
                        ExceptionFactory.ThrowIf(throwOnException, $"Ungültiges Zeichen für die Umwandlung '{input.Substring(iPosition, 1)}'.");
                    }
                }
                // The check digit is the sum modulo 10, compared as text with the character at
                // index 8.
                var checkdigit = sum % 10;
                if (input.Substring(8, 1) != Convert.ToString(checkdigit))
                {
                    ExceptionFactory.ThrowIf(throwOnException, $"Das IK '{input}' ist ungültig. (Prüfziffer)");
                }
                else
                {
                    result = true;
                }
            }
            else
            {
                //Die Standardlänge beträgt 9 Ziffern
                if (input.Length == 9 && input.IsNumeric())
                {
                    var factor = 1;
                    var sum = 0;
                    // Set false when a character does not parse, so the loop stops and the method
                    // returns false without comparing a check digit.
                    var convertSuccessfull = true;
                    for (var iPosition = input.Length - 2; iPosition >= 2; iPosition--) //Wir beginnen eine Stelle von hinten und lassen die Prüfziffer aus
                    {
                        if (int.TryParse(input.Substring(iPosition, 1), out var number))
                        {
                            var stringResult = Convert.ToString(number * factor);
                            var temp = 0;
                            for (var i = 0; i < stringResult.Length; i++)
                            {
                                temp += Convert.ToInt32(stringResult.Substring(i, 1));
                            }

                            sum += temp;
                            if (factor == 1)
                            {
                                factor = 2;
                            }
                            else if (factor == 2)
                            {
                                factor = 1;
                            }
                        }
                        else
                        {
                            convertSuccessfull = false;
                            break;
                        }
                    }

                    if (convertSuccessfull)
                    {
                        var checkdigit = sum % 10;
                        if (input.Substring(8, 1) == Convert.ToString(checkdigit))
                        {
                            result = true;
                        }
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Checks format only: exactly five characters that pass IsNumeric, with no check digit.
        /// With throwOnException, each failed rule goes to ExceptionFactory with the same message,
        /// and result becomes true once both rules pass.
        /// </summary>
        public static Boolean IsValidRegistrationNo(this String registration, Boolean throwOnException = false)
        {
            ExceptionFactory.ThrowIfArgumentIsNullOrEmpty(registration, nameof(registration));

            Boolean result = false;

            if (throwOnException)
            {
                ExceptionFactory.ThrowIfArgument(registration.Length != 5, nameof(registration), $"Die Registriernummer '{registration}' ist ungültig.");
                ExceptionFactory.ThrowIfArgument(!registration.IsNumeric(), nameof(registration), $"Die Registriernummer '{registration}' ist ungültig.");

                result = true;
            }
            else
            {
                if (registration.Length == 5 && registration.IsNumeric())
                    result = true;
            }

            return result;
        }

        /// <summary>
        /// Überprüft, ob die eingegebene Krankenversichersnnummer gültig ist.
        /// </summary>
        /// <param name="kvnr">Krankenversichertennummer.</param>
        /// <param name="throwOnException">Flag, ob bei Fehlern Exceptions geworfen, werden sollen.</param>
        /// <returns>True, bei ordnungsgemäßer KVNR, sonst False.</returns>
        public static Boolean IsValidKVNR(this String kvnr, Boolean throwOnException = false)
        {
            ExceptionFactory.ThrowIfArgumentIsNullOrEmpty(kvnr, nameof(kvnr));

            Boolean result = false;

            if (throwOnException)
            {
                ExceptionFactory.ThrowIfArgumentOutOfRange(kvnr.Length != 10, nameof(kvnr), $"Die Krankenversichertennummer muss 10 stellig sein.");
                // The leading character taken by Left(1) must be an uppercase letter A to Z under
                // ordinal comparison, so a lowercase letter fails.
                ExceptionFactory.ThrowIfArgument(!"ABCDEFGHIJKLMNOPQRSTUVWXYZ".Contains(kvnr.Left(1), StringComparison.Ordinal), nameof(kvnr), $"Eine gültige Krankenversichertennummer muss mit einem Buchstaben beginnen.");
                ExceptionFactory.ThrowIfArgument(!kvnr.Substring(1).IsNumeric(), nameof(kvnr), $"Eine gültige Krankenversichertennummer darf hinter dem ersten Buchstaben nur Ziffern enthalten.");

                // The letter becomes its position 1 to 26, padded to two digits and joined with
                // the eight digits at indexes 1 to 8, giving ten digits to weigh. The digit at
                // index 9 is the check digit.
                var value = "ABCDEFGHIJKLMNOPQRSTUVWXYZ".IndexOf(kvnr.Left(1)) + 1;
                var value2 = value.ToString().PadLeft(2, '0') + kvnr.Substring(1, 8);

                // Weights alternate 1, 2 from the left, and a product above 9 has 9 subtracted,
                // which equals its digit sum. For "A123456780", "0112345678" gives 0, 2, 1, 4, 3,
                // 8, 5, 12-9=3, 7 and 16-9=7, so the sum is 40 and the check digit is 0.
                var factor = 1;
                var checksum = 0;
                for (var i = 0; i < value2.Length; i++)
                {
                    var digit = int.Parse(value2.Substring(i, 1)) * factor;

                    if (digit > 9)
                        digit -= 9;

                    checksum = checksum + digit;

                    if (factor == 1)
                        factor = 2;
                    else
                        factor = 1;
                }
                checksum %= 10;

                // Length, letter and digit rules have already passed at this point, so Parse here
                // gets a digit.
                ExceptionFactory.ThrowIf(int.Parse(kvnr.Substring(9, 1)) != checksum, $"Die Krankenversichertennummer '{kvnr}' ist ungültig (Prüfziffer).");

                result = true;
            }
            else
            {
                // Applies the same rules as the throwing branch, but any failure leaves result
                // false.
                if (kvnr.Length == 10 && "ABCDEFGHIJKLMNOPQRSTUVWXYZ".Contains(kvnr.Left(1)) && kvnr.Substring(1).IsNumeric())
                {
                    var value = "ABCDEFGHIJKLMNOPQRSTUVWXYZ".IndexOf(kvnr.Left(1)) + 1;
                    var value2 = value.ToString().PadLeft(2, '0') + kvnr.Substring(1, 8);

                    var factor = 1;
                    var checksum = 0;
                    for (var i = 0; i < value2.Length; i++)
                    {
                        var digit = int.Parse(value2.Substring(i, 1)) * factor;

                        if (digit > 9)
                            digit -= 9;

                        checksum = checksum + digit;

                        if (factor == 1)
                            factor = 2;
                        else
                            factor = 1;
                    }
                    checksum %= 10;

                    if(int.Parse(kvnr.Substring(9, 1)) == checksum)
                        result = true;
                }
            }

            return result;
        }
    }
}
