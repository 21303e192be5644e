/*
 * GraphQL HTTP client that renews the bearer token on its own HttpClient when asked, before
 * queries are sent. Each PrepareTokenAsync overload checks whether the header token is missing or
 * within TokenExpirationLimit minutes of expiry. If it is, the overload fetches an access token
 * from client authorization when UseClientAuthorization is set, and otherwise a test token when a
 * test token service was supplied. The overloads differ only in the arguments passed to the test
 * token service. A token that is still valid is left untouched, so calling before every request
 * costs little.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using GraphQL;
using GraphQL.Client.Abstractions.Websocket;
using GraphQL.Client.Http;
using GraphQL.Client.Serializer.SystemTextJson;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Options;
using Microsoft.Extensions.Logging;
using GraphQL.Client.Abstractions;
using sytevel.Common.Authorization.Client.Abstractions;
using System.Net.Http.Headers;
using sytevel.Common.Authorization.Abstractions;
using System.IdentityModel.Tokens.Jwt;
using sytevel.Common.Authorization.Extensions;

using sytevel.Common.GraphQL.Client.Extensions;
using sytevel.Common.GraphQL.Client.Abstractions;
using sytevel.Common.GraphQL.Client.Settings;

namespace sytevel.Common.GraphQL.Client;

internal sealed class GraphQLHttpClientExtended : GraphQLHttpClient, IGraphQLHttpClient, IDisposable
{
	private readonly ILogger<GraphQLHttpClientExtended> _logger;
	private readonly IClientAuthorization _clientAuthorization;
	private readonly IOptions<GraphQLClientSettings> _settings;
	private readonly ITestTokenService? _testTokenService;

	public GraphQLHttpClientExtended(GraphQLHttpClientOptions options, IGraphQLWebsocketJsonSerializer serializer, HttpClient httpClient, IClientAuthorization clientAuthorization, IOptions<GraphQLClientSettings> settings, ITestTokenService? testTokenService, ILogger<GraphQLHttpClientExtended> logger)
		: base(options, serializer, httpClient)
	{
		this._clientAuthorization = clientAuthorization;
		this._logger = logger;
		this._settings = settings;
		this._testTokenService = testTokenService;
	}

	public async Task PrepareTokenAsync()
	{
		// When UseClientAuthorization is set but the token is still valid, the else branch is
		// skipped too, since it repeats the expiry check; with neither token source configured,
		// the header stays as it is.
		if (_settings.Value.UseClientAuthorization && this.IsTokenAboutToExpire(_settings.Value.TokenExpirationLimit))
		{
			var token = await _clientAuthorization.GetAccessTokenAsync().ConfigureAwait(false);
			this.SetAuthorizationToken(token);

			_logger.LogDebug("Client Authorization: Token erneuert '{0}'", token);
		}
		else if (_testTokenService is not null && this.IsTokenAboutToExpire(_settings.Value.TokenExpirationLimit))
		{
			// This overload takes no caller data, so the test token is generated with a fixed
			// subject.
			var token = _testTokenService.GenerateTestToken(Guid.Empty.ToString());
			this.SetAuthorizationToken(token);

			_logger.LogDebug("TestTokenService: Token erneuert");
		}
	}

	public async Task PrepareTokenAsync(string username, IEnumerable<string> roles)
	{
		if (_settings.Value.UseClientAuthorization && this.IsTokenAboutToExpire(_settings.Value.TokenExpirationLimit))
		{
			var token = await _clientAuthorization.GetAccessTokenAsync().ConfigureAwait(false);
			this.SetAuthorizationToken(token);

			_logger.LogDebug("Client Authorization: Token erneuert '{0}'", token);
		}
		else if (_testTokenService is not null && this.IsTokenAboutToExpire(_settings.Value.TokenExpirationLimit))
		{
			var token = _testTokenService.GenerateTestToken(username, roles);
			this.SetAuthorizationToken(token);

			_logger.LogDebug("TestTokenService: Token erneuert");
		}
	}

	public async Task PrepareTokenAsync(string subject)
	{
		if (_settings.Value.UseClientAuthorization && this.IsTokenAboutToExpire(_settings.Value.TokenExpirationLimit))
		{
			var token = await _clientAuthorization.GetAccessTokenAsync().ConfigureAwait(false);
			this.SetAuthorizationToken(token);

			_logger.LogDebug("Client Authorization: Token erneuert '{0}'", token);
		}
		else if (_testTokenService is not null && this.IsTokenAboutToExpire(_settings.Value.TokenExpirationLimit))
		{
			var token = _testTokenService.GenerateTestToken(subject);
			this.SetAuthorizationToken(token);

			_logger.LogDebug("TestTokenService: Token erneuert");
		}
	}

	/// <summary>
	/// The explicit implementation returns the base class HttpClient, the same instance whose
	/// default headers hold the token.
	/// </summary>
	HttpClient IGraphQLHttpClient.HttpClient => HttpClient;
}
