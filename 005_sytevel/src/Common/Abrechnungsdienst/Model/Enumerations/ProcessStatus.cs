/*
 * Declares int-backed process states numbered 1 to 7, plus 99 set apart from that sequence.
 */
namespace sytevel.Common.Abrechnungsdienst.Model.Enumerations
{
    public enum ProcessStatus : int
    {
        New = 1,
        Validated = 2,
        InvoiceGenerated = 3,
        InvoicePrinted = 4,
        Factoring = 5,
        Billed = 6,
        ImagedImported = 7,
        Nullified = 99,
    };
}
