using System.Collections.Generic;

namespace sytevel.Common.GraphQL.Client.Settings;

public class GraphQLClientSettings
{
	public string Endpoint { get; set; } = string.Empty;
	public bool UseClientAuthorization { get; set; } = default;

	/// <summary>
	/// Minutes before expiry at which a token counts as about to expire; with 1, a token valid for
	/// 30 more seconds is renewed.
	/// </summary>
	public int TokenExpirationLimit { get; set; } = 1;

	/// <summary>
	///		Proxy: Proxy Adresse zur Kommunikation
	/// </summary>
	public string ProxyAddress { get; set; } = string.Empty;

	/// <summary>
	///		Proxy: true, if the proxy server should not be used for
	///		URIs that represent local resources; otherwise, false.
	/// </summary>
	public bool ProxyBypassOnLocal { get; set; } = true;

	/// <summary>
	///		Proxy: Gets the list of host names or IP addresses that should
	///		not be routed through the proxy.
	/// </summary>
	public List<string> ProxyBypassList { get; set; } = new List<string>();
}
