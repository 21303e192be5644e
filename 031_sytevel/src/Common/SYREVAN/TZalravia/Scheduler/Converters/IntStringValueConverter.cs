/*
 * Stores Int32 values as strings and reads them back. Null stays null. A value that is not an
 * Int32 is stored as an empty string, because Convert.ToString returns empty for the null Int32?.
 * On reading, a string becomes an Int32 only when it is non-empty and IsNumeric accepts it;
 * anything else gives null.
 */
using System;

using DevExpress.Xpo.Metadata;

using sytevel.Common.Extensions;

namespace sytevel.Common.SYREVAN.TZalravia.Scheduler.Converters
{
    public class IntStringValueConverter : ValueConverter
    {
        public override Type StorageType => typeof(string);

        public override object? ConvertToStorageType(object? value)
        {
            Int32? result = null;
            if (value == null)
            {
                return null;
            }
            if (value is Int32 tmpInt)
            {
                result = tmpInt;
            }
            return Convert.ToString(result);
        }

        public override object? ConvertFromStorageType(object? value)
        {
            Int32? result = null;
            String? tmpString = null;
            if (value != null && value is String)
            {
                tmpString = (String)value;
            }
            if (!String.IsNullOrEmpty(tmpString) && tmpString.IsNumeric())
            {
                result = Int32.Parse(tmpString);
            }
            return result;
        }
    }
}
