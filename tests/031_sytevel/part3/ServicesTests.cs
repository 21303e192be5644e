using System;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using sytevel.Common.Enumerations;
using sytevel.Common.Feiertage.Abstractions;
using sytevel.Service.SYREVAN.Services;
using sytevel.Tests.HMR;
using Xunit;

namespace sytevel.Tests.TZalravia.Components
{
    public class ServicesTests
    {
        [Fact]
        public void Service_container_is_built_from_the_hmr2020_settings_file() => HmrClientDomain.Create<Container>().Run();

        /// <summary>Runs in the domain of <see cref="HmrClientDomain"/> (configuration folder set).</summary>
        public class Container : MarshalByRefObject
        {
            public void Run()
            {
                Assert.NotNull(TZalraviaServices.ServiceProvider.GetRequiredService<ILoggerFactory>().CreateLogger("t"));
                var kalender = TZalraviaServices.ServiceProvider.GetRequiredService<IFeiertagskalender>();
                Assert.True(kalender.IsFeiertag(Bundesland.Bayern, new DateTime(2024, 1, 6)));
            }
        }
    }
}
