/*
 * Declares the PKCS #10 request interface that CertEnrollHelper.CreateRequest drives. There,
 * InitializeFromPrivateKey runs first, with the user context, a key already created and an empty
 * template name. Subject and HashAlgorithm are set after it and extensions are appended, and then
 * the request is handed to an enrollment object for encoding.
 */
using System;
using System.Security;
using System.Security.Permissions;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;

namespace Interop.CERTENROLLLib
{
    [Guid("728AB342-217D-11DA-B2A4-000E7BBB2B09")]
    [ComImport]
    [TypeIdentifier]
    public interface IX509CertificateRequestPkcs10 : IX509CertificateRequest
    {
        /// <summary>
        /// Getter and setter share one DispId, as COM property accessors do, and the value crosses
        /// as an interface pointer; the helper assigns an object ID resolved from "SHA256".
        /// </summary>
        [DispId(1610743828)]
        CObjectId HashAlgorithm
        {
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
            [DispId(1610743828)]
            [return: MarshalAs(UnmanagedType.Interface)]
            get;
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
            [DispId(1610743828)]
            [param: In]
            [param: MarshalAs(UnmanagedType.Interface)]
            set;
        }

        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        [DispId(1610809345)]
        void InitializeFromPrivateKey([In] X509CertificateEnrollmentContext Context, [In] [MarshalAs(UnmanagedType.Interface)] CX509PrivateKey pPrivateKey, [In] [MarshalAs(UnmanagedType.BStr)] string strTemplateName);

        [DispId(1610809357)]
        CX500DistinguishedName Subject
        {
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
            [DispId(1610809357)]
            [return: MarshalAs(UnmanagedType.Interface)]
            get;
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
            [DispId(1610809357)]
            [param: In]
            [param: MarshalAs(UnmanagedType.Interface)]
            set;
        }

        /// <summary>
        /// Get-only: extensions are added to the returned collection rather than assigned as a new
        /// one.
        /// </summary>
        [DispId(1610809366)]
        CX509Extensions X509Extensions
        {
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
            [DispId(1610809366)]
            [return: MarshalAs(UnmanagedType.Interface)]
            get;
        }
    }
}
