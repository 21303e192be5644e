using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Channels;
using DevExpress.Xpo;
using DevExpress.Xpo.Metadata;
using sytevel.Core.bl.XPO.TZalravia.IC;
using sytevel.Core.bl.XPO.TZalravia.RS;
using sytevel.Core.bl.XPO.TZalravia.Service;
using sytevel.Service.Core.Host;
using Xunit;

namespace sytevel.Tests.TZalravia.Part2
{
    /// <summary>
    /// The practice object service in the service host, reached by its client.
    /// </summary>
    public class ObjectServiceHostTests
    {
        private class PracticeClient : TZalraviaObjectServiceClient
        {
            public PracticeClient(Binding binding, EndpointAddress remoteAddress) : base(binding, remoteAddress) { }
        }

        [Fact]
        public void Client_greets_the_hosted_service_and_queries_through_it()
        {
            int port = FreePort.Get();
            ServiceHost host = ObjectServiceHost.Open(typeof(TZalraviaObjectService), port, null);
            // Mono's ServiceHost.Open leaves an ambient System.Transactions transaction on the calling
            // thread; database connections opened later on this thread would enlist in it.
            System.Transactions.Transaction.Current = null;
            // The client installs itself as the process's default XPO layer; the defaults are
            // given back afterwards.
            IObjectLayer objectLayer = XpoDefault.ObjectLayer;
            IDataLayer dataLayer = XpoDefault.DataLayer;
            Session session = XpoDefault.Session;
            XPDictionary dictionary = XpoDefault.Dictionary;
            XpoDefault.Dictionary = new ReflectionDictionary();
            try
            {
                var client = new PracticeClient(ObjectServiceHost.CreateBinding(),
                    new EndpointAddress($"net.tcp://127.0.0.1:{port}/TZalraviaObjectService/ITZalraviaObjectService"));
                using (client)
                {
                    client.ClientCredentials.UserName.UserName = "12345001";
                    Assert.Contains("12345001", client.GetChannel().Hello().Result);

                    using (UnitOfWork unitOfWork = client.GetClientUnitOfWork())
                    {
                        Assert.Empty(unitOfWork.Query<PriceList>().ToList());
                    }

                    // The legacy program reaches a case's methods by type name, identity and method name.
                    // This service keeps no practice database for the account, only its own store,
                    // which holds no such case: nothing is run.
                    Assert.Null(client.GetChannel().ExecuteAtServer(typeof(SimpleTransitCase).FullName, "000100000601",
                        nameof(SimpleTransitCase.CalculateFromTZalravia), new object[0]));
                }
            }
            finally
            {
                XpoDefault.ObjectLayer = objectLayer;
                XpoDefault.DataLayer = dataLayer;
                XpoDefault.Session = session;
                XpoDefault.Dictionary = dictionary;
                host.Abort();
            }
        }
    }
}
