using System.ServiceModel;
using System.ServiceModel.Channels;
using DevExpress.Xpo;
using DevExpress.Xpo.Metadata;
using sytevel.Core.bl.XPO.TZalravia.RS;
using sytevel.Core.bl.XPO.TZalravia.Service;
using sytevel.Service.Core.Host;
using Xunit;

namespace sytevel.Tests.TZalravia.Part2
{
    /// <summary>
    /// A new practice entity made on a client of the practice object service, saved by the host.
    /// </summary>
    public class ObjectServiceSaveTests
    {
        private class PracticeClient : TZalraviaObjectServiceClient
        {
            public PracticeClient(Binding binding, EndpointAddress remoteAddress) : base(binding, remoteAddress) { }
        }

        [Fact]
        public void Server_save_of_a_client_entity_draws_its_UOID_again()
        {
            int port = FreePort.Get();
            ServiceHost host = ObjectServiceHost.Open(typeof(TZalraviaObjectService), port, null);
            // Mono's ServiceHost.Open leaves an ambient transaction on this thread; the client makes
            // itself the process's XPO default, which is given back afterwards.
            System.Transactions.Transaction.Current = null;
            var defaults = (XpoDefault.ObjectLayer, XpoDefault.DataLayer, XpoDefault.Session, XpoDefault.Dictionary);
            XpoDefault.Dictionary = new ReflectionDictionary();
            try
            {
                using (var client = new PracticeClient(ObjectServiceHost.CreateBinding(),
                    new EndpointAddress($"net.tcp://127.0.0.1:{port}/TZalraviaObjectService/ITZalraviaObjectService")))
                {
                    client.ClientCredentials.UserName.UserName = "12345001";
                    using (UnitOfWork unitOfWork = client.GetClientUnitOfWork())
                    {
                        // The client keeps the temporary GUID; the host's save runs Identify again, and
                        // the host's own store is not the practice data layer: the UOID is refused.
                        new Group(unitOfWork) { UserKey = "PRIV" };
                        Assert.Throws<FaultException>(() => unitOfWork.CommitChanges());
                    }
                    using (UnitOfWork unitOfWork = client.GetClientUnitOfWork())
                    {
                        Assert.Empty(unitOfWork.Query<Group>());
                    }
                }
            }
            finally
            {
                (XpoDefault.ObjectLayer, XpoDefault.DataLayer, XpoDefault.Session, XpoDefault.Dictionary) = defaults;
                host.Abort();
            }
        }
    }
}
