/*
 * Builds the request for the full Diagnosegruppe list; the document selects id, kennung,
 * bezeichnung and buch to match DiagnosegruppeType, and OperationName must equal the operation
 * named in the document. getDiagnosegruppeListeGQL simply returns Request().
 */
using GraphQL;

namespace sytevel.HMR2020.GraphQL.Client.Types
{
    public class DiagnosegruppeListeGQL
    {
        public static GraphQLRequest Request() => new GraphQLRequest
        {
            Query = DiagnosegruppeListeDocument,
            OperationName = "DiagnosegruppeListe"
        };

        public static GraphQLRequest getDiagnosegruppeListeGQL() => Request();

        public static string DiagnosegruppeListeDocument = @"
        query DiagnosegruppeListe {
          diagnosegruppeListe {
            id
            kennung
            bezeichnung
            buch
          }
        }
        ";
    }
}
