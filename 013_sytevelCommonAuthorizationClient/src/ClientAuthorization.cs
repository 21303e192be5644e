// Stands in for the sign-in server's token endpoint: instead of a client-credentials request, the
// tokens come from the test token service (ITestTokenService, registered by AddTestTokenService).
using System;
using System.IdentityModel.Tokens.Jwt;
using System.Threading.Tasks;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Options;
using sytevel.Common.Authorization.Abstractions;
using sytevel.Common.Authorization.Client.Abstractions;
using sytevel.Common.Authorization.Client.Settings;

namespace sytevel.Common.Authorization.Client.Services
{
    internal class ClientAuthorization : IClientAuthorization
    {
        private readonly IServiceProvider _serviceProvider;
        private readonly IOptions<ClientAuthorizationSettings> _settings;

        public ClientAuthorization(IServiceProvider serviceProvider, IOptions<ClientAuthorizationSettings> settings)
        {
            _serviceProvider = serviceProvider;
            _settings = settings;
        }

        public Task<JwtSecurityToken> GetAccessTokenAsync()
            => Task.FromResult(TokenService.GenerateTestToken(_settings.Value.ClientId, _settings.Value.ClientSecret));

        public Task<JwtSecurityToken> GetImpersonatedAccessTokenAsync()
            => Task.FromResult(TokenService.GenerateImpersonatedTestToken(_settings.Value.ClientId, _settings.Value.ClientSecret));

        private ITestTokenService TokenService => _serviceProvider.GetRequiredService<ITestTokenService>();
    }
}
