/*
 * Builds the request for the LeitsymptomatikInfo list, selecting only kennung and bezeichnung, so
 * id and isDeleted of LeitsymptomatikInfoType stay unset; getLeitsymptomatikInfoListeGQL returns
 * the same request as Request().
 */
using GraphQL;

namespace sytevel.HMR2020.GraphQL.Client.Types
{
    public class LeitsymptomatikInfoListeGQL
    {
        public static GraphQLRequest Request() => new GraphQLRequest
        {
            Query = LeitsymptomatikInfoListeDocument,
            OperationName = "LeitsymptomatikInfoListe"
        };

        public static GraphQLRequest getLeitsymptomatikInfoListeGQL() => Request();

        public static string LeitsymptomatikInfoListeDocument = @"
        query LeitsymptomatikInfoListe {
          leitsymptomatikInfoListe {
            kennung
            bezeichnung
          }
        }
        ";
    }
}
