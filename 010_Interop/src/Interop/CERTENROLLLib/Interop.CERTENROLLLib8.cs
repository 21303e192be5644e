/*
 * Restrictions for installing a response, as bit flags 0, 1, 2 and 4; the helper passes
 * AllowUntrustedRoot alone.
 */
using System.Runtime.InteropServices;

namespace Interop.CERTENROLLLib
{
    [TypeIdentifier("728AB348-217D-11DA-B2A4-000E7BBB2B09", "Interop.CERTENROLLLib.InstallResponseRestrictionFlags")]
    public enum InstallResponseRestrictionFlags
    {
        AllowNone,
        AllowNoOutstandingRequest,
        AllowUntrustedCertificate,
        AllowUntrustedRoot = 4
    }
}
