/*
 * Holds one salary source, InvoiceCases, which is 0 and so is also the default.
 */
namespace sytevel.Core.bl.XPO.TZalravia.CS.Enumerations {
    public enum SalarySource {
        InvoiceCases = 0
    }
}
