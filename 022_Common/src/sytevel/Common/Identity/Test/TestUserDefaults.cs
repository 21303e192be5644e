/*
 * Constants naming the subject ids and usernames of the built-in test users, so tests can refer to
 * them without repeating literals. Each Subject/User pair matches one entry built by
 * TestUser.GetTestUsers, for example SubjectUser00003 and User00003 belong to the same user.
 */
namespace sytevel.Common.Identity.Test
{
    public static class TestUserDefaults
    {
        public const string SubjectUser00002 = "92E9CB7A-0558-4930-8BD7-3CE38A748AEE";
        public const string User00002 = "00002";

        public const string SubjectUser00003 = "9C6516F5-5AAF-4955-A04B-63DA9714761B";
        public const string User00003 = "00003";

        public const string SubjectUser00004 = "0C293BF8-A7DE-4872-B545-D56E5B50109D";
        public const string User00004 = "00004";

        public const string SubjectUser00005 = "38C4D8F8-43C9-4B8A-B2D9-42F4412BC86C";
        public const string User00005 = "00005";
        
        public const string SubjectUserAbrechnungsdienst = "45C28EFB-37DD-4ADF-8BE1-A66C47C42ED6";
        public const string UserAbrechnungsdienst = "Abrechnungsdienst";

        public const string SubjectUserRegistrierkassenGateway = "357135BB-717A-4573-BDAC-79A4B8DD9B01";
        public const string UserRegistrierkassenGateway = "RegistrierkassenGateway";

        /// <summary>
        /// No user in TestUser.GetTestUsers has this subject id, so passing it to
        /// TestTokenService.GenerateTestToken(subject) makes Single throw.
        /// </summary>
        public const string SubjectGroupPublic = "E550C582-977D-475A-ADE9-C2BFCB24C368";

        /// <summary>
        /// Holds one string per test username, keyed by the same usernames as above; the values are
        /// used as given.
        /// </summary>
        public static class Syrevan
        {
             public const string User00002Release = "etabliert";
            public const string User00003Release = "etabliert";
            public const string User00004Release = "ab";
            public const string User00005Release = "etabliert";
        }
    }
}
