/*
 * Two tax calculation methods without attributes: Default at 0 and Insurance at 1.
 */
namespace sytevel.Core.bl.XPO.TZalravia.IC.Enumerations {

    public enum TaxCalculationMethod {
        Default = 0,
        Insurance = 1
    }
}
