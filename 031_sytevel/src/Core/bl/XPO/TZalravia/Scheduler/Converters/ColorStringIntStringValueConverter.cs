/*
 * Converts a six-digit hex color key to a decimal number stored as text, and converts it back on
 * load. On save, the first and third character pairs are swapped, a 1 is put in front, and the
 * result is parsed as hex. On load, the number is formatted as hex, cut to six characters, and the
 * pairs are swapped back. Empty keys, short keys and FFFFFF are all saved as "0".
 */
using DevExpress.Xpo;
using DevExpress.Xpo.Metadata;
using sytevel.Common.Extensions;
using System;

namespace sytevel.Core.bl.XPO.TZalravia.Scheduler.Converters
{
    /// <summary>
    /// Umwandlung der Farbe hin- und hergehen.
    /// Von HEX AABBCC in einen INT-Wert als Text und von diesem zurück in HEX AABBCC.
    /// </summary>
    public class ColorStringIntStringValueConverter : ValueConverter
    {
        public override Type StorageType
        {
            get { return typeof(string); }
        }

        public override object ConvertToStorageType(object value)
        {
            // Null is saved as "0", like an empty key. Any other non-string value yields null.
            if (value == null) value = string.Empty;
            if (!(value is string)) return null;

            int? result = null;

            var colorKeyAsString = (string)value;
            // Only the first six characters are read. Non-hex characters make int.Parse throw.
            if ((!string.IsNullOrEmpty(colorKeyAsString)) && (colorKeyAsString.Length >= 6))
            {
                // Der Key wird gedreht
                var BGR_B = colorKeyAsString.Substring(4, 2);
                var BGR_G = colorKeyAsString.Substring(2, 2);
                var BGR_R = colorKeyAsString.Substring(0, 2);

                colorKeyAsString = $"{BGR_B}{BGR_G}{BGR_R}";

                // Example: AABBCC becomes CCBBAA, and 1CCBBAA parses to 30194602. The leading 1
                // keeps leading zero pairs in the hex form read back.
                result = int.Parse($"1{colorKeyAsString}", System.Globalization.NumberStyles.HexNumber);
            }
            else
            {
                result = 0;
            }

            // This check runs after the swap, which leaves FFFFFF unchanged.
            if (colorKeyAsString == "FFFFFF")
                result = 0;

            return result.ToString();
        }

        public override object ConvertFromStorageType(object value)
        {
             int result;
            var storageTypeAsString = string.Empty;

            // Null stays null. A non-string value, zero or a negative number loads as an empty
            // string.
            if (value == null) return null;

            if (value is string)
            {
                var stSTorage = (string)value;

                if (string.IsNullOrEmpty(stSTorage))
                    result = 0;
                else
                    result = int.Parse(stSTorage);

                if (result > 0)
                {
                    storageTypeAsString = result.ToString("X");
                    // The save path never produces a value that gives fewer than six hex digits
                    // here. Such values load as FFFFFF.
                    if (!string.IsNullOrEmpty(storageTypeAsString) && (storageTypeAsString.Length >= 6))
                    {
                        // Evtl. überschüssige Zeichen rechts abschneiden.
                        storageTypeAsString = storageTypeAsString.Right(6);

                        // Den Key umdrehen
                        var RGB_R = storageTypeAsString.Substring(4, 2);
                        var RGB_G = storageTypeAsString.Substring(2, 2);
                        var RGB_B = storageTypeAsString.Substring(0, 2);


                        storageTypeAsString = $"{RGB_R}{RGB_G}{RGB_B}";
                    }
                    else
                        storageTypeAsString = "FFFFFF";
                }
            }

            return storageTypeAsString;
        }
    }

}
