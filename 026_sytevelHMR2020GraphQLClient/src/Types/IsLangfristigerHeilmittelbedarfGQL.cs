/*
 * Builds the isLangfristigerHeilmittelbedarf mutation request, whose scalar Boolean result fits
 * Mutation.isLangfristigerHeilmittelbedarf. Variables must carry a non-null verordnung;
 * getIsLangfristigerHeilmittelbedarfGQL passes none, so Variables has to be set before sending.
 */
using GraphQL;

namespace sytevel.HMR2020.GraphQL.Client.Types
{
    public class IsLangfristigerHeilmittelbedarfGQL
    {
        public static GraphQLRequest Request(object variables = null) => new GraphQLRequest
        {
            Query = IsLangfristigerHeilmittelbedarfDocument,
            OperationName = "isLangfristigerHeilmittelbedarf",
            Variables = variables
        };

        public static GraphQLRequest getIsLangfristigerHeilmittelbedarfGQL() => Request();

        public static string IsLangfristigerHeilmittelbedarfDocument = @"
        mutation isLangfristigerHeilmittelbedarf($verordnung: HeilmittelVerordnungInputType!) {
          isLangfristigerHeilmittelbedarf(verordnung: $verordnung)
        }
        ";
    }
}
