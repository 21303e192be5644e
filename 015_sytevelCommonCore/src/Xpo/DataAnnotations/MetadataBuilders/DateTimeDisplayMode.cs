/*
 * Three explicit values, 0 to 2, select date, time or combined date and time display.
 */
namespace sytevel.Common.Core.Xpo.DataAnnotations.MetadataBuilders
{
    public enum DateTimeDisplayMode
    {
        Date = 0,

        Time = 1,

        DateTime = 2
    }
}
