/*
 * Registers the test token service by binding the TestTokenServiceSettings configuration section
 * to options and adding TestTokenService as the singleton ITestTokenService.
 */
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using sytevel.Common.Authorization.Abstractions;
using sytevel.Common.IdentityServer.Test.Settings;
using sytevel.Common.IdentityServer.Test.Services;

namespace sytevel.Common.IdentityServer.Test.Extensions
{
    public static class ServiceCollectionExtensions
    {
        public static IServiceCollection AddTestTokenService(this IServiceCollection services, IConfiguration configuration)
        {
            services.Configure<TestTokenServiceSettings>(configuration.GetSection(nameof(TestTokenServiceSettings)));
            // TryAddSingleton keeps any existing ITestTokenService registration, so calling this
            // twice or after a custom registration replaces nothing.
            services.TryAddSingleton<ITestTokenService, TestTokenService>();

            return services;
        }
    }
}
