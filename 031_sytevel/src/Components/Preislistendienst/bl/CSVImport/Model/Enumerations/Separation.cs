/*
 * Nine named options numbered 0 to 8, with Unknown as the default. They have no value or caption
 * attributes, so only the member names identify each option.
 */
namespace sytevel.Components.Preislistendienst.bl.CSVImport.Model.Enumerations
{
    public enum Separation
    {
        Unknown = 0,
        FirstItemWithinOneMonthBefore = 1,
        CreationDateWithinOneMonthBefore = 2,
        CreationDate = 3,
        PriceDate = 4,
        HalftOfItemsAfter = 5,
        LastItem = 6,
        FirstItem = 7,
        ClearingDateMonthAfter = 8,
    }
}
