/*
 * Declares the PKCS #7 request interface used for renewals, built from an existing certificate's
 * encoded text.
 */
using System;
using System.Security;
using System.Security.Permissions;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;

namespace Interop.CERTENROLLLib
{
    [Guid("728AB344-217D-11DA-B2A4-000E7BBB2B09")]
    [ComImport]
    [TypeIdentifier]
    public interface IX509CertificateRequestPkcs7 : IX509CertificateRequest
    {
        /// <summary>
        /// Encoding must describe how strCertificate is written, base64 by default; the helper
        /// passes RenewalRequest true with inherit flags, so key, subject and extensions come from
        /// the old certificate.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        [DispId(1610809345)]
        void InitializeFromCertificate([In] X509CertificateEnrollmentContext Context, [In] bool RenewalRequest, [In] [MarshalAs(UnmanagedType.BStr)] string strCertificate, [In] EncodingType Encoding = EncodingType.XCN_CRYPT_STRING_BASE64, [In] X509RequestInheritOptions InheritOptions = X509RequestInheritOptions.InheritDefault);
    }
}
