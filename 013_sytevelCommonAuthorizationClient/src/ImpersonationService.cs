/*
 * Swaps the current HTTP context's JWT for an impersonated token, then puts the original token
 * back when the service is disposed. ImpersonateAsync keeps a cached token and installs it through
 * the context accessor, fetching a new one from the client authorization service when needed.
 * Dispose(true) reads the origin token stored in the impersonation token, reinstalls it and clears
 * the cache. The restore runs at most once.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using sytevel.Common.Authorization.Client.Abstractions;
using sytevel.Common.Authorization.Client.Settings;
using sytevel.Common.Authorization.Extensions;
using System;
using System.IdentityModel.Tokens.Jwt;
using System.Threading.Tasks;
 
namespace sytevel.Common.Authorization.Client.Services
{
    class ImpersonationService : IImpersonationService, IDisposable
    {
        #region Fields

        private readonly IHttpContextAccessor _httpContextAccessor;
        private readonly IClientAuthorization _clientAuthorization;
        private readonly ILogger<ImpersonationService> _logger;
        private readonly IOptions<ClientAuthorizationSettings> _settings;
        /// <summary>
        /// Cached impersonation token, reused by later ImpersonateAsync calls; null until the first
        /// call and again after a restore.
        /// </summary>
        private JwtSecurityToken _impersonationToken;

        #region IDisposable Support

        private bool _disposedValue = false;

        #endregion

        #endregion

        #region Ctor
        
        public ImpersonationService(IHttpContextAccessor httpContexAccessor, IClientAuthorization clientAuthorization, IOptions<ClientAuthorizationSettings> settings, ILogger<ImpersonationService> logger)
        {
            _httpContextAccessor = httpContexAccessor;
            _clientAuthorization = clientAuthorization;
            _settings = settings;
            _logger = logger;
        }

        #endregion

        #region Public

        public async Task ImpersonateAsync()
        {
            var tokens = _impersonationToken;

            // A new token is fetched only when none is cached or IsTokenAboutToExpire reports it
            // near expiry for the configured TokenExpirationLimit.
            if (tokens == null || tokens.IsTokenAboutToExpire(_settings.Value.TokenExpirationLimit))
            {
                _impersonationToken = await _clientAuthorization.GetImpersonatedAccessTokenAsync().ConfigureAwait(false);
            }

            // Runs on every call, so a reused token is still installed into the current context.
            _httpContextAccessor.SetJwtSecurityToken(_impersonationToken);

            _logger.LogDebug("impersonated from '{0}' to '{1}'", _impersonationToken.GetOriginToken().GetUsername(), _httpContextAccessor.GetUserName());
        }
        
        #endregion

        #region IDisposable Support

        protected virtual void Dispose(bool disposing)
        {
            if (!_disposedValue)
            {
                if (disposing)
                {
                    var tokens = _impersonationToken;

                    // A token without an origin gives nothing to revert to, so disposal throws.
                    // _disposedValue stays false in that case, and a later Dispose tries again.
                    if (tokens != null && !tokens.HasOriginToken())
                    {
                        throw new InvalidOperationException("Fehler in der Impersonation, der ursprüngliche Context kann nicht wiederhergestellt werden.");
                    }

                    // Nothing was impersonated: nothing to restore.
                    if (tokens != null)
                    {
                        // Restores the identity that was active before impersonation.
                        _httpContextAccessor.SetJwtSecurityToken(_impersonationToken.GetOriginToken());
                        _impersonationToken = null;
                        _logger.LogDebug("revert Impersonation to '{0}'", _httpContextAccessor.GetUserName());
                    }
                }

                _disposedValue = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        #endregion
    }
}
