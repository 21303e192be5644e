/*
 * Product line a licence is issued for; no member has the value 0.
 */
namespace sytevel.Common.Core.CloudService.Enumerations
{
    public enum LicenceType
    {
        SYREVAN = 1,
        XDOC = 2
    }
}
