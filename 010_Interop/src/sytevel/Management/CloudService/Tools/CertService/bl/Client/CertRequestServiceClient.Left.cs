/*
 * WCF client for the certificate-request service that authenticates with the caller's user name
 * and password, built from the configuration name in the cloud-service settings. Create follows
 * the same order as the renewal client: credentials, then a Hello call, then RegisterClient.
 */
using System.ServiceModel;
using System.ServiceModel.Channels;
using sytevel.Client.Core.Xpo.Service;
using sytevel.Common.Core.Xpo.Service.Contract;

namespace sytevel.Management.CloudService.Tools.CertService.bl.Client
{
  public class CertRequestServiceClient : ObjectServiceClient<IObjectService>
  {
    public static CertRequestServiceClient Create(string userName, string password)
    {
      var result = new CertRequestServiceClient(new sytevel.Config.Client.Core.CloudService.Settings().CertRequestServiceConfiguration);
      result.ClientCredentials.UserName.UserName = userName;
      result.ClientCredentials.UserName.Password = password;
      result.GetChannel().Hello();
      RegisterClient(result);
      return result;
    }

    public CertRequestServiceClient(string confName) : base(confName)
    {
    }

    public CertRequestServiceClient(Binding binding, EndpointAddress remoteAddress) : base(binding, remoteAddress)
    {
    }
  }
}
