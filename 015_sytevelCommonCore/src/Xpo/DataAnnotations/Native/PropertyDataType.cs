/*
 * Lists ten kinds of property data; the values are implicit, so Custom is 0 and Time is 9.
 */
namespace sytevel.Common.Core.Xpo.DataAnnotations.Native
{
    public enum PropertyDataType
    {
        Custom,

        Currency,

        Password,

        MultilineText,

        PhoneNumber,

        Url,

        ImageUrl,

        DateTime,

        Date,

        Time
    }
}
