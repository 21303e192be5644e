/*
 * Builds the request for the Heilmittel list, selecting only kennung and bezeichnung, so id and
 * isDeleted of HeilmittelType stay unset; getHeilmittelListeGQL returns the same request as
 * Request().
 */
using GraphQL;

namespace sytevel.HMR2020.GraphQL.Client.Types
{
    public class HeilmittelListeGQL
    {
        public static GraphQLRequest Request() => new GraphQLRequest
        {
            Query = HeilmittelListeDocument,
            OperationName = "HeilmittelListe"
        };

        public static GraphQLRequest getHeilmittelListeGQL() => Request();
        
        public static string HeilmittelListeDocument = @"
        query HeilmittelListe {
          heilmittelListe {
            kennung
            bezeichnung
          }
        }
        ";
    }
}
