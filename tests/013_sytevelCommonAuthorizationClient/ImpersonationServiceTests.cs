using System.Collections.Generic;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using sytevel.Common.Authorization.Client.Abstractions;
using sytevel.Common.Authorization.Extensions;
using sytevel.Common.Identity.Test;
using sytevel.Common.IdentityServer.Extensions;
using sytevel.Common.IdentityServer.Test.Extensions;
using Xunit;

namespace sytevel.Tests.AuthorizationClient
{
    public class ImpersonationServiceTests
    {
        [Fact]
        public async Task Impersonates_the_client_and_restores_the_user_on_dispose()
        {
            var configuration = new ConfigurationBuilder().AddInMemoryCollection(new Dictionary<string, string>
            {
                ["ClientAuthorizationSettings:ClientId"] = "Abrechnungsdienst",
                ["ClientAuthorizationSettings:ClientSecret"] = "abc-123"
            }).Build();
            var services = new ServiceCollection().AddLogging().AddTestTokenService(configuration)
                .AddClientAuthorization(configuration).BuildServiceProvider();
            var accessor = services.GetRequiredService<IHttpContextAccessor>();
            services.SetCurrentUser(TestUserDefaults.SubjectUser00003);

            using (var scope = services.CreateScope())
            {
                var impersonation = scope.ServiceProvider.GetRequiredService<IImpersonationService>();
                await impersonation.ImpersonateAsync();
                Assert.Equal("Abrechnungsdienst", accessor.GetUserName());

                impersonation.Dispose();
                Assert.Equal("00003", accessor.GetUserName());
            }

            // A scope whose service never impersonated disposes without touching the user.
            using (var scope = services.CreateScope())
                scope.ServiceProvider.GetRequiredService<IImpersonationService>();
            Assert.Equal("00003", accessor.GetUserName());
        }
    }
}
