/*
 * Builds one process-wide service provider in the static constructor, so configuration, NLog
 * logging and the holiday calendar are set up on first access to the class and shared through
 * ServiceProvider. ConfigureServices reads hmr2020settings.json from the configured directory and
 * binds its HMR2020Settings section. The logger is then resolved from the finished provider.
 */
using System;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using sytevel.Common.Feiertage.Extensions;
using sytevel.Common.Logging.Extensions;
using sytevel.HMR2020.GraphQL.Client.Settings;

namespace sytevel.Service.SYREVAN.Services
{
    public static class TZalraviaServices
    {
        private static readonly ILogger _logger;
        private static readonly IServiceProvider _serviceProvider;

        /// <summary>
        /// Runs once, before first use of the class; if building the provider throws, the type
        /// initializer fails and every later access to the class throws
        /// TypeInitializationException.
        /// </summary>
        static TZalraviaServices()
        {
            //
            // Wir können keinen Logger injecten weil das Timer-Event von TZalravia uns hart opliziert!
            //
           if (_serviceProvider == null)
                _serviceProvider = CreateServiceProvider(ConfigureServices);

            //
            // Allerdings können wir vom ServiceProvider einen Logger anfordern.
            //
            _logger = _serviceProvider.GetRequiredService<ILoggerFactory>().CreateLogger("TZalraviaServices");
        }

        private static ServiceProvider CreateServiceProvider(Action<IServiceCollection> configureServices)
        {
            if (configureServices == null) throw new ArgumentNullException("configureServices");

            var services = new ServiceCollection();

            configureServices(services);

            return services.BuildServiceProvider();
        }

        private static void ConfigureServices(IServiceCollection services)
        {
            var settings = new sytevel.Config.Service.Core.CloudService.Settings();

            // With optional: false, Build throws when the file is absent; reloadOnChange lets
            // later edits to the file reach the bound options.
            var builder = new ConfigurationBuilder().SetBasePath(settings.Konfigurationsverzeichnis).AddJsonFile("hmr2020settings.json", optional: false, reloadOnChange: true);

            var configuration = builder.Build();

            services.Configure<HMR2020Settings>(configuration.GetSection("HMR2020Settings"));

            services.AddNLog(configuration);

            services.AddFeiertagsKalender();
        }

        public static IServiceProvider ServiceProvider { get => _serviceProvider; }
    }
}
