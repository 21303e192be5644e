using System.Threading;
using DevExpress.Xpo.DB;
using sytevel.Common.Core.Xpo;
using sytevel.Common.Daten.Abrechnungsdienst;
using Xunit;

namespace sytevel.Tests.TZalravia.Components
{
    public class AutoConfigurationTests
    {
        [Fact]
        public void Billing_service_auto_configuration_does_nothing_outside_the_agent_environment()
        {
            var dataLayer = InMemoryConnectionHelper.GetInMemoryDataLayer(new[] { typeof(AutoConfiguration) }, AutoCreateOption.DatabaseAndSchema);

            using (var unitOfWork = new XPUnitOfWork(dataLayer))
            {
                var configuration = new AutoConfiguration(unitOfWork);

                configuration.ExecuteAsync();

                Assert.True(SpinWait.SpinUntil(() => !configuration.IsActive, 10000));
                Assert.Null(configuration.Exception);
                Assert.Equal(0d, configuration.Progress);
            }
        }
    }
}
