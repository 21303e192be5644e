/*
 * Registers one of three logging setups in a service collection: a null logger, NLog, or console
 * logging. Each setup clears existing providers, adds its own provider, and registers a transient
 * ITraceListener. Each also registers a singleton IServiceProviderProxy whose factory wraps
 * IHttpContextAccessor in an HttpContextServiceProviderProxy and passes it to
 * ServiceLocator.Initialize. That factory runs only when the proxy is first resolved, so
 * ServiceLocator is not initialized before then. Resolving it also needs an IHttpContextAccessor
 * registration, or GetRequiredService throws.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;
using NLog.Extensions.Logging;
using sytevel.Common.Logging.Abstractions;
using sytevel.Common.Logging.Factories;
using sytevel.Common.Logging.TraceListeners;

namespace sytevel.Common.Logging.Extensions
{
    public static class ServiceCollectionExtensions
    {
        public static IServiceCollection AddNullLogger(this IServiceCollection services)
        {
            services.AddLogging(loggingBuilder =>
            {
                // Clearing first leaves the null provider as the only one, so loggers built from
                // this container discard everything.
                loggingBuilder.ClearProviders();
                loggingBuilder.AddProvider(NullLoggerProvider.Instance);
            });
            services.AddNullLoggerTraceListener();
            // Sets the static factory directly, as AddNLog does with NLog's; AddConsoleLogger leaves
            // it untouched.
            LogManager.LoggerFactory = NullLoggerFactory.Instance;
            services.AddSingleton<IServiceProviderProxy>(serviceProvider =>
            {
                var accessor = serviceProvider.GetRequiredService<IHttpContextAccessor>();
                var serviceLocator = new HttpContextServiceProviderProxy(accessor);
                ServiceLocator.Initialize(serviceLocator);
                return serviceLocator;
            });

            return services;
        }

        public static IServiceCollection AddNLog(this IServiceCollection services, IConfiguration config)
        {
            services.AddLogging(builder =>
            {
                builder.ClearProviders();
                // Without an XML config file the targets come from the NLogSettings section.
                if (!NLogConfigurationFactory.GetNLogSettings(config).UseXmlConfigFile)
                    NLog.LogManager.Configuration = NLogConfigurationFactory.CreateDefaultConfiguration(config);
                builder.AddNLog(config);
            });
            services.AddNLogTraceListener();
            // The static factory gets a new NLogLoggerFactory instance here, not one resolved from
            // the container's logging setup.
            LogManager.LoggerFactory = new NLogLoggerFactory();
            services.AddSingleton<IServiceProviderProxy>(serviceProvider =>
            {
                var accessor = serviceProvider.GetRequiredService<IHttpContextAccessor>();
                var serviceLocator = new HttpContextServiceProviderProxy(accessor);
                ServiceLocator.Initialize(serviceLocator);
                return serviceLocator;
            });

            return services;
        }

        public static IServiceCollection AddConsoleLogger(this IServiceCollection services, IConfiguration config)
        {
            services.AddLogging(builder =>
            {
                builder.ClearProviders();
                // Provider settings, such as log-level filters, are read from the configuration
                // passed in.
                builder.AddConfiguration(config);
                builder.AddConsole();
            });
            // Console logging registers the same trace listener as the null setup, not the NLog
            // listener.
            services.AddNullLoggerTraceListener();
            services.AddSingleton<IServiceProviderProxy>(serviceProvider =>
            {
                var accessor = serviceProvider.GetRequiredService<IHttpContextAccessor>();
                var serviceLocator = new HttpContextServiceProviderProxy(accessor);
                ServiceLocator.Initialize(serviceLocator);
                return serviceLocator;
            });

            return services;
        }

        private static IServiceCollection AddNLogTraceListener(this IServiceCollection services)
        {
            // Transient registration means each resolution creates a new listener instance.
            return services.AddTransient<ITraceListener, NLogExtendedTraceListener>();
        }

        private static IServiceCollection AddNullLoggerTraceListener(this IServiceCollection services)
        {
            return services.AddTransient<ITraceListener, NullLoggerTraceListener>();
        }
    }
}
