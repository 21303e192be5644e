using System;
using System.IO;
using System.ServiceModel;
using DevExpress.Xpo;
using sytevel.Client.Core.Xpo.Service;
using sytevel.Common.Core.Xpo;
using sytevel.Common.Core.Xpo.Service;
using sytevel.Common.Core.Xpo.Service.Contract;
using sytevel.Common.Core.Xpo.Service.Model;
using sytevel.Service.Core.Host;
using sytevel.Service.Core.Xpo.Service;
using Xunit;

namespace sytevel.Tests.ServiceCore
{
    /// <summary>
    /// Entity of the test service (ExecuteAtServer takes its types from the service's assembly).
    /// </summary>
    public class ServiceTestItem : DBEntity
    {
        private string name;

        public ServiceTestItem(Session session) : base(session) { }

        public string Name
        {
            get { return name; }
            set { SetPropertyValue(nameof(Name), ref name, value); }
        }

        public void Rename(string newName) { Name = newName; }

        public void Notify(string text) { ObjectDuplexService.Callback.WriteLine("notified {0}", text); }
    }

    /// <summary>
    /// A concrete service over the abstract duplex object service, as a part of the suite would declare it.
    /// </summary>
    public class TestObjectService : ObjectDuplexService, IObjectDuplexService { }

    public class ObjectServiceTests : IDisposable
    {
        private readonly int port = FreePort.Get();
        private readonly ServiceHost host;

        public ObjectServiceTests()
        {
            host = ObjectServiceHost.Open(typeof(TestObjectService), port, null);
        }

        public void Dispose()
        {
            host.Abort();
        }

        private EndpointAddress Address(string contract)
        {
            return new EndpointAddress($"net.tcp://127.0.0.1:{port}/TestObjectService/{contract}");
        }

        private ObjectServiceClient<IObjectService> Connect(string userName = "12345001")
        {
            var client = new ObjectServiceClient<IObjectService>(ObjectServiceHost.CreateBinding(), Address(nameof(IObjectService)));
            client.ClientCredentials.UserName.UserName = userName;
            return client;
        }

        private static string Store(IObjectServiceClient client, string name)
        {
            using (UnitOfWork unitOfWork = client.GetClientUnitOfWork())
            {
                var item = new ServiceTestItem(unitOfWork) { Name = name };
                unitOfWork.CommitChanges();
                return item.Identity;
            }
        }

        [Fact]
        public void Client_greets_and_creates_reads_and_deletes_objects_on_the_server()
        {
            using (var client = Connect())
            {
                Assert.Contains("Hello 12345001, you are connected to sytevel.Service.Core", client.GetChannel().Hello().Result);

                string identity = Store(client, "Erika");
                using (UnitOfWork unitOfWork = client.GetClientUnitOfWork())
                {
                    var item = unitOfWork.GetObjectByKey<ServiceTestItem>(identity);
                    Assert.Equal("Erika", item.Name);
                    unitOfWork.Delete(item);
                    unitOfWork.CommitChanges();
                }
                using (UnitOfWork unitOfWork = client.GetClientUnitOfWork())
                {
                    Assert.Null(unitOfWork.GetObjectByKey<ServiceTestItem>(identity));
                }
            }
        }

        [Fact]
        public void ExecuteAtServer_runs_the_entity_method_and_commits()
        {
            using (var client = Connect())
            {
                string identity = Store(client, "old");
                client.GetChannel().ExecuteAtServer(typeof(ServiceTestItem).FullName, identity, nameof(ServiceTestItem.Rename), new object[] { "new" });

                using (UnitOfWork unitOfWork = client.GetClientUnitOfWork())
                {
                    Assert.Equal("new", unitOfWork.GetObjectByKey<ServiceTestItem>(identity).Name);
                }
            }
        }

        [Fact]
        public void Caller_without_user_name_is_refused()
        {
            using (var client = Connect(userName: null))
            {
                Assert.ThrowsAny<FaultException>(() => client.GetChannel().Hello());
            }
        }

        [Fact]
        public void Server_callbacks_reach_the_console_callback_handler()
        {
            var output = new StringWriter();
            TextWriter console = Console.Out;
            Console.SetOut(output);
            try
            {
                var client = new ObjectDuplexServiceClient<IObjectDuplexService>(new InstanceContext(new ConsoleCallbackHandler()),
                    ObjectServiceHost.CreateBinding(), Address(nameof(IObjectDuplexService)), false);
                using (client)
                {
                    client.ClientCredentials.UserName.UserName = "12345001";
                    string identity = Store(client, "x");
                    client.GetChannel().ExecuteAtServer(typeof(ServiceTestItem).FullName, identity, nameof(ServiceTestItem.Notify), new object[] { "client" });
                }
            }
            finally
            {
                Console.SetOut(console);
            }

            Assert.Contains("notified client", output.ToString());
        }
    }

    public class CachedObjectServiceTests
    {
        [Fact]
        public void Cached_client_stores_and_reads_objects_through_the_service_store()
        {
            int port = FreePort.Get();
            ServiceHost host = ObjectServiceHost.Open(typeof(HostCachedObjectService), port, null);
            try
            {
                var client = new CachedObjectServiceClient<ICachedObjectService>(ObjectServiceHost.CreateBinding(),
                    new EndpointAddress($"net.tcp://127.0.0.1:{port}/HostCachedObjectService/ICachedObjectService"));
                using (client)
                {
                    client.ClientCredentials.UserName.UserName = "12345001";
                    Assert.Contains("Guten Tag 12345001", client.GetChannel().Hello().Result);

                    string identity;
                    using (UnitOfWork unitOfWork = client.GetClientUnitOfWork())
                    {
                        identity = new ServiceTestItem(unitOfWork) { Name = "cached" }.Identity;
                        unitOfWork.CommitChanges();
                    }
                    using (UnitOfWork unitOfWork = client.GetClientUnitOfWork())
                    {
                        Assert.Equal("cached", unitOfWork.GetObjectByKey<ServiceTestItem>(identity).Name);
                    }
                }
            }
            finally
            {
                host.Abort();
            }
        }
    }
}
