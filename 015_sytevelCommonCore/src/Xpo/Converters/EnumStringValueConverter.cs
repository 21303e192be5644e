using System;
using DevExpress.Xpo.Metadata;
using sytevel.Common.Extensions;

namespace sytevel.Common.Core.Xpo.Converters
{
    /// <summary>
    /// Stores an enum member as the code value of its ValueAndCaption attribute (e.g. "01") and
    /// reads it back; an empty or unknown code reads as the enum's zero value.
    /// </summary>
    public class EnumStringValueConverter<TEnum> : ValueConverter where TEnum : struct, IConvertible
    {
        public override Type StorageType
        {
            get { return typeof(string); }
        }

        public override object ConvertToStorageType(object value)
        {
            return value == null ? null : ((TEnum)value).GetEnumValue();
        }

        public override object ConvertFromStorageType(object value)
        {
            return default(TEnum).GetEnumFromValue(value as string, default(TEnum));
        }
    }
}
