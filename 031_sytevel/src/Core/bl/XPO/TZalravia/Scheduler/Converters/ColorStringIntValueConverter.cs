/*
 * Converts a six-digit hex color key to an int column and back, using the same pair swap and
 * leading 1 as the text-storing variant. The first and third character pairs are swapped, 1 is put
 * in front, and the result is parsed as hex. Loading formats the number as hex, cuts it to six
 * characters and swaps the pairs back. An empty key, a key shorter than six characters, or FFFFFF
 * is stored as 0.
 */
using DevExpress.Xpo;
using DevExpress.Xpo.Metadata;
using sytevel.Common.Extensions;
using System;
using System.Globalization;

namespace sytevel.Core.bl.XPO.TZalravia.Scheduler.Converters
{
    /// <summary>
    /// Damit wird es ermöglicht einen Farbschlüssel im HEX-Format in einem Integer-Wert umzuwandeln.
    /// Beispiel: AABBCC -> 1CCBBAA (Zusätzlich wird die Farbe in die anderen Farbenschema umgewandelt.)
    /// </summary>
    public class ColorStringIntValueConverter : ValueConverter
    {

        public override Type StorageType
        {
            get { return typeof(int); }
        }

        public override object ConvertToStorageType(object value)
        {
            // Null is stored as 0. Other non-string values are stored as null.
            if (value == null) value = string.Empty;
            if (!(value is string)) return null;

            int? result = null;

            var colorKeyAsString = (string)value;
            // Characters after the sixth are ignored. Non-hex input makes the parse throw.
            if ((!string.IsNullOrEmpty(colorKeyAsString)) && (colorKeyAsString.Length >= 6))
            {
                // Der Key wird gedreht
                var BGR_B = colorKeyAsString.Substring(4, 2);
                var BGR_G = colorKeyAsString.Substring(2, 2);
                var BGR_R = colorKeyAsString.Substring(0, 2);

                colorKeyAsString = $"{BGR_B}{BGR_G}{BGR_R}";

                // Example: 0000FF becomes FF0000, and 1FF0000 gives 33488896. Without the 1, a key
                // like FF0000 would parse to 255, whose hex form is too short to load back.
                result = int.Parse($"1{colorKeyAsString}", NumberStyles.HexNumber);
            }
            else
            {
                result = 0;
            }

            // The swap leaves FFFFFF unchanged, so white ends up as 0.
            if (colorKeyAsString == "FFFFFF")
                result = 0;

            return result;
        }

        public override object ConvertFromStorageType(object value)
        {
            int result;
            var storageTypeAsString = string.Empty;

            // Null stays null. A non-int value, zero or a negative number loads as an empty
            // string.
            if (value == null) return null;
            if (value is int)
            {
                result = (int)value;
                if (result > 0)
                {
                    storageTypeAsString = result.ToString("X");
                    if (!string.IsNullOrEmpty(storageTypeAsString) && (storageTypeAsString.Length >= 6))
                    {
                        // Evtl. überschüssige Zeichen rechts abschneiden.
                        storageTypeAsString = storageTypeAsString.Right(6);

                        // Den Key umdrehen
                        var RGB_R = storageTypeAsString.Substring(4, 2);
                        var RGB_G = storageTypeAsString.Substring(2, 2);
                        var RGB_B = storageTypeAsString.Substring(0, 2);


                        // Undoes the pair swap made on save.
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
