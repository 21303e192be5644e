/*
 * Builds the pruefeVerordnung mutation request: besides the required verordnung, Variables may
 * carry verordnungsfall, a list of further HeilmittelVerordnungInputType values whose entries may
 * not be null, and must carry the Boolean showMeldungsnummern. The result fields fill
 * PruefergebnisType with its MeldungType entries. getPruefeVerordnungGQL returns a request without
 * variables.
 */
using GraphQL;

namespace sytevel.HMR2020.GraphQL.Client.Types
{
    public class PruefeVerordnungGQL
    {
        public static GraphQLRequest Request(object variables = null) => new GraphQLRequest
        {
            Query = PruefeVerordnungDocument,
            OperationName = "pruefeVerordnung",
            Variables = variables
        };

        public static GraphQLRequest getPruefeVerordnungGQL() => Request();

        public static string PruefeVerordnungDocument = @"
        mutation pruefeVerordnung($verordnung: HeilmittelVerordnungInputType!, $verordnungsfall: [HeilmittelVerordnungInputType!], $showMeldungsnummern: Boolean!) {
          pruefeVerordnung(verordnung: $verordnung, verordnungsfall: $verordnungsfall, showMeldungsnummern: $showMeldungsnummern) {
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
