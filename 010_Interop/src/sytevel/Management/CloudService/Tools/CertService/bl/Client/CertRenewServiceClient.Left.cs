/*
 * WCF client for the renewal service that authenticates with a client X.509 certificate, using the
 * endpoint configuration named in the cloud-service settings. Create sets the certificate before
 * the first call, because WCF credentials cannot change once the channel opens. It calls Hello
 * before RegisterClient, so a failing connection throws and nothing is registered.
 */
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Security;
using sytevel.Client.Core.Xpo.Service;
using sytevel.Common.Core.Xpo.Service.Contract;

namespace sytevel.Management.CloudService.Tools.CertService.bl.Client
{
  public class CertRenewServiceClient : ObjectServiceClient<IObjectService>
  {
    public static CertRenewServiceClient Create(System.Security.Cryptography.X509Certificates.X509Certificate2 clientCertificate)
    {
      var result = new CertRenewServiceClient(new sytevel.Config.Client.Core.CloudService.Settings().CertRenewServiceConfiguration);
      result.ClientCredentials.ClientCertificate.Certificate = clientCertificate;
      result.GetChannel().Hello();
      RegisterClient(result);
      return result;
    }

    public CertRenewServiceClient(string confName) : base(confName)
    {
    }

    public CertRenewServiceClient(Binding binding, EndpointAddress remoteAddress) : base(binding, remoteAddress)
    {
    }
  }
}
