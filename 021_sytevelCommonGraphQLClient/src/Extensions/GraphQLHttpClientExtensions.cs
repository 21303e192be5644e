/*
 * Stores the bearer token in the HttpClient's default Authorization header and parses it back as a
 * JWT, so expiry can be checked against the token the client will actually send.
 */
using System;
using System.IdentityModel.Tokens.Jwt;
using System.Net.Http.Headers;

using sytevel.Common.GraphQL.Client.Abstractions;
using System.Diagnostics.CodeAnalysis;

namespace sytevel.Common.GraphQL.Client.Extensions;

internal static class GraphQLHttpClientExtensions
{
	internal static void SetAuthorizationToken(this IGraphQLHttpClient client, JwtSecurityToken token)
	{
		if (client is null)
			throw new ArgumentNullException(nameof(client));

		// A null token still sets the header, with the scheme only; GetJwtSecurityToken then
		// returns null, so the next expiry check treats the client as having no token.
		client.HttpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", token?.RawData);
	}

	internal static bool IsTokenAboutToExpire(this IGraphQLHttpClient client, int tokenExpirationLimit)
	{
		if (client is null)
			throw new ArgumentNullException(nameof(client));

		var token = GetJwtSecurityToken(client);
		if (token is null)
			return true;

		// True when there is no token or it expires within the limit: with a limit of 1, a token
		// valid for another 30 seconds counts as expiring.
		var expDate = DateTime.UtcNow.AddMinutes(tokenExpirationLimit);
		if (token.ValidTo <= expDate)
			return true;

		return false;
	}

	internal static JwtSecurityToken? GetJwtSecurityToken(this IGraphQLHttpClient client)
	{
		if (client is null)
			throw new ArgumentNullException(nameof(client));

		if (!client.HttpClient.DefaultRequestHeaders.TryGetValues("Authorization", out var tokens))
			return null;

		var token = client.HttpClient.DefaultRequestHeaders.Authorization!.Parameter;

		if (string.IsNullOrEmpty(token))
			return null;

		return new JwtSecurityToken(token.Replace("Bearer", string.Empty).Trim());
	}
}
