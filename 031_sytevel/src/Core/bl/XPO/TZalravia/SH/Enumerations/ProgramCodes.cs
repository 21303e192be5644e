/*
 * Numeric program codes without attributes; each value is set explicitly, and the values are not
 * in declaration order.
 */
namespace sytevel.Core.bl.XPO.TZalravia.SH.Enumerations
{
    public enum ProgramCodes
    {
        WithOrWithoutInvoiceCase = 710,
        Menu = 700,
        MasterData = 780,
        Reorg = 750,

        System_Reorg = 760,
    }
}
