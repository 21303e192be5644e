/*
 * Sends a pruefeVerordnung GraphQL mutation and returns its result as IPruefergebnis. The static
 * constructor builds one private service provider from hmr2011settings.json, registering settings,
 * NLog, the test token service and the GraphQL client. It then caches a logger and two settings
 * flags in static fields. Each PruefeVerordnungAsync call opens its own DI scope, resolves the
 * HTTP client, prepares a token, and sends the mutation with the inputs and the flag as variables.
 * GraphQL errors are turned into an exception. GraphTypes holds the Newtonsoft.Json shapes for the
 * response and for the input objects sent as variables.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using GraphQL;
using GraphQL.Client.Abstractions;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Newtonsoft.Json;
using sytevel.Common.Core.CloudService.Interfaces;
using sytevel.Common.Data.Abstractions;
using sytevel.Common.Extensions;
using sytevel.Common.GraphQL.Client.Abstractions;
using sytevel.Common.GraphQL.Client.Extensions;
using sytevel.Common.Enumerations;
using sytevel.Common.IdentityServer.Test.Extensions;
using sytevel.Common.Logging.Extensions;
using sytevel.Config.Service.Core.CloudService;
using sytevel.HMR2011.GraphQL.Client.Abstractions;
using sytevel.HMR2011.GraphQL.Client.Settings;
using sytevel.HMR2011.GraphQL.Client.Types;

namespace sytevel.HMR2011.GraphQL.Client
{
    public static class HMR2011Client
    {
        private static readonly Microsoft.Extensions.Logging.ILogger _logger;
        private static readonly IServiceProvider _serviceProvider;
        /// <summary>
        /// Both flags are copied once from the options during type initialization and are readonly,
        /// so they keep those values for the life of the process.
        /// </summary>
        private static readonly Boolean _useLegacyMode;
        private static readonly Boolean _showMeldungsnummern;

        /// <summary>
        /// Runs once, before the first use of any member. If the settings file is missing or a
        /// required service is not registered, the exception surfaces as a
        /// TypeInitializationException, and every later access to the class fails the same way.
        /// </summary>
        static HMR2011Client()
        {
            if (_serviceProvider is null)
                _serviceProvider = CreateServiceProvider(ConfigureServices);
            _logger = _serviceProvider.GetRequiredService<ILoggerFactory>().CreateLogger("HMR2011Client");
            // Keys absent from the bound section keep the HMR2011Settings defaults: legacy mode
            // on, message numbers off.
            _useLegacyMode = _serviceProvider.GetRequiredService<IOptions<HMR2011Settings>>().Value.UseLegacyMode;
            _showMeldungsnummern = _serviceProvider.GetRequiredService<IOptions<HMR2011Settings>>().Value.ShowMeldungsnummern;

            _logger.LogDebug("HMR2011Client initialisiert: UseLegacyMode: {0}", _useLegacyMode);
        }

        /// <summary>
        /// Fills a fresh collection through the callback and builds a root provider from it. A null
        /// callback throws ArgumentNullException before anything is registered.
        /// </summary>
        private static ServiceProvider CreateServiceProvider(Action<IServiceCollection> configureServices)
        {
            if (configureServices is null)
                throw new ArgumentNullException(nameof(configureServices));

            var services = new ServiceCollection();
            configureServices(services);
            return services.BuildServiceProvider();
        }

        private static void ConfigureServices(IServiceCollection services)
        {
            var cloudServiceSettings = new sytevel.Config.Service.Core.CloudService.Settings();

            // The file is read from the directory named by the cloud service settings. With
            // optional: false, a missing file throws while building. reloadOnChange refreshes only
            // the bound options, not the values already copied into the static fields.
            var configuration = new ConfigurationBuilder()
                .SetBasePath(cloudServiceSettings.Konfigurationsverzeichnis)
                .AddJsonFile("hmr2011settings.json", optional: false, reloadOnChange: true)
                .Build();

            // Binds by the class name, so the JSON section key must be exactly HMR2011Settings.
            services.Configure<HMR2011Settings>(configuration.GetSection(nameof(HMR2011Settings)));

            services.AddNLog(configuration);

            services.AddTestTokenService(configuration);
            // PruefeVerordnungAsync resolves IGraphQLHttpClient from this registration.
            services.AddGraphQLClient(configuration);
        }

        /// <summary>
        /// Reports the value read at type initialization, not any later edit of the settings file.
        /// </summary>
        public static Boolean UseLegacyMode() => _useLegacyMode;

        /// <summary>
        /// Sends one pruefeVerordnung mutation for verordnung plus the regelfall sequence and
        /// returns the deserialized PruefergebnisType as IPruefergebnis. Any failure, including a
        /// GraphQL error, is logged at debug level with the client's base address and then rethrown
        /// to the caller.
        /// </summary>
        public static async Task<IPruefergebnis?> PruefeVerordnungAsync(IAccountInfo accountInfo, GraphTypes.HeilmittelVerordnungInputType verordnung, IEnumerable<GraphTypes.HeilmittelVerordnungInputType> regelfall)
        {
            // A new scope per call gives each request its own scoped services. They are disposed
            // when the using block ends, which happens after the awaited result is back.
            using (var scope = _serviceProvider.CreateScope())
            {
                var client = scope.ServiceProvider.GetRequiredService<IGraphQLHttpClient>();

                // The property names of this anonymous object become the GraphQL variable names.
                // They must match $verordnung, $regelfall and $showMeldungsnummern in
                // PruefeVerordnungDocument. The cached setting supplies showMeldungsnummern, which
                // the document declares as a non-null Boolean.
                var inputVariables = new { verordnung, regelfall, showMeldungsnummern = _showMeldungsnummern };
                // The lambda is created and invoked at once with inputVariables. Its parameter
                // shadows the outer local, so the request is built from that same object.
                var pruefergebnis = await new Func<object, Task<IPruefergebnis?>>(async (inputVariables) =>
                {
                    try
                    {
                        var registration = accountInfo.Registration;
                        var scopes = new List<String>();

                        // The token step is awaited before the request is built, using the
                        // account's registration and an empty scope list. A failure here reaches
                        // the catch like any other failure.
                        await client.PrepareTokenAsync(registration, scopes).ConfigureAwait(false);

                        var request = PruefeVerordnungGQL.Request(inputVariables);
                        var response = await client.SendMutationAsync<GraphTypes.Mutation>(request).ConfigureAwait(false);
                        // When Errors is null, the ?. makes the comparison false and the data is
                        // returned. When there are errors, only the first error's message is
                        // carried into the exception.
                        if (response.Errors?.Length > 0)
                            throw new InvalidOperationException(response.Errors.First().Message);

                        // The result is handed out through its IPruefergebnis view, whose Id
                        // parses the string id on every read.
                        return response.Data.pruefeVerordnung;
                    }
                    catch (Exception ex)
                    {
                        // throw; keeps the original stack trace, so callers see the exception from
                        // the token step, the transport or the error check, not one raised here.
                        _logger.LogDebug(ex, $"Fehler bei der Kommunikation mit '{client.HttpClient.BaseAddress}'");
                        throw;
                    }

                }).Invoke(inputVariables).ConfigureAwait(false);

                return pruefergebnis;
            }
        }
    }

    /// <summary>
    /// The nested classes and enums mirror the GraphQL schema. Response types carry JsonProperty
    /// names that match the selected fields, and the input types are passed as mutation variables.
    /// </summary>
    public class GraphTypes
    {
        /// <summary>
        /// The shown list documents select only id and schluessel, so isDeleted stays false on
        /// items filled from them.
        /// </summary>
        public class Query
        {
            [JsonProperty("heilmittel")]
            public HeilmittelType heilmittel { get; set; }

            [JsonProperty("heilmittelListe")]
            public List<HeilmittelType> heilmittelListe { get; set; }

            [JsonProperty("indikation")]
            public IndikationType indikation { get; set; }

            [JsonProperty("indikationListe")]
            public List<IndikationType> indikationListe { get; set; }
        }

        public class IndikationType
        {
            [JsonProperty("id")]
            public String id { get; set; }

            [JsonProperty("isDeleted")]
            public Boolean isDeleted { get; set; }

            [JsonProperty("schluessel")]
            public String schluessel { get; set; }
        }

        public enum Meldungsstufe
        {
            INFORMATION,
            WARNUNG,
            FEHLER
        }

        public enum Leistungserbringergruppe
        {
            PHYSIOTHERAPIE,
            PODOLOGIE,
            ERGOTHERAPIE,
            LOGOPAEDIE
        }

        /// <summary>
        /// The explicit values give VERTRAGSARZT 0, ENTLASSMANAGEMENT 1 and VERTRAGSZAHNARZT 9. The
        /// other enums number from 0 in declaration order.
        /// </summary>
        public enum Verordnungsgruppe
        {
            VERTRAGSARZT,
            ENTLASSMANAGEMENT = 1,
            VERTRAGSZAHNARZT = 9,
        }

        public enum Katalogstufe
        {
            ERSTVERORDNUNG,
            FOLGEVERORDNUNG,
            AUSSERHALB_DES_REGELFALLS,
        }

        public enum Heilmittelart
        {
            VORRANGIG,
            ERGAENZEND,
            OPTIONAL,
        }
        public enum Genehmigungsart
        {
            KEINE,
            EINZELFALLGENEHMIGUNG,
            LANGFRISTIGE_GENEHMIGUNG,
        }


        public class HeilmittelType
        {
            [JsonProperty("id")]
            public String id { get; set; }

            [JsonProperty("isDeleted")]
            public Boolean isDeleted { get; set; }

            [JsonProperty("schluessel")]
            public String schluessel { get; set; }
        }

        public class Mutation
        {
            [JsonProperty("pruefeVerordnung")]
            public PruefergebnisType pruefeVerordnung { get; set; }
        }

        public class PruefergebnisType : IPruefergebnis
        {
            [JsonProperty("id")]
            public String id { get; set; }

            [JsonProperty("isGueltig")]
            public Boolean isGueltig { get; set; }

            [JsonProperty("meldungen")]
            public List<MeldungType> meldungen { get; set; }

            [JsonProperty("protokoll")]
            public List<String> protokoll { get; set; }

            /// <summary>
            /// Guid.Parse runs on every read. It throws FormatException for a string that is not a
            /// Guid and ArgumentNullException when id is null.
            /// </summary>
            Guid IPruefergebnis.Id => Guid.Parse(id);
            Boolean IPruefergebnis.IsGueltig => isGueltig;
            /// <summary>
            /// The lists are returned as they are, so a missing meldungen or protokoll field comes
            /// out as null, which the nullable interface properties allow.
            /// </summary>
            IEnumerable<IMeldung> IPruefergebnis.Meldungen => meldungen;
            IEnumerable<String> IPruefergebnis.Protokoll => protokoll;

        }

        public class MeldungType : IMeldung
        {
            [JsonProperty("id")]
            public String id { get; set; }

            [JsonProperty("meldungsstufe")]
            public GraphTypes.Meldungsstufe meldungsstufe { get; set; }

            [JsonProperty("nummer")]
            public Int32 nummer { get; set; }

            [JsonProperty("referenzId")]
            public String referenzId { get; set; }

            [JsonProperty("text")]
            public String text { get; set; }

            /// <summary>
            /// ReferenzId and Id are parsed from strings on every read. Meldungsstufe converts the
            /// GraphQL enum to the common enumeration through ConvertFromGraphQLEnum.
            /// </summary>
            Guid IMeldung.ReferenzId => Guid.Parse(referenzId);
            Common.Enumerations.Meldungsstufe IMeldung.Meldungsstufe => meldungsstufe.ConvertFromGraphQLEnum<Common.Enumerations.Meldungsstufe>();
            Int32 IMeldung.Nummer => nummer;
            String IMeldung.Text => text;
            Guid IEntity.Id => Guid.Parse(id);
        }

        /// <summary>
        /// Used for both the verordnung variable and each regelfall entry. Newtonsoft.Json requires
        /// the JsonRequired properties to be present when it deserializes into this type, while the
        /// nullable ones may be left unset.
        /// </summary>
        public class HeilmittelVerordnungInputType
        {

            public String? id { get; set; }

            public String? fallnummer { get; set; }

            public String? belegnummer { get; set; }

            [JsonRequired]
            public GraphTypes.Leistungserbringergruppe leistungserbringergruppe { get; set; }

            [JsonRequired]
            public GraphTypes.Verordnungsgruppe verordnungsgruppe { get; set; }

            [JsonRequired]
            public DateTime datum { get; set; }

            [JsonRequired]
            public DateTime geburtsdatum { get; set; }

            public DateTime? spaetesterBehandlungsbeginn { get; set; }

            public List<GraphTypes.EinzelfallnachweisInputType>? nachweise { get; set; }

            [JsonRequired]
            public GraphTypes.Katalogstufe katalogstufe { get; set; }

            public String? indikation { get; set; }

            public List<String>? iCD10 { get; set; }

            public List<GraphTypes.VerordnungspositionInputType>? positionen { get; set; }

            [JsonRequired]
            public Boolean useVirtuelleErstverordnung { get; set; }

            [JsonRequired]
            public GraphTypes.Genehmigungsart genehmigungsart { get; set; }

            public DateTime? genehmigungsdatum { get; set; }

            public String? genehmigungsnummer { get; set; }

            /// <summary>
            /// Copies public instance properties into an ExpandoObject keyed by the C# property
            /// name. JsonRequired properties are always copied. Any other property is copied only
            /// when value != defValue, where defValue comes from Activator.CreateInstance for value
            /// types and is null otherwise. A null reference-type property, for example an unset
            /// indikation, is therefore left out.
            /// </summary>
            public object GetInputObject()
            {
                IDictionary<string, object> eo = new System.Dynamic.ExpandoObject();
                foreach (var prop in GetType().GetProperties(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public))
                {
                    var value = prop.GetValue(this);
                    var defValue = prop.PropertyType.IsValueType ? Activator.CreateInstance(prop.PropertyType) : null;
                    var attr = prop.GetCustomAttributes(typeof(JsonRequiredAttribute), false);
                    if (attr.Length > 0 || value != defValue)
                        eo[prop.Name] = value;
                }

                return eo;
            }
        }

        public class EinzelfallnachweisInputType
        {

            [JsonRequired]
            public DateTime termin { get; set; }

            public GraphTypes.HeilmittelInputType? heilmittel { get; set; }

            /// <summary>
            /// Uses the same copying scheme: termin is always copied, and heilmittel only when it
            /// is not null.
            /// </summary>
            public object GetInputObject()
            {
                IDictionary<string, object> eo = new System.Dynamic.ExpandoObject();
                foreach (var prop in GetType().GetProperties(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public))
                {
                    var value = prop.GetValue(this);
                    var defValue = prop.PropertyType.IsValueType ? Activator.CreateInstance(prop.PropertyType) : null;
                    var attr = prop.GetCustomAttributes(typeof(JsonRequiredAttribute), false);
                    if (attr.Length > 0 || value != defValue)
                        eo[prop.Name] = value;
                }

                return eo;
            }
        }

        public class HeilmittelInputType
        {

            public String? kurzbezeichnung { get; set; }

            /// <summary>
            /// kurzbezeichnung is copied only when it is not null, so an unset instance yields an
            /// empty object.
            /// </summary>
            public object GetInputObject()
            {
                IDictionary<string, object> eo = new System.Dynamic.ExpandoObject();
                foreach (var prop in GetType().GetProperties(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public))
                {
                    var value = prop.GetValue(this);
                    var defValue = prop.PropertyType.IsValueType ? Activator.CreateInstance(prop.PropertyType) : null;
                    var attr = prop.GetCustomAttributes(typeof(JsonRequiredAttribute), false);
                    if (attr.Length > 0 || value != defValue)
                        eo[prop.Name] = value;
                }

                return eo;
            }
        }

        public class VerordnungspositionInputType
        {

            [JsonRequired]
            public Int32 menge { get; set; }

            public String? frequenz { get; set; }

            public GraphTypes.HeilmittelInputType? heilmittel { get; set; }

            [JsonRequired]
            public GraphTypes.Heilmittelart heilmittelart { get; set; }

            /// <summary>
            /// menge and heilmittelart are always copied as required; frequenz and heilmittel are
            /// copied only when they are not null.
            /// </summary>
            public object GetInputObject()
            {
                IDictionary<string, object> eo = new System.Dynamic.ExpandoObject();
                foreach (var prop in GetType().GetProperties(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public))
                {
                    var value = prop.GetValue(this);
                    var defValue = prop.PropertyType.IsValueType ? Activator.CreateInstance(prop.PropertyType) : null;
                    var attr = prop.GetCustomAttributes(typeof(JsonRequiredAttribute), false);
                    if (attr.Length > 0 || value != defValue)
                        eo[prop.Name] = value;
                }

                return eo;
            }
        }
    }
}
