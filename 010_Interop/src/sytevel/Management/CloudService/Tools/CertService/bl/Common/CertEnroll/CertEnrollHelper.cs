/*
 * Drives the Windows CertEnroll and CertCli COM libraries in the current user's context.
 * CreateRequest generates a new key and base64 PKCS #10 request text, and CreateRenewRequest
 * builds a PKCS #7 renewal from a stored certificate. SubmitRequest sends either one to the
 * default CA and returns the CA's request id. GetRequestStatus polls that id, GetResponse fetches
 * the issued certificate chain, and InstallResponse puts it into the user's store. Each method
 * creates its own COM objects by CLSID, so callers carry only strings and the request id between
 * steps.
 */
using System;
using System.Runtime.InteropServices;
using System.Security.Cryptography.X509Certificates;
using sytevel.Config.Common.Zertifikatsdienst;
using sytevel.Management.CloudService.Tools.CertService.bl.Common.Model.Enumerations;

namespace sytevel.Management.CloudService.Tools.CertService.bl.Common.CertEnroll
{
  public static class CertEnrollHelper
  {
    /// <summary>
    /// CC_ selects how GetConfig picks a CA, CR_IN_ and CR_OUT_ are format bits OR-ed into Submit
    /// and GetCertificate, and CR_DISP_ values are disposition codes compared with what Submit and
    /// RetrievePending return.
    /// </summary>
    private const int CC_DEFAULTCONFIG = 0;
    private const int CC_UIPICKCONFIG = 1;
    private const int CR_IN_BASE64 = 1;
    private const int CR_IN_FORMATANY = 0;
    private const int CR_IN_PKCS10 = 256;
    private const int CR_DISP_ISSUED = 3;
    private const int CR_DISP_UNDER_SUBMISSION = 5;
    private const int CR_OUT_BASE64 = 1;
    private const int CR_OUT_CHAIN = 256;

    /// <summary>
    /// Builds base64 renewal request text for the certificate with the given thumbprint in the
    /// current user's personal store, reusing its key pair.
    /// </summary>
    public static string CreateRenewRequest(string certificateThumbPrint)
    {
      var request = string.Empty;

      try
      {
        var store = new X509Store(StoreLocation.CurrentUser);
        store.Open(OpenFlags.ReadOnly);

        // With validOnly true, only certificates that pass validation are returned, so an expired
        // or untrusted match leaves the collection empty and searchResults[0] throws.
        var searchResults = store.Certificates.Find(X509FindType.FindByThumbprint, certificateThumbPrint, true);
        store.Close();
        var certificate = Convert.ToBase64String(searchResults[0].RawData);

        var cert = (Interop.CERTENROLLLib.CX509CertificateRequestPkcs7)Activator.CreateInstance(Marshal.GetTypeFromCLSID(new Guid("884E2044-217D-11DA-B2A4-000E7BBB2B09")));
        // InheritPrivateKey keeps the old key pair, and the other flags carry over the renewal
        // certificate, subject and extensions, so no further properties are set before encoding.
        cert.InitializeFromCertificate(Interop.CERTENROLLLib.X509CertificateEnrollmentContext.ContextUser, true, certificate, Interop.CERTENROLLLib.EncodingType.XCN_CRYPT_STRING_BASE64, Interop.CERTENROLLLib.X509RequestInheritOptions.InheritPrivateKey | Interop.CERTENROLLLib.X509RequestInheritOptions.InheritRenewalCertificateFlag | Interop.CERTENROLLLib.X509RequestInheritOptions.InheritSubjectFlag | Interop.CERTENROLLLib.X509RequestInheritOptions.InheritExtensionsFlag);
        var enroll = (Interop.CERTENROLLLib.IX509Enrollment)Activator.CreateInstance(Marshal.GetTypeFromCLSID(new Guid("884E2046-217D-11DA-B2A4-000E7BBB2B09")));
        enroll.InitializeFromRequest(cert);
        request = enroll.CreateRequest(Interop.CERTENROLLLib.EncodingType.XCN_CRYPT_STRING_BASE64);
      }
      catch (Exception)
      {
        // throw; rethrows with the original stack trace, so callers see the COM exception
        // unchanged; every method here uses the same pattern.
        throw;
      }

      return request;
    }

    /// <summary>
    /// Generates a new 2048-bit key in the current user's key store and returns base64 PKCS #10
    /// request text for distinguishedName, signed with SHA-256 and carrying key-usage and
    /// client-authentication extensions.
    /// </summary>
    public static string CreateRequest(string distinguishedName)
    {
      var request = string.Empty;

      try
      {
        //Create a Cryptographic Service Provider (CSP)
        var objCSP = (Interop.CERTENROLLLib.CCspInformation)Activator.CreateInstance(Marshal.GetTypeFromCLSID(new Guid("884E2007-217D-11DA-B2A4-000E7BBB2B09")));
        // The key is bound to this named CSP; if that provider is not installed,
        // InitializeFromName throws.
        objCSP.InitializeFromName("Microsoft Enhanced Cryptographic Provider v1.0");

        var CSPs = (Interop.CERTENROLLLib.CCspInformations)Activator.CreateInstance(Marshal.GetTypeFromCLSID(new Guid("884E2008-217D-11DA-B2A4-000E7BBB2B09")));
        CSPs.Add(objCSP);

        //Create a new Private Key object for the request.
        var key = (Interop.CERTENROLLLib.CX509PrivateKey)Activator.CreateInstance(Marshal.GetTypeFromCLSID(new Guid("884E200C-217D-11DA-B2A4-000E7BBB2B09")));
        key.Length = 2048;
        key.KeySpec = Interop.CERTENROLLLib.X509KeySpec.XCN_AT_SIGNATURE;
        key.KeyUsage = Interop.CERTENROLLLib.X509PrivateKeyUsageFlags.XCN_NCRYPT_ALLOW_ALL_USAGES;
        key.MachineContext = false;
        key.CspInformations = CSPs;
        // Create generates the key from the properties above, so they must be set first;
        // MachineContext false keeps the key in the user's store, matching ContextUser below.
        key.Create();

        //Create a PKCS #10 certificate request.
        var certRequest = (Interop.CERTENROLLLib.CX509CertificateRequestPkcs10)Activator.CreateInstance(Marshal.GetTypeFromCLSID(new Guid("884E2042-217D-11DA-B2A4-000E7BBB2B09")));

        // Passing the key information and template to make the request
        certRequest.InitializeFromPrivateKey(Interop.CERTENROLLLib.X509CertificateEnrollmentContext.ContextUser, key, "");

        // InitializeFromPrivateKey above got an empty template name, so the subject, hash
        // algorithm and extensions set next are what define the request beyond its key.
        var dn = (Interop.CERTENROLLLib.CX500DistinguishedName)Activator.CreateInstance(Marshal.GetTypeFromCLSID(new Guid("884E2003-217D-11DA-B2A4-000E7BBB2B09")));
        // A name string that Encode cannot parse makes it throw before anything is assigned to the
        // request.
        dn.Encode(distinguishedName, Interop.CERTENROLLLib.X500NameFlags.XCN_CERT_NAME_STR_NONE);
        certRequest.Subject = dn;

        var HashAlgoObj = (Interop.CERTENROLLLib.CObjectId)Activator.CreateInstance(Marshal.GetTypeFromCLSID(new Guid("884E2000-217D-11DA-B2A4-000E7BBB2B09")));
        // Looks up "SHA256" among hash algorithms only and yields its object ID, which sets the
        // hash used to sign the request.
        HashAlgoObj.InitializeFromAlgorithmName(Interop.CERTENROLLLib.ObjectIdGroupId.XCN_CRYPT_HASH_ALG_OID_GROUP_ID, Interop.CERTENROLLLib.ObjectIdPublicKeyFlags.XCN_CRYPT_OID_INFO_PUBKEY_ANY, Interop.CERTENROLLLib.AlgorithmFlags.AlgorithmFlagsNone, "SHA256");
        certRequest.HashAlgorithm = HashAlgoObj;

        //Create key usage extension
        var ExtVal = (Interop.CERTENROLLLib.CX509ExtensionKeyUsage)Activator.CreateInstance(Marshal.GetTypeFromCLSID(new Guid("884E200F-217D-11DA-B2A4-000E7BBB2B09")));
        ExtVal.InitializeEncode(Interop.CERTENROLLLib.X509KeyUsageFlags.XCN_CERT_DIGITAL_SIGNATURE_KEY_USAGE | Interop.CERTENROLLLib.X509KeyUsageFlags.XCN_CERT_KEY_ENCIPHERMENT_KEY_USAGE);
        // The cast to the base extension type is a COM interface query; the extension is appended
        // to the request's existing collection.
        certRequest.X509Extensions.Add((Interop.CERTENROLLLib.CX509Extension)ExtVal);

        //Create enhanced key usage extension
        var objOID = (Interop.CERTENROLLLib.CObjectId)Activator.CreateInstance(Marshal.GetTypeFromCLSID(new Guid("884E2000-217D-11DA-B2A4-000E7BBB2B09")));
        objOID.InitializeFromValue("1.3.6.1.5.5.7.3.2");
        var objOIDs = (Interop.CERTENROLLLib.CObjectIds)Activator.CreateInstance(Marshal.GetTypeFromCLSID(new Guid("884E2001-217D-11DA-B2A4-000E7BBB2B09")));
        objOIDs.Add(objOID);

        var objExtensionEKU = (Interop.CERTENROLLLib.CX509ExtensionEnhancedKeyUsage)Activator.CreateInstance(Marshal.GetTypeFromCLSID(new Guid("884E2010-217D-11DA-B2A4-000E7BBB2B09")));

        objExtensionEKU.InitializeEncode(objOIDs);
        certRequest.X509Extensions.Add((Interop.CERTENROLLLib.CX509Extension)objExtensionEKU);

        //Create an Enrollment Request Object
        var enroll = (Interop.CERTENROLLLib.IX509Enrollment)Activator.CreateInstance(Marshal.GetTypeFromCLSID(new Guid("884E2046-217D-11DA-B2A4-000E7BBB2B09")));
        // The enrollment object wraps the finished PKCS #10 request; CreateRequest then signs it
        // with the new private key and encodes it as base64, while the key remains in the user's
        // key store.
        enroll.InitializeFromRequest(certRequest);

        request = enroll.CreateRequest(Interop.CERTENROLLLib.EncodingType.XCN_CRYPT_STRING_BASE64);
      }
      catch (Exception)
      {
        throw;
      }

      return request;
    }

    /// <summary>
    /// Asks the default CA for requestId's disposition. Issued (3) gives Issued, under submission
    /// (5) gives Pending with dispositionMessage filled, and any other code gives Failed with both
    /// dispositionMessage and lastStatus filled.
    /// </summary>
    public static RequestStatus GetRequestStatus(int requestId, out string dispositionMessage, out string lastStatus)
    {
      var result = RequestStatus.None;

      lastStatus = string.Empty;
      dispositionMessage = string.Empty;

      try
      {
        //Object instantiation using COM-interop
        var certConfig = (CERTCLILib.CCertConfig)Activator.CreateInstance(Marshal.GetTypeFromCLSID(new Guid("372FCE38-4324-11D0-8810-00A0C903B83C")));

        //Object instantiation using COM-interop
        var certRequest = (CERTCLILib.CCertRequest)Activator.CreateInstance(Marshal.GetTypeFromCLSID(new Guid("98AFF3F0-5524-11D0-8812-00A0C903B83C")));

        //Get the config string of the CA
        var strConfig = certConfig.GetConfig(CC_DEFAULTCONFIG);

        var status = 0;

        //Check the status of the request
        status = certRequest.RetrievePending(requestId, strConfig);

        //If the request was not issued ...
        if (status != CR_DISP_ISSUED)
        {
          //... grab the status of the request
          dispositionMessage = certRequest.GetDispositionMessage();

          switch (status)
          {
            case CR_DISP_UNDER_SUBMISSION:
              result = RequestStatus.Pending;
              break;

            default:
              // GetLastStatus returns the request's HRESULT as an int, written here in decimal, so
              // failure codes show as negative numbers.
              lastStatus = certRequest.GetLastStatus().ToString();
              result = RequestStatus.Failed;
              break;
          }
        }
        else result = RequestStatus.Issued;
      }
      catch (Exception)
      {
        throw;
      }

      return result;
    }

    /// <summary>
    /// Sends base64 request text to the default CA with the certificate template named in Settings
    /// and reports the outcome as GetRequestStatus does, plus the request id the CA assigned.
    /// </summary>
    public static RequestStatus SubmitRequest(string request, out int requestId, out string dispositionMessage, out string lastStatus)
    {
      var result = RequestStatus.None;

      lastStatus = string.Empty;
      dispositionMessage = string.Empty;
      requestId = 0;

      try
      {
        var settings = new Settings();

        var certConfig = (CERTCLILib.CCertConfig)Activator.CreateInstance(Marshal.GetTypeFromCLSID(new Guid("372FCE38-4324-11D0-8810-00A0C903B83C")));
        var certRequest = (CERTCLILib.CCertRequest)Activator.CreateInstance(Marshal.GetTypeFromCLSID(new Guid("98AFF3F0-5524-11D0-8812-00A0C903B83C")));

        var strConfig = certConfig.GetConfig(CC_DEFAULTCONFIG);

        var status = 0;
        var attributes = $"CertificateTemplate:{settings.TemplateName}";

        //Send and retrieve the status of the request
        status = certRequest.Submit(CR_IN_BASE64, request, attributes, strConfig);

        //If the request was not issued ...
        if (status != CR_DISP_ISSUED)
        {
          //... grab the status and request id of the request 
          dispositionMessage = certRequest.GetDispositionMessage();

          switch (status)
          {
            case CR_DISP_UNDER_SUBMISSION:
              // The id is read on every branch, so a Pending request can be polled with
              // GetRequestStatus and an issued one fetched with GetResponse.
              requestId = certRequest.GetRequestId();
              result = RequestStatus.Pending;
              break;

            default:
              requestId = certRequest.GetRequestId();
              lastStatus = certRequest.GetLastStatus().ToString();
              result = RequestStatus.Failed;
              break;
          }
        }
        else
        {
          requestId = certRequest.GetRequestId();
          result = RequestStatus.Issued;
        }
      }
      catch (Exception)
      {
        throw;
      }

      return result;
    }

    public static string GetResponse(int requestId)
    {
      // Stays empty unless RetrievePending returns 3; GetCertificate then gets 1 | 256 = 257,
      // which asks for base64 with the chain included, the form InstallResponse expects.
      var response = string.Empty;

      try
      {
        //Object instantiation using COM-interop
        var certConfig = (CERTCLILib.CCertConfig)Activator.CreateInstance(Marshal.GetTypeFromCLSID(new Guid("372FCE38-4324-11D0-8810-00A0C903B83C")));

        //Object instantiation using COM-interop
        var certRequest = (CERTCLILib.CCertRequest)Activator.CreateInstance(Marshal.GetTypeFromCLSID(new Guid("98AFF3F0-5524-11D0-8812-00A0C903B83C")));

        //Get the config string of the CA
        var strConfig = certConfig.GetConfig(CC_DEFAULTCONFIG);

        //Check the status of the request
        if (certRequest.RetrievePending(requestId, strConfig) == CR_DISP_ISSUED)
        {
          //The request succeeded retreive the certificate
          response = certRequest.GetCertificate(CR_OUT_BASE64 | CR_OUT_CHAIN);
        }
      }
      catch (Exception)
      {
        throw;
      }

      return response;
    }

    public static RequestStatus InstallResponse(string response)
    {
      var result = RequestStatus.None;

      try
      {
        var enroll = (Interop.CERTENROLLLib.CX509Enrollment)Activator.CreateInstance(Marshal.GetTypeFromCLSID(new Guid("884E2046-217D-11DA-B2A4-000E7BBB2B09")));
        // ContextUser targets the user context where CreateRequest left the key, so the response
        // can be matched to it; AllowUntrustedRoot lets installation proceed when the chain's root
        // is not trusted on this machine.
        enroll.Initialize(Interop.CERTENROLLLib.X509CertificateEnrollmentContext.ContextUser);
        enroll.InstallResponse(Interop.CERTENROLLLib.InstallResponseRestrictionFlags.AllowUntrustedRoot, response, Interop.CERTENROLLLib.EncodingType.XCN_CRYPT_STRING_BASE64, null);
        result = RequestStatus.Installed;
      }
      catch (Exception)
      {
        result = RequestStatus.Failed;
        throw;
      }

      return result;
    }
  }
}
