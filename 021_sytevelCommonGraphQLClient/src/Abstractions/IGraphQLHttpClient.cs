/*
 * GraphQL client contract exposing its HttpClient and three PrepareTokenAsync overloads that put a
 * bearer token on it before requests.
 */
using System;
using System.Net.Http;
using System.Threading.Tasks;
using System.IdentityModel.Tokens.Jwt;
using System.Collections.Generic;

using GraphQL.Client.Abstractions;

namespace sytevel.Common.GraphQL.Client.Abstractions;

public interface IGraphQLHttpClient : IGraphQLClient, IDisposable
{
	HttpClient HttpClient { get; }
	Task PrepareTokenAsync();
	Task PrepareTokenAsync(string username, IEnumerable<string> roles);
	Task PrepareTokenAsync(string subject);
}
