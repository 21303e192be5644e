/*
 * Nests the JSON shapes exchanged with the GraphQL service. Query and Mutation mirror the response
 * data object, so a response deserialized into them fills the matching entity, list or
 * PruefergebnisType by the JsonProperty names. The *Type classes then expose those lowercase
 * strings through the Abstractions interfaces and parse ids into Guids on each access. The
 * *InputType classes go the other way: each GetInputObject reflects over its own public properties
 * and copies them into an ExpandoObject. The nested enums give the values those inputs and results
 * may hold.
 */
using Newtonsoft.Json;
using sytevel.Common.Data.Abstractions;
using sytevel.Common.Enumerations;
using sytevel.Common.Extensions;
using sytevel.HMR2020.GraphQL.Client.Abstractions;
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Reflection;

namespace sytevel.HMR2020.GraphQL.Client
{
    public class GraphTypes
    {
        /// <summary>
        /// Each property is named after a top-level query field; only the field a request selects
        /// gets filled, and the others stay null.
        /// </summary>
        public class Query
        {
            [JsonProperty("diagnosegruppe")]
            public DiagnosegruppeType diagnosegruppe { get; set; }

            [JsonProperty("diagnosegruppeListe")]
            public List<DiagnosegruppeType> diagnosegruppeListe { get; set; }

            [JsonProperty("heilmittel")]
            public HeilmittelType heilmittel { get; set; }

            [JsonProperty("heilmittelListe")]
            public List<HeilmittelType> heilmittelListe { get; set; }

            [JsonProperty("leitsymptomatikInfo")]
            public LeitsymptomatikInfoType leitsymptomatikInfo { get; set; }

            [JsonProperty("leitsymptomatikInfoListe")]
            public List<LeitsymptomatikInfoType> leitsymptomatikInfoListe { get; set; }
        }

        /// <summary>
        /// Response shape without an interface; the list document selects only kennung and
        /// bezeichnung, so id and isDeleted keep null and false there.
        /// </summary>
        public class LeitsymptomatikInfoType
        {
            [JsonProperty("bezeichnung")]
            public string bezeichnung { get; set; }

            [JsonProperty("id")]
            public string id { get; set; }

            [JsonProperty("isDeleted")]
            public bool isDeleted { get; set; }

            [JsonProperty("kennung")]
            public string kennung { get; set; }
        }

        /// <summary>
        /// Same shape as LeitsymptomatikInfoType; the list document also selects only kennung and
        /// bezeichnung, leaving id null and isDeleted false.
        /// </summary>
        public class HeilmittelType
        {
            [JsonProperty("bezeichnung")]
            public string bezeichnung { get; set; }

            [JsonProperty("id")]
            public string id { get; set; }

            [JsonProperty("isDeleted")]
            public bool isDeleted { get; set; }

            [JsonProperty("kennung")]
            public string kennung { get; set; }
        }

        /// <summary>
        /// Implements the interfaces explicitly, so the lowercase JSON properties stay the public
        /// surface and interface callers get the PascalCase view.
        /// </summary>
        public class DiagnosegruppeType : IDiagnosegruppe
        {
            [JsonProperty("bezeichnung")]
            public string bezeichnung { get; set; }

            [JsonProperty("buch")]
            public string buch { get; set; }

            [JsonProperty("id")]
            public string id { get; set; }

            [JsonProperty("isDeleted")]
            public bool isDeleted { get; set; }

            [JsonProperty("kennung")]
            public string kennung { get; set; }

            string ISupportBezeichnung.Kennung => this.kennung;

            string ISupportBezeichnung.Bezeichnung => this.bezeichnung;

            string IDiagnosegruppe.Buch => this.buch;

            /// <summary>
            /// Parsed on every access; Guid.Parse throws when id is null or not a Guid, which is
            /// why the list document selects id.
            /// </summary>
            Guid IEntity.Id => Guid.Parse(this.id);
        }

        /// <summary>
        /// Mirrors mutation response fields; isLangfristigerHeilmittelbedarf is a scalar field, so
        /// it maps straight to a bool, while the two checks return objects.
        /// </summary>
        public class Mutation
        {
            [JsonProperty("isLangfristigerHeilmittelbedarf")]
            public bool isLangfristigerHeilmittelbedarf { get; set; }

            [JsonProperty("pruefeVerordnung")]
            public PruefergebnisType pruefeVerordnung { get; set; }

            [JsonProperty("pruefeBehandlungstermine")]
            public PruefergebnisType pruefeBehandlungstermine { get; set; }
        }

        public class PruefergebnisType : IPruefergebnis
        {
            [JsonProperty("id")]
            public string id { get; set; }

            [JsonProperty("isGueltig")]
            public bool isGueltig { get; set; }

            [JsonProperty("meldungen")]
            public List<MeldungType> meldungen { get; set; }

            [JsonProperty("protokoll")]
            public List<string> protokoll { get; set; }

            /// <summary>
            /// Parses id each time the interface is used; both check documents select id for this
            /// reason.
            /// </summary>
            Guid IPruefergebnis.Id => Guid.Parse(this.id);

            bool IPruefergebnis.IsGueltig => this.isGueltig;

            /// <summary>
            /// The List&lt;MeldungType&gt; is handed out as IEnumerable&lt;IMeldung&gt; through
            /// interface covariance, without copying; a missing meldungen array yields null.
            /// </summary>
            IEnumerable<IMeldung> IPruefergebnis.Meldungen => this.meldungen;

            IEnumerable<string> IPruefergebnis.Protokoll => this.protokoll;
        }

        public class MeldungType : IMeldung
        {
            [JsonProperty("id")]
            public string id { get; set; }

            /// <summary>
            /// This is the nested GraphTypes.Meldungsstufe, which name lookup finds before any enum
            /// of the same name from the namespaces in use.
            /// </summary>
            [JsonProperty("meldungsstufe")]
            public Meldungsstufe meldungsstufe { get; set; }

            [JsonProperty("nummer")]
            public int nummer { get; set; }

            [JsonProperty("referenzId")]
            public string referenzId { get; set; }

            [JsonProperty("text")]
            public string text { get; set; }

            /// <summary>
            /// Guid.Parse throws for a null referenzId, so the check documents select referenzId
            /// for each Meldung.
            /// </summary>
            Guid IMeldung.ReferenzId => Guid.Parse(this.referenzId);

            /// <summary>
            /// Casts to Enum to reach the ConvertFromGraphQLEnum extension, which maps this
            /// GraphQL-side level onto the common Meldungsstufe type.
            /// </summary>
            Common.Enumerations.Meldungsstufe IMeldung.Meldungsstufe => ((Enum)this.meldungsstufe).ConvertFromGraphQLEnum<Common.Enumerations.Meldungsstufe>();

            int IMeldung.Nummer => this.nummer;

            string IMeldung.Text => this.text;

            Guid IEntity.Id => Guid.Parse(this.id);
        }

        /// <summary>
        /// Carries one Verordnung for the $verordnung variable; the properties have no JsonProperty
        /// names, so their C# names, spelled exactly as written, become the keys GetInputObject
        /// emits.
        /// </summary>
        public class HeilmittelVerordnungInputType
        {
            public string id { get; set; }

            public string fallnummer { get; set; }

            public string belegnummer { get; set; }

            /// <summary>
            /// [JsonRequired] also marks the property for GetInputObject, which always includes
            /// such properties, even when they are null or default.
            /// </summary>
            [JsonRequired]
            public Heilmittelbereich heilmittelbereich { get; set; }

            [JsonRequired]
            public Verordnungsart verordnungsart { get; set; }

            [JsonRequired]
            public Verordnungsbesonderheit verordnungsbesonderheit { get; set; }

            [JsonRequired]
            public DateTime datum { get; set; }

            [JsonRequired]
            public DateTime geburtsdatum { get; set; }

            [JsonRequired]
            public string arztnummer { get; set; }

            [JsonRequired]
            public List<string> iCD10 { get; set; }

            [JsonRequired]
            public string diagnosegruppe { get; set; }

            /// <summary>
            /// Optional and reference-typed: left out of the input object while null.
            /// </summary>
            public List<Leitsymptomatik> leitsymptomatiken { get; set; }

            [JsonRequired]
            public bool isDringlicherBehandlungsbedarf { get; set; }

            [JsonRequired]
            public Genehmigungsart genehmigungsart { get; set; }

            /// <summary>
            /// Nullable value type: Activator.CreateInstance(typeof(DateTime?)) yields null, so an
            /// unset date is omitted and a set one is included.
            /// </summary>
            public DateTime? genehmigungsdatum { get; set; }

            public string genehmigungsnummer { get; set; }

            public string frequenz { get; set; }

            /// <summary>
            /// Nested inputs go into the expando as these objects themselves; their own
            /// GetInputObject is not called here.
            /// </summary>
            public List<VerordnungspositionInputType> positionen { get; set; }

            public List<EinzelfallnachweisInputType> nachweise { get; set; }

            /// <summary>
            /// Builds a dynamic object whose keys are this instance's public property names;
            /// required properties always go in, the others only when they differ from their type's
            /// default.
            /// </summary>
            public object GetInputObject()
            {
                // https://docs.microsoft.com/de-de/dotnet/api/system.dynamic.expandoobject?view=netcore-3.1

                IDictionary<string, object> inputObject = new ExpandoObject();
                PropertyInfo[] propertyInfos = GetType().GetProperties(BindingFlags.Instance | BindingFlags.Public);

                foreach (PropertyInfo propertyInfo in propertyInfos)
                {
                    object propertyValue = propertyInfo.GetValue(this);
                    // Default for the property type: a freshly boxed zero value for value types,
                    // null for reference types and for Nullable<T>.
                    object defaultPropertyValue = propertyInfo.PropertyType.IsValueType ? Activator.CreateInstance(propertyInfo.PropertyType) : null;

                    // != compares object references, so two separately boxed values never match:
                    // non-nullable value types always pass, while null optionals are skipped.
                    // Example: with fallnummer null and frequenz set, fallnummer is dropped and
                    // frequenz kept; every non-nullable value property in these input types is
                    // required anyway.
                    if (propertyInfo.GetCustomAttributes(typeof(JsonRequiredAttribute), false).Length > 0 || propertyValue != defaultPropertyValue)
                    {
                        // Writing through IDictionary adds a dynamic member with exactly this
                        // name, so renaming a property changes the key sent.
                        inputObject[propertyInfo.Name] = propertyValue;
                    }
                }

                return inputObject;
            }
        }

        /// <summary>
        /// One position of a Verordnung; by the same rule menge, heilmittel and heilmittelart are
        /// always sent and frequenz only when not null.
        /// </summary>
        public class VerordnungspositionInputType
        {
            [JsonRequired]
            public int menge { get; set; }

            public string frequenz { get; set; }

            [JsonRequired]
            public HeilmittelInputType heilmittel { get; set; }

            [JsonRequired]
            public Heilmittelart heilmittelart { get; set; }

            /// <summary>
            /// Same reflection copy as the other input types; heilmittel is stored as the
            /// HeilmittelInputType object itself.
            /// </summary>
            public object GetInputObject()
            {
                // https://docs.microsoft.com/de-de/dotnet/api/system.dynamic.expandoobject?view=netcore-3.1

                IDictionary<string, object> inputObject = new ExpandoObject();
                PropertyInfo[] propertyInfos = GetType().GetProperties(BindingFlags.Instance | BindingFlags.Public);

                foreach (PropertyInfo propertyInfo in propertyInfos)
                {
                    object propertyValue = propertyInfo.GetValue(this);
                    object defaultPropertyValue = propertyInfo.PropertyType.IsValueType ? Activator.CreateInstance(propertyInfo.PropertyType) : null;

                    if (propertyInfo.GetCustomAttributes(typeof(JsonRequiredAttribute), false).Length > 0 || propertyValue != defaultPropertyValue)
                    {
                        inputObject[propertyInfo.Name] = propertyValue;
                    }
                }

                return inputObject;
            }
        }

        /// <summary>
        /// Identifies a Heilmittel by kurzbezeichnung alone; that property is required, so
        /// GetInputObject always returns a one-key object, even when kurzbezeichnung is null.
        /// </summary>
        public class HeilmittelInputType
        {
            [JsonRequired]
            public string kurzbezeichnung { get; set; }

            public object GetInputObject()
            {
                // https://docs.microsoft.com/de-de/dotnet/api/system.dynamic.expandoobject?view=netcore-3.1

                IDictionary<string, object> inputObject = new ExpandoObject();
                PropertyInfo[] propertyInfos = GetType().GetProperties(BindingFlags.Instance | BindingFlags.Public);

                foreach (PropertyInfo propertyInfo in propertyInfos)
                {
                    object propertyValue = propertyInfo.GetValue(this);
                    object defaultPropertyValue = propertyInfo.PropertyType.IsValueType ? Activator.CreateInstance(propertyInfo.PropertyType) : null;

                    if (propertyInfo.GetCustomAttributes(typeof(JsonRequiredAttribute), false).Length > 0 || propertyValue != defaultPropertyValue)
                    {
                        inputObject[propertyInfo.Name] = propertyValue;
                    }
                }

                return inputObject;
            }
        }

        /// <summary>
        /// One Einzelfallnachweis entry; termin and faktor are always sent, begruendung and
        /// heilmittel only when not null.
        /// </summary>
        public class EinzelfallnachweisInputType
        {
            [JsonRequired]
            public DateTime termin { get; set; }

            [JsonRequired]
            public int faktor { get; set; }

            public string begruendung { get; set; }

            public HeilmittelInputType heilmittel { get; set; }

            public object GetInputObject()
            {
                // https://docs.microsoft.com/de-de/dotnet/api/system.dynamic.expandoobject?view=netcore-3.1

                IDictionary<string, object> inputObject = new ExpandoObject();
                PropertyInfo[] propertyInfos = GetType().GetProperties(BindingFlags.Instance | BindingFlags.Public);

                foreach (PropertyInfo propertyInfo in propertyInfos)
                {
                    object propertyValue = propertyInfo.GetValue(this);
                    object defaultPropertyValue = propertyInfo.PropertyType.IsValueType ? Activator.CreateInstance(propertyInfo.PropertyType) : null;

                    if (propertyInfo.GetCustomAttributes(typeof(JsonRequiredAttribute), false).Length > 0 || propertyValue != defaultPropertyValue)
                    {
                        inputObject[propertyInfo.Name] = propertyValue;
                    }
                }

                return inputObject;
            }
        }

        /// <summary>
        /// This and the following enums keep upper-case member names with explicit values; renaming
        /// a member changes the name used wherever the value is written or read by name.
        /// </summary>
        public enum Genehmigungsart
        {
            KEINE = 0,
            AUSSERHALB_REGELFALL = 1,
            LANGFRISTIG = 2,
        }

        public enum Heilmittelart
        {
            VORRANGIG = 0,
            ERGAENZEND = 1,
        }

        public enum Heilmittelbereich
        {
            KEINER = 0,
            PHYSIOTHERAPIE = 1,
            PODOLOGIE = 2,
            LOGOPAEDIE = 3,
            ERGOTHERAPIE = 4,
            ERNAEHRUNGSTHERAPIE = 5,
        }

        public enum Leitsymptomatik
        {
            KEINE = 0,
            X = 1,
            C = 2,
            B = 3,
            A = 4,
        }

        /// <summary>
        /// GraphQL-side levels, including INTERN; MeldungType converts values of this enum, not of
        /// Enumerations.Meldungsstufe, into the common Meldungsstufe.
        /// </summary>
        public enum Meldungsstufe
        {
            INFORMATION = 0,
            WARNUNG = 1,
            FEHLER = 2,
            INTERN = 3,
        }

        public enum Verordnungsart
        {
            KEINE = 0,
            ERSTVERORDNUNG = 1,
            FOLGEVERORDNUNG = 2,
            ORIENTIERENDE_BEHANDLUNGSMENGE = 3,
            BESONDERER_UND_LANGFRISTIGER_BEDARF = 4,
            BLANKOVERORDNUNG = 5,
            AUSSERHALB_REGELFALL = 6,
        }

        public enum Verordnungsbesonderheit
        {
            KEINE = 0,
            ZAHNARZT = 1,
            SCHWANGERSCHAFT = 2,
            ENTLASSMANAGEMENT = 3,
            TERMINSERVICESTELLE = 4
        }
    }
}
