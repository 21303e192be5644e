/*
 * Provides the fixed set of test users that TestTokenService looks up by subject id or by username
 * and password. GetTestUsers builds six users with subject ids, usernames, a shared password and
 * claim lists. After building them it appends home_directory and settings_file claims to each.
 * TestUserDefaults mirrors the same subject ids and usernames as constants.
 */
using System.Collections.Generic;
using System.Security.Claims;
using IdentityModel;
using sytevel.Common.Identity.Abstractions;
using static sytevel.Common.Authorization.AuthorizationDefaults;

namespace sytevel.Common.IdentityServer.Test
{
    public class TestUser : IUser
    {
        public string SubjectId { get; set; } = string.Empty;
        public string Username { get; set; } = string.Empty;
        public string Password { get; set; } = string.Empty;
        public bool IsActive { get; set; } = true;
        /// <summary>
        /// The default set uses IdentityModel's ClaimComparer, so claims it deems equal are stored
        /// once. Every user in GetTestUsers replaces this with a List, where duplicates would be
        /// kept.
        /// </summary>
        public ICollection<Claim> Claims { get; set; } = new HashSet<Claim>(new ClaimComparer());

        /// <summary>
        /// Builds new instances on every call, so changes a caller makes to returned users or their
        /// claims do not carry over to later calls.
        /// </summary>
        public static IEnumerable<IUser> GetTestUsers()
        {
            var testUsers = new List<IUser>();

            // This user is the only one marked inactive and the only one with role
            // AbrechnungsdienstBenutzer; lookups in TestTokenService still find it.
            testUsers.Add(new TestUser
            {
                SubjectId = "92E9CB7A-0558-4930-8BD7-3CE38A748AEE",
                Username = "00002",
                Password = "abc-123",
                IsActive = false,
                Claims = new List<Claim>()
                {
                    new Claim("sub", "92E9CB7A-0558-4930-8BD7-3CE38A748AEE"),
                    new Claim("name", "Muster Lisa"),
                    new Claim("email", "00002@localhost.local"),
                    new Claim("preferred_username", "00002"),
                    new Claim("role", RoleDefaults.Benutzer.ToString()),
                    new Claim("role", RoleDefaults.AbrechnungsdienstBenutzer.ToString()),
                    new Claim("license", "C2 U2 1.2.1.0.1 DHM-")
                }
            });

            testUsers.Add(new TestUser
            {
                SubjectId = "9C6516F5-5AAF-4955-A04B-63DA9714761B",
                Username = "00003",
                Password = "abc-123",
                IsActive = true,
                Claims = new List<Claim>()
                {
                    new Claim("sub", "9C6516F5-5AAF-4955-A04B-63DA9714761B"),
                    new Claim("name", "Muster Max"),
                    new Claim("email", "00003@localhost.local"),
                    new Claim("preferred_username", "00003"),
                    new Claim("role", RoleDefaults.Benutzer.ToString()),
                    new Claim("license", "C5 U10 2.2.1.0.1 DHM-")
                }
            });

            // Besides Betriebsleiter, this user holds a role claim whose value equals the subject
            // id of user 00002.
            testUsers.Add(new TestUser
            {
                SubjectId = "0C293BF8-A7DE-4872-B545-D56E5B50109D",
                Username = "00004",
                Password = "abc-123",
                IsActive = true,
                Claims = new List<Claim>()
                {
                    new Claim("sub", "0C293BF8-A7DE-4872-B545-D56E5B50109D"),
                    new Claim("name", "Muster Hans"),
                    new Claim("email", "00004@localhost.local"),
                    new Claim("preferred_username", "00004"),
                    new Claim("role", RoleDefaults.Benutzer.ToString()),
                    new Claim("role", RoleDefaults.Betriebsleiter.ToString()),
                    new Claim("role", "92E9CB7A-0558-4930-8BD7-3CE38A748AEE"),
                    new Claim("license", "C1 U2 1.1.1.0.1 DHM-")
                }
            });

            // Same license as user 00002, plus the extra role Mailversand.
            testUsers.Add(new TestUser
            {
                SubjectId = "38C4D8F8-43C9-4B8A-B2D9-42F4412BC86C",
                Username = "00005",
                Password = "abc-123",
                IsActive = true,
                Claims = new List<Claim>()
                {
                    new Claim("sub", "38C4D8F8-43C9-4B8A-B2D9-42F4412BC86C"),
                    new Claim("name", "Muster Sabine"),
                    new Claim("email", "00005@localhost.local"),
                    new Claim("preferred_username", "00005"),
                    new Claim("role", RoleDefaults.Benutzer.ToString()),
                    new Claim("role", RoleDefaults.Betriebsleiter.ToString()),
                    new Claim("role", "Mailversand"),
                    new Claim("license", "C2 U2 1.2.1.0.1 DHM-")
                }
            });


            // This account and RegistrierkassenGateway carry no license claim, unlike the four
            // numbered users.
            testUsers.Add(new TestUser
            {
                SubjectId = "45C28EFB-37DD-4ADF-8BE1-A66C47C42ED6",
                Username = "Abrechnungsdienst",
                Password = "abc-123",
                IsActive = true,
                Claims = new List<Claim>()
                {
                    new Claim("sub", "45C28EFB-37DD-4ADF-8BE1-A66C47C42ED6"),
                    new Claim("name", "Abrechnungsdienst"),
                    new Claim("email", "Abrechnungsdienst@localhost.local"),
                    new Claim("preferred_username", "Abrechnungsdienst"),
                    new Claim("role", RoleDefaults.Benutzer.ToString()),
                    new Claim("role", RoleDefaults.AbrechnungsdienstService.ToString())
                }
            });

            testUsers.Add(new TestUser
            {
                SubjectId = "357135BB-717A-4573-BDAC-79A4B8DD9B01",
                Username = "RegistrierkassenGateway",
                Password = "abc-123",
                IsActive = true,
                Claims = new List<Claim>()
                {
                    new Claim("sub", "357135BB-717A-4573-BDAC-79A4B8DD9B01"),
                    new Claim("name", "RegistrierkassenGateway"),
                    new Claim("email", "RegistrierkassenGateway@localhost.local"),
                    new Claim("preferred_username", "RegistrierkassenGateway"),
                    new Claim("role", RoleDefaults.Benutzer.ToString()),
                    new Claim("role", RoleDefaults.RegistrierkassenGateway.ToString()),
                }
            });

            // Claims is a List here, so Add appends. The home directory is built from the
            // username, for example user 00003 gets \\fileserver.example\00003$, while
            // settings_file is identical for every user.
            foreach (var user in testUsers)
            {
                user.Claims.Add(new Claim("home_directory", @"\\fileserver.example\" + user.Username + "$"));
                user.Claims.Add(new Claim("settings_file", @"\\fileserver.example\profile$\konfiguration\sftsettings.json"));
            }

            return testUsers;
        }
    }
}
