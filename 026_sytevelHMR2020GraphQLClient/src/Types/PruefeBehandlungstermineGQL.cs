/*
 * Builds the pruefeBehandlungstermine mutation request for one Verordnung; the selected fields
 * match PruefergebnisType and, per Meldung, the referenzId, meldungsstufe, nummer and text of
 * MeldungType. Variables need a non-null verordnung entry; getPruefeBehandlungstermineGQL supplies
 * no variables, so they must be set afterwards.
 */
using GraphQL;

namespace sytevel.HMR2020.GraphQL.Client.Types
{
    public class PruefeBehandlungstermineGQL
    {
        public static GraphQLRequest Request(object variables = null) => new GraphQLRequest
        {
            Query = PruefeBehandlungstermineDocument,
            OperationName = "pruefeBehandlungstermine",
            Variables = variables
        };

        public static GraphQLRequest getPruefeBehandlungstermineGQL() => Request();
     
        public static string PruefeBehandlungstermineDocument = @"
        mutation pruefeBehandlungstermine($verordnung: HeilmittelVerordnungInputType!) {
          pruefeBehandlungstermine(verordnung: $verordnung) {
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
