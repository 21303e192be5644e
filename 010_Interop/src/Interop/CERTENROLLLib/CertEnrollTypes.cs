// Stands in for the rest of the CertEnroll type library (certenroll.dll, a Windows COM server that these
// machines lack): the interfaces CertEnrollHelper casts its COM objects to, with only the members it calls.
// They let the helper compile; its COM objects can only be created on Windows, where the interop assembly
// imported from the type library takes the place of these declarations.
namespace Interop.CERTENROLLLib
{
    public interface IX509CertificateRequest
    {
    }

    public interface IX509Extension
    {
    }

    public interface CX509Extension : IX509Extension
    {
    }

    public interface CX509Extensions
    {
        void Add(CX509Extension pVal);
    }

    public interface CX509ExtensionKeyUsage : IX509ExtensionKeyUsage
    {
    }

    public interface CX509ExtensionEnhancedKeyUsage : IX509Extension
    {
        void InitializeEncode(CObjectIds pValue);
    }

    public interface CObjectId
    {
        void InitializeFromAlgorithmName(ObjectIdGroupId GroupId, ObjectIdPublicKeyFlags KeyFlags, AlgorithmFlags AlgFlags, string strAlgorithmName);

        void InitializeFromValue(string strValue);
    }

    public interface CObjectIds
    {
        void Add(CObjectId pVal);
    }

    public interface CCspInformation
    {
        void InitializeFromName(string strName);
    }

    public interface CCspInformations
    {
        void Add(CCspInformation pVal);
    }

    public interface CX509PrivateKey
    {
        int Length { get; set; }

        X509KeySpec KeySpec { get; set; }

        X509PrivateKeyUsageFlags KeyUsage { get; set; }

        bool MachineContext { get; set; }

        CCspInformations CspInformations { get; set; }

        void Create();
    }

    public interface CX500DistinguishedName : IX500DistinguishedName
    {
    }

    public interface CX509CertificateRequestPkcs10 : IX509CertificateRequestPkcs10
    {
    }

    public interface CX509CertificateRequestPkcs7 : IX509CertificateRequestPkcs7
    {
    }

    public interface CX509Enrollment : IX509Enrollment
    {
    }
}
