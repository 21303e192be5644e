/*
 * Stores a Boolean as "Ja" or "Nein" and reads it back. A null input is first turned into an empty
 * string; that fails the Boolean test, so null and non-Boolean values are both stored as null.
 */
using System;

using DevExpress.Xpo.Metadata;

namespace sytevel.Common.SYREVAN.TZalravia.Scheduler.Converters
{
    public class IsBestaetigtBoolStringValueConverter : ValueConverter
    {
        public override Type StorageType => typeof(string);

        public override object? ConvertToStorageType(Object? value)
        {
            if (value == null)
            {
                value = String.Empty;
            }
            if (value is not Boolean tmpBoolean)
            {
                return null;
            }
            String? result = String.Empty;
            if (tmpBoolean == true)
            {
                result = "Ja";
            }
            else if (tmpBoolean == false)
            {
                result = "Nein";
            }
            return result;
        }

        /// <summary>
        /// Reading returns null only for a null value. "Ja" in any letter case gives true. An empty
        /// string, "Nein", any other text or a non-string value all give false.
        /// </summary>
        public override object? ConvertFromStorageType(Object? value)
        {
            Boolean result = false;
            String tmpString = String.Empty;
            if (value == null)
            {
                return null;
            }
            if (value is String)
            {
                tmpString = (String)value;
                if (String.IsNullOrEmpty(tmpString) || tmpString.Equals("Nein", StringComparison.OrdinalIgnoreCase))
                {
                    result = false;
                }
                else if (tmpString.Equals("Ja", StringComparison.OrdinalIgnoreCase))
                {
                    result = true;
                }
            }
            return result;
        }
    }
}
