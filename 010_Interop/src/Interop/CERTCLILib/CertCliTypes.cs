// Stands in for the CertCli type library (certcli.dll, the Windows certification-authority client COM server
// that these machines lack): the two objects CertEnrollHelper uses to submit requests and fetch responses,
// with only the members it calls. On Windows the interop assembly imported from the type library takes
// their place.
namespace CERTCLILib
{
    public interface CCertConfig
    {
        string GetConfig(int Flags);
    }

    public interface CCertRequest
    {
        int Submit(int Flags, string strRequest, string strAttributes, string strConfig);

        int RetrievePending(int RequestId, string strConfig);

        int GetLastStatus();

        int GetRequestId();

        string GetDispositionMessage();

        string GetCertificate(int Flags);
    }
}
