/*
 * Provides static, process-wide access to a remote GraphQL service that checks therapy
 * prescriptions (Heilmittelverordnungen) and lists diagnosis groups. The static constructor runs
 * once, before any member is used. It builds a dependency-injection container from a JSON settings
 * file and reads the shared flags and the GueltigAb date from it. Each public method follows the
 * same sequence: open a DI scope, resolve an IGraphQLHttpClient, obtain a temporary token for the
 * caller's registration, send one request, turn GraphQL errors into exceptions, and return one
 * field of the response data. Failures are logged at debug level and rethrown to the caller.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Options;
using sytevel.Common.Core.CloudService.Interfaces;
using sytevel.Common.GraphQL.Client.Abstractions;
using sytevel.Common.GraphQL.Client.Extensions;
using sytevel.Common.IdentityServer.Test.Extensions;
using sytevel.Common.Logging.Extensions;
using sytevel.Config.Service.Core.CloudService;

using sytevel.HMR2020.GraphQL.Client.Abstractions;
using sytevel.HMR2020.GraphQL.Client.Settings;
using sytevel.HMR2020.GraphQL.Client.Types;

namespace sytevel.HMR2020.GraphQL.Client
{
    /// <summary>
    /// Client für die HMR 2020 QL-Schnittstelle.
    /// Besonderheiten: da als Token ein JWT erwartet wird, wird vor dem Aufruf 
    /// ein temporäres Token beschafft.
    /// </summary>
    public static class HMR2020Client
    {
        /// <summary>
        /// Category logger shared by all calls; it is created from the container's ILoggerFactory,
        /// so its targets follow the NLog setup in ConfigureServices.
        /// </summary>
        private static readonly ILogger _logger;
        private static readonly IServiceProvider _serviceProvider;
        /// <summary>
        /// Copied once from settings and sent with every PruefeVerordnungAsync request; a settings
        /// reload after startup does not change it.
        /// </summary>
        private static readonly bool _showMeldungsnummern;
        /// <summary>
        /// True only when the UseDemoMode setting is true and the DEMO_MODE environment variable is
        /// also set; otherwise it keeps its default of false.
        /// </summary>
        private static readonly bool _useDemoMode;

        /// <summary>
        /// Any exception here, for example from a missing settings file, surfaces as a
        /// TypeInitializationException, and every later use of the class fails the same way.
        /// </summary>
        static HMR2020Client()
        {
            if (_serviceProvider == null)
            {
                _serviceProvider = CreateServiceProvider(ConfigureServices);
            }

            // The logger is created after the container, because the logging setup itself comes
            // from the container.
            _logger = _serviceProvider
                        .GetRequiredService<ILoggerFactory>()
                        .CreateLogger("HMR2020Client");

            _showMeldungsnummern = _serviceProvider.GetRequiredService<IOptions<HMR2020Settings>>().Value.ShowMeldungsnummern;
            // This is the configured date; demo mode below may still shift it.
            GueltigAb = _serviceProvider.GetRequiredService<IOptions<HMR2020Settings>>().Value.GueltigAb;

            // When the setting is off, the environment variable is not read at all, and GueltigAb
            // keeps the configured value.
            if (_serviceProvider.GetRequiredService<IOptions<HMR2020Settings>>().Value.UseDemoMode == true)
            {
                string demoMode = Environment.GetEnvironmentVariable("DEMO_MODE");
                // The value is compared case-insensitively, so "true" and "True" both enable demo
                // mode; any other non-empty value, such as "1", does not.
                if (string.IsNullOrEmpty(demoMode) == false && demoMode.Equals("TRUE", StringComparison.OrdinalIgnoreCase) == true)
                {
                    // Demo mode moves the validity date back by exactly one calendar year, so the
                    // date falls twelve months earlier than configured.
                    GueltigAb = GueltigAb.AddYears(-1);
                    _useDemoMode = true;
                }
                else
                {
                    _useDemoMode = false;
                }
            }

            // These messages appear only when debug-level logging is enabled in the NLog
            // configuration.
            _logger.LogDebug("HMR2020Client initialisiert");
            _logger.LogDebug("HMR2020Client - UseDemoMode: {0}", _useDemoMode);
            _logger.LogDebug("HMR2020Client - GueltigAb: {0}", GueltigAb);
        }

        /// <summary>
        /// Geben Sie hier das Datum an, das vor Behandlungsbeginn der ersten Behandlungseinheit liegt.
        /// </summary>
        public static DateTime GueltigAb { get; private set; }

        /// <summary>
        /// Takes a registration callback so that container construction is kept separate from the
        /// list of registrations.
        /// </summary>
        private static ServiceProvider CreateServiceProvider(Action<IServiceCollection> configureServices)
        {
            if (configureServices == null)
            {
                throw new ArgumentNullException(nameof(configureServices));
            }

            var services = new ServiceCollection();
            configureServices(services);
            return services.BuildServiceProvider();
        }

        private static void ConfigureServices(IServiceCollection services)
        {
            // The cloud service settings supply the directory in which hmr2020settings.json is
            // looked up.
            var cloudSettings = new sytevel.Config.Service.Core.CloudService.Settings();
            // With optional set to false, Build throws if the file is missing from that directory.
            // With reloadOnChange, options read later through the container can pick up edits to
            // the file, but the values already copied into static fields stay fixed.
            var configurationRoot = new ConfigurationBuilder()
                .SetBasePath(cloudSettings.Konfigurationsverzeichnis)
                .AddJsonFile($"hmr2020settings.json", optional: false, reloadOnChange: true)
                .Build();
            // Binds the JSON section named "HMR2020Settings" to the options type that the static
            // constructor reads.
            services.Configure<HMR2020Settings>(configurationRoot.GetSection(nameof(HMR2020Settings)));
            // The logging, token service and GraphQL client registrations all receive the same
            // configuration root, so they all read the same file.
            services.AddNLog(configurationRoot);
            services.AddTestTokenService(configurationRoot);
            services.AddGraphQLClient(configurationRoot);
        }

        /// <summary>
        /// Diese Methode überprüft die Heilmittelverordnung.
        /// </summary>
        /// <param name="verordnung">Heilmittelverordnung.</param>
        /// <param name="verordnungsfall">Rezept dieses Verordnungsfalls.</param>
        /// <returns>Objekt mit Testergebnissen</returns>
        public static async Task<IPruefergebnis> PruefeVerordnungAsync(
            IAccountInfo accountInfo,
            GraphTypes.HeilmittelVerordnungInputType verordnung,
            IEnumerable<GraphTypes.HeilmittelVerordnungInputType> verordnungsfall)
        {
            // A new scope per call gives each request its own client instance; the using block
            // disposes the scope only after the awaited request has finished.
            using (var scope = _serviceProvider.CreateScope())
            {
                var client = scope.ServiceProvider.GetRequiredService<IGraphQLHttpClient>();
                // The property names of this anonymous object are the names under which the values
                // are handed to the request builder.
                var variables = new
                {
                    verordnung,
                    verordnungsfall,
                    showMeldungsnummern = _showMeldungsnummern
                };

                // The lambda is built and invoked at once with the variables. Its try/catch
                // therefore covers token retrieval, sending and error checking together.
                return await new Func<object, Task<IPruefergebnis>>(
                    async (inputVariables) =>
                    {
                        try
                        {
                            // A token is fetched before every request, because the service expects
                            // a JWT. A null accountInfo fails here with a NullReferenceException,
                            // which the catch block logs and rethrows.
                            await client.PrepareTokenAsync(accountInfo.Registration, new List<string>()).ConfigureAwait(false);

                            var request = PruefeVerordnungGQL.Request(inputVariables);
                            var result = await client.SendMutationAsync<GraphTypes.Mutation>(request).ConfigureAwait(false);
                            // Only the first GraphQL error message is kept. A response with an
                            // empty or null error array counts as success.
                            if (result.Errors?.Length > 0)
                            {
                                throw new InvalidOperationException(result.Errors.First().Message);
                            }
                            return result.Data.pruefeVerordnung;
                        }
                        catch (Exception exception)
                        {
                            // The log entry includes the client's base address, or an empty name
                            // if none is set. It is written at debug level only, so callers must
                            // handle the rethrown exception themselves.
                            _logger.LogDebug(
                                exception,
                                $"Fehler bei der Kommunikation mit '{client.HttpClient.BaseAddress?.ToString()}'");
                            // A bare throw rethrows the exception with its original stack trace
                            // and type, including the InvalidOperationException built from a
                            // GraphQL error.
                            throw;
                        }
                    })
                    .Invoke(variables)
                    .ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Prüft, ob ein langfristiger Heilmittelbedarf vorliegt
        /// </summary>
        /// <param name="verordnung">Heilmittelverordnung.</param>
        /// <returns>Boolean, ob ein langfristiger Heilmittelbedarf vorliegt</returns>
        public static async Task<bool> IsLangfristigerHeilmittelbedarfAsync(
            IAccountInfo accountInfo,
            GraphTypes.HeilmittelVerordnungInputType verordnung)
        {
            // Follows the same scope, token and error-handling sequence as PruefeVerordnungAsync,
            // but sends only the prescription as its variable.
            using (var scope = _serviceProvider.CreateScope())
            {
                var client = scope.ServiceProvider.GetRequiredService<IGraphQLHttpClient>();
                var variables = new
                {
                    verordnung
                };

                return await new Func<object, Task<bool>>(
                    async (inputVariables) =>
                    {
                        try
                        {
                            // A token is still fetched per call, so repeated checks each pay the
                            // cost of token retrieval.
                            await client.PrepareTokenAsync(accountInfo.Registration, new List<string>()).ConfigureAwait(false);

                            var request = IsLangfristigerHeilmittelbedarfGQL.Request(inputVariables);
                            // The request is sent as a mutation, so the Mutation type is used to
                            // read the boolean answer.
                            var result = await client.SendMutationAsync<GraphTypes.Mutation>(request).ConfigureAwait(false);
                            if (result.Errors?.Length > 0)
                            {
                                throw new InvalidOperationException(result.Errors.First().Message);
                            }
                            return result.Data.isLangfristigerHeilmittelbedarf;
                        }
                        catch (Exception exception)
                        {
                            _logger.LogDebug(
                                exception,
                                $"Fehler bei der Kommunikation mit '{client.HttpClient.BaseAddress?.ToString()}'");
                            throw;
                        }
                    })
                    .Invoke(variables)
                    .ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Prüft die Behandlungstermine der Heilmittelverordnung
        /// </summary>
        /// <param name="verordnung">Heilmittelverordnung.</param>
        /// <returns>Objekt mit Testergebnissen</returns>
        public static async Task<IPruefergebnis> PruefeBehandlungstermineAsync(
            IAccountInfo accountInfo,
            GraphTypes.HeilmittelVerordnungInputType verordnung)
        {
            // Uses the same sequence as the other checks; the appointment check needs only the
            // single prescription, without the rest of the prescription case.
            using (var scope = _serviceProvider.CreateScope())
            {
                var client = scope.ServiceProvider.GetRequiredService<IGraphQLHttpClient>();
                var variables = new
                {
                    verordnung
                };

                return await new Func<object, Task<IPruefergebnis>>(
                    async (inputVariables) =>
                    {
                        try
                        {
                            await client.PrepareTokenAsync(accountInfo.Registration, new List<string>()).ConfigureAwait(false);

                            var request = PruefeBehandlungstermineGQL.Request(inputVariables);
                            // The response is read through the Mutation type, whose
                            // pruefeBehandlungstermine field carries the result.
                            var result = await client.SendMutationAsync<GraphTypes.Mutation>(request).ConfigureAwait(false);
                            if (result.Errors?.Length > 0)
                            {
                                throw new InvalidOperationException(result.Errors.First().Message);
                            }
                            return result.Data.pruefeBehandlungstermine;
                        }
                        catch (Exception exception)
                        {
                            _logger.LogDebug(
                                exception,
                                $"Fehler bei der Kommunikation mit '{client.HttpClient.BaseAddress?.ToString()}'");
                            throw;
                        }
                    })
                    .Invoke(variables)
                    .ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Holt die Liste der Diagnosegruppen ab
        /// </summary>
        /// <returns>Liste der Diagnosegruppen.</returns>
        public static async Task<IEnumerable<IDiagnosegruppe>> GetDiagnosegruppenAsync(IAccountInfo accountInfo)
        {
            // The only read operation in this class: it takes no input variables, so the lambda
            // has no parameter.
            using (var scope = _serviceProvider.CreateScope())
            {
                var client = scope.ServiceProvider.GetRequiredService<IGraphQLHttpClient>();
                return await new Func<Task<IEnumerable<IDiagnosegruppe>>>(async () =>
                    {
                        try
                        {
                            // Even a plain list query requires a fresh token for the caller's
                            // registration.
                            await client.PrepareTokenAsync(accountInfo.Registration, new List<string>()).ConfigureAwait(false);

                            var request = DiagnosegruppeListeGQL.Request();
                            // Unlike the other three methods, this one sends a GraphQL query
                            // instead of a mutation and reads the Query type.
                            var result = await client.SendQueryAsync<GraphTypes.Query>(request).ConfigureAwait(false);
                            if (result.Errors?.Length > 0)
                            {
                                throw new InvalidOperationException(result.Errors.First().Message);
                            }
                            // The list is returned exactly as deserialized; no filtering or
                            // copying happens here.
                            return result.Data.diagnosegruppeListe;
                        }
                        catch (Exception exception)
                        {
                            // Shares its log message format with the other methods, so log entries
                            // show only the endpoint address, not which operation failed.
                            _logger.LogDebug(
                                exception,
                                $"Fehler bei der Kommunikation mit '{client.HttpClient.BaseAddress?.ToString()}'");
                            throw;
                        }
                    })
                    .Invoke()
                    .ConfigureAwait(false);
            }
        }
    }
}
