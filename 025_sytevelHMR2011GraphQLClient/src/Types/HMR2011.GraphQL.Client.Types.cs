/*
 * Holds the GraphQL documents the client sends, each with a factory that wraps it in a
 * GraphQLRequest carrying its operation name. The two list queries take no variables, while
 * pruefeVerordnung takes the variables object it is given.
 */
using GraphQL;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace sytevel.HMR2011.GraphQL.Client.Types
{
    public class IndikationListeGQL
    {
        public static GraphQLRequest Request()
        {
            return new GraphQLRequest
            {
                Query = IndikationListeDocument,
                OperationName = "IndikationListe"
            };
        }

        public static GraphQLRequest getIndikationListeGQL() => Request();

        public static string IndikationListeDocument = @"
        query IndikationListe {
          indikationListe {
            id
            schluessel
          }
        }
        ";
    }

    public class HeilmittelListeGQL
    {
        public static GraphQLRequest Request()
        {
            return new GraphQLRequest
            {
                Query = HeilmittelListeDocument,
                OperationName = "HeilmittelListe"
            };
        }

        public static GraphQLRequest getHeilmittelListeGQL() => Request();

        public static string HeilmittelListeDocument = @"
        query HeilmittelListe {
          heilmittelListe {
            id
            schluessel
          }
        }
        ";
    }

    public class PruefeVerordnungGQL
    {
        /// <summary>
        /// OperationName must equal the operation name inside the document. When variables are
        /// given, they must supply verordnung and showMeldungsnummern, which the document declares
        /// as non-null.
        /// </summary>
        public static GraphQLRequest Request(object variables = null)
        {
            return new GraphQLRequest
            {
                Query = PruefeVerordnungDocument,
                OperationName = "pruefeVerordnung",
                Variables = variables
            };
        }

        /// <summary>
        /// Returns the request without variables, so Variables has to be set before sending because
        /// $verordnung and $showMeldungsnummern are non-null.
        /// </summary>
        public static GraphQLRequest getPruefeVerordnungGQL() => Request();

        /// <summary>
        /// The selected field names must match the JsonProperty names on PruefergebnisType and
        /// MeldungType. Any field not selected here keeps its default value after deserialization.
        /// </summary>
        public static string PruefeVerordnungDocument = @"
        mutation pruefeVerordnung($verordnung: HeilmittelVerordnungInputType!, $regelfall: [HeilmittelVerordnungInputType!], $showMeldungsnummern: Boolean!) {
          pruefeVerordnung(verordnung: $verordnung, regelfall: $regelfall, showMeldungsnummern: $showMeldungsnummern) {
            id
            isGueltig
            meldungen {
              referenzId
              meldungsstufe
              nummer
              text
            }
            protokoll
          }
        }
        ";
    }
}
