/*
 * Registers the XPO configuration with dependency injection. It binds the "XpoSettings"
 * configuration section to XpoSettings options and adds XpoOptionsService as the singleton
 * IXpoOptionsService.
 */
using System;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using sytevel.Common.Core.Xpo.Abstractions;
using sytevel.Common.Core.Xpo.Services;
using sytevel.Common.Core.Xpo.Settings;

namespace sytevel.Common.Core.Xpo.Extensions
{
	public static class ServiceCollectionExtensions
	{
		public static IServiceCollection AddXpoOptions( this IServiceCollection services, IConfiguration configuration )
		{
			if ( configuration == null )
			{
				throw new ArgumentNullException( nameof( configuration ) );
			}
			services.Configure<XpoSettings>( configuration.GetSection( "XpoSettings" ) );
			// TryAddSingleton keeps any IXpoOptionsService that is already registered, so calling
			// this twice does not replace it.
			services.TryAddSingleton<IXpoOptionsService, XpoOptionsService>();

			return services;
		}
	}
}
