using System;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using sytevel.Common.Authorization.Client.Abstractions;
using sytevel.Common.Authorization.Client.Services;
using sytevel.Common.Authorization.Client.Settings;

namespace sytevel.Common.Authorization.Extensions
{
    public static class ServiceCollectionExtensions
    {
        /// <summary>
        /// Binds the "ClientAuthorizationSettings" section and registers the client authorization and
        /// the impersonation service (one per scope).
        /// </summary>
        public static IServiceCollection AddClientAuthorization(this IServiceCollection services, IConfiguration configuration)
        {
            if (configuration is null)
                throw new ArgumentNullException(nameof(configuration));

            services.Configure<ClientAuthorizationSettings>(configuration.GetSection(nameof(ClientAuthorizationSettings)));
            services.AddHttpContextAccessor();
            services.TryAddSingleton<IClientAuthorization, ClientAuthorization>();
            services.TryAddScoped<IImpersonationService, ImpersonationService>();

            return services;
        }
    }
}
