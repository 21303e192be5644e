/*
 * Registers the GraphQL client and its dependencies: settings bound from the
 * "GraphQLClientSettings" section, the HTTP context accessor and client authorization. Each
 * resolution of IGraphQLHttpClient builds a new client with its own HttpClient and JSON options.
 * All of those clients share one message handler, created when the client is first resolved.
 */
using System;
using System.IdentityModel.Tokens.Jwt;
using System.Net;
using System.Net.Http;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Timers;

using GraphQL;
using GraphQL.Client.Abstractions.Websocket;
using GraphQL.Client.Http;
using GraphQL.Client.Serializer.SystemTextJson;

using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

using sytevel.Common.Authorization.Extensions;
using sytevel.Common.GraphQL.Client.Abstractions;
using sytevel.Common.GraphQL.Client.Policies;
using sytevel.Common.GraphQL.Client.Settings;

using GraphQL.Client.Abstractions;
using sytevel.Common.Authorization.Abstractions;

namespace sytevel.Common.GraphQL.Client.Extensions;

public static class ServiceCollectionExtensions
{
	public static IServiceCollection AddGraphQLClient(this IServiceCollection services, IConfiguration configuration)
	{
		if (configuration is null)
			throw new ArgumentNullException(nameof(configuration));

		services.Configure<GraphQLClientSettings>(configuration.GetSection("GraphQLClientSettings"));
		services.AddHttpContextAccessor();
		services.AddClientAuthorization(configuration);

		// Captured by the factory below and created once, under handlerLock, by whichever
		// resolution comes first, so the proxy settings read at that moment apply to every later
		// client.
		HttpMessageHandler sharedHandler = null;
		object handlerLock = new();

		// TryAdd leaves any existing IGraphQLHttpClient registration in place.
		services.TryAddTransient<IGraphQLHttpClient>(serviceProvider =>
		{
			var settings = serviceProvider.GetRequiredService<IOptions<GraphQLClientSettings>>();

			JsonSerializerOptions jsonConfiguration = new();
			// Enum values are written through GraphQLJsonNamingPolicy, and integer values are not
			// accepted for enums.
			jsonConfiguration.Converters.Add(new JsonStringEnumConverter(new GraphQLJsonNamingPolicy(), false));

			HttpClient httpClient;
			lock (handlerLock)
			{
				if (sharedHandler is null)
				{
					if (!string.IsNullOrEmpty(settings.Value.ProxyAddress))
					{
						var logger = serviceProvider.GetService<ILoggerFactory>()?.CreateLogger("ServiceCollectionServiceExtensions");
						WebProxy webProxy = new WebProxy(settings.Value.ProxyAddress, settings.Value.ProxyBypassOnLocal, settings.Value.ProxyBypassList.ToArray());
						sharedHandler = new HttpClientHandler { Proxy = webProxy };
						logger?.LogDebug("use WebProxy: '{0}', BypassOnLocal: '{1}', BypassList: '{2}'", webProxy.Address, webProxy.BypassProxyOnLocal, string.Join(", ", webProxy.BypassList));
					}
					else 
						sharedHandler = new HttpClientHandler();
				}
			}
			// Passing false for disposeHandler means disposing one client leaves the shared
			// handler usable by the others.
			httpClient = new HttpClient(sharedHandler, false);

            // An empty or relative Endpoint makes the Uri constructor throw when the client is
            // resolved; the test token service is optional and may be null.
            return new GraphQLHttpClientExtended(
				new GraphQLHttpClientOptions { EndPoint = new Uri(settings.Value.Endpoint) },
				new SystemTextJsonSerializer(jsonConfiguration),
				httpClient,
				serviceProvider.GetRequiredService<Authorization.Client.Abstractions.IClientAuthorization>(),
				serviceProvider.GetRequiredService<IOptions<GraphQLClientSettings>>(),
                serviceProvider.GetService<ITestTokenService>(),
				serviceProvider.GetRequiredService<ILogger<GraphQLHttpClientExtended>>()
                );
		});

		return services;
	}
}
