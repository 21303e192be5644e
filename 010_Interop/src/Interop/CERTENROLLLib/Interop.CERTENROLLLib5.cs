/*
 * Declares the enrollment interface, which the helper uses in two ways. InitializeFromRequest
 * followed by CreateRequest encodes a built request as text for the CA. Initialize with a context
 * followed by InstallResponse places the CA's issued certificate into that context's store.
 */
using System;
using System.Security;
using System.Security.Permissions;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;

namespace Interop.CERTENROLLLib
{
    [Guid("728AB346-217D-11DA-B2A4-000E7BBB2B09")]
    [ComImport]
    [TypeIdentifier]
    public interface IX509Enrollment
    {
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        [DispId(1610743808)]
        void Initialize([In] X509CertificateEnrollmentContext Context);

        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        [DispId(1610743810)]
        void InitializeFromRequest([In] [MarshalAs(UnmanagedType.Interface)] IX509CertificateRequest pRequest);

        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        [DispId(1610743811)]
        [return: MarshalAs(UnmanagedType.BStr)]
        string CreateRequest([In] EncodingType Encoding = EncodingType.XCN_CRYPT_STRING_BASE64);

        /// <summary>
        /// strPassword may be null, as the helper passes it; Restrictions takes bit flags from
        /// InstallResponseRestrictionFlags.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        [DispId(1610743813)]
        void InstallResponse([In] InstallResponseRestrictionFlags Restrictions, [In] [MarshalAs(UnmanagedType.BStr)] string strResponse, [In] EncodingType Encoding, [In] [MarshalAs(UnmanagedType.BStr)] string strPassword);
    }
}
