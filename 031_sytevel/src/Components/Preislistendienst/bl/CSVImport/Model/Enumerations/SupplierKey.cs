/*
 * Four therapy fields keyed by the fixed numbers 21, 22, 23 and 26, without captions; 0 matches no
 * member.
 */
using sytevel.Common.Attributes;
using sytevel.Common.Data.Abstractions;

namespace sytevel.Components.Preislistendienst.bl.CSVImport.Model.Enumerations
{
    public enum SupplierKey
    {
        Massage = 21,
        Physiotherapie = 22,
        Logopaedie = 23,
        Ergotherapie = 26

    }
}
