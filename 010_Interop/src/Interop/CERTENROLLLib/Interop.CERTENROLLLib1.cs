/*
 * Declares the COM key-usage extension interface; InitializeEncode encodes the given
 * X509KeyUsageFlags, OR-ed together, as the extension's value.
 */
using System;
using System.Security;
using System.Security.Permissions;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;

namespace Interop.CERTENROLLLib
{
    [Guid("728AB30F-217D-11DA-B2A4-000E7BBB2B09")]
    [ComImport]
    [TypeIdentifier]
    public interface IX509ExtensionKeyUsage : IX509Extension
    {
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        [DispId(1610809344)]
        void InitializeEncode([In] X509KeyUsageFlags UsageFlags);
    }
}
