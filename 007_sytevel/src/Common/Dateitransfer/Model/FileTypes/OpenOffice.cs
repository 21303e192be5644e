/*
 * Enum values naming OpenOffice document and template file formats.
 */
namespace sytevel.Common.Dateitransfer.Model.FileTypes
{
    public enum OpenOffice
    {
        ODT,
        ODP,
        ODS,
        ODG,
        ODB,
        OTT,
        OTG,
        OTS,
        OTP
    }
}
