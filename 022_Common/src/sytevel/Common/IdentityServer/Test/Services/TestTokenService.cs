/*
 * Issues signed HS256 JWTs for tests. Each public method builds a claim list, either from the
 * fixed TestUser list, from an anonymous default, or from a username plus roles, and passes it to
 * GenerateToken. GenerateToken signs with the symmetric key set up in the constructor, uses
 * localhost as issuer and audience, and sets expiry from TokenLifetime. Impersonation reads the
 * caller's current token from the HTTP context so it can be attached to the new one.
 */
using System;
using System.Collections.Generic;
using System.IdentityModel.Tokens.Jwt;
using System.Linq;
using System.Security.Claims;
using System.Text;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Microsoft.IdentityModel.Tokens;
using sytevel.Common.Authorization.Abstractions;
using sytevel.Common.Authorization.Extensions;
using sytevel.Common.Extensions;
using sytevel.Common.Identity.Abstractions;
using sytevel.Common.IdentityServer.Test.Settings;
using static sytevel.Common.Authorization.AuthorizationDefaults;

namespace sytevel.Common.IdentityServer.Test.Services
{
    internal class TestTokenService : ITestTokenService
    {
        private readonly IHttpContextAccessor _httpContextAccessor;
        private readonly ILogger<TestTokenService> _logger;
        private readonly IOptions<TestTokenServiceSettings> _options;

        public TestTokenService(IHttpContextAccessor httpContextAccessor, IOptions<TestTokenServiceSettings> options,
            ILogger<TestTokenService> logger)
        {
            _httpContextAccessor = httpContextAccessor;
            _options = options;
            _logger = logger;
            // The key bytes come from a fixed string, so every instance signs with the same key
            // and a validator given that key can check tokens from any instance.
            SecurityKey = new SymmetricSecurityKey(Encoding.ASCII.GetBytes("UseForUnitTestsOnly"));
            SecurityKey.KeyId = "1";
            // GenerateToken builds its own credentials with the full HMAC-SHA256 algorithm URI;
            // both use this same key.
            SigningCredentials = new SigningCredentials(SecurityKey, "HS256");
        }

        public SecurityKey SecurityKey { get; }
        public string Issuer => "https://localhost";
        public string Audience => "https://localhost";
        public SigningCredentials SigningCredentials { get; }

        public JwtSecurityToken GenerateTestToken(string subject)
        {
            var claims = new List<Claim>();

            // Null, empty or the all-zero GUID in any letter case yields anonymous claims with
            // role Benutzer. Any other subject needs exactly one test user whose SubjectId matches
            // ignoring case, otherwise Single throws InvalidOperationException.
            if (string.IsNullOrEmpty(subject) || subject.Equals(Guid.Empty.ToString(), StringComparison.OrdinalIgnoreCase))
            {
                claims.Add(new Claim("sub", Guid.Empty.ToString()));
                claims.Add(new Claim("preferred_username", "Anonymous"));
                claims.Add(new Claim("name", "Anonymous"));
                claims.Add(new Claim("role", RoleDefaults.Benutzer.ToString()));
            }
            else
                claims = TestUser.GetTestUsers().Single(u => u.SubjectId.Equals(subject, StringComparison.OrdinalIgnoreCase)).Claims.ToList();

            return GenerateToken(claims);
        }

        /// <summary>
        /// Username and password are both compared ignoring case, so "00003" with "ABC-123"
        /// matches. IsActive is not checked, so inactive user 00002 still gets a token.
        /// </summary>
        public JwtSecurityToken GenerateTestToken(string username, string password)
        {
            var claims = TestUser.GetTestUsers().Single(u => u.Username.Equals(username, StringComparison.OrdinalIgnoreCase) && u.Password.Equals(password, StringComparison.OrdinalIgnoreCase)).Claims.ToList();
            return GenerateToken(claims);
        }

        public JwtSecurityToken GenerateImpersonatedTestToken(string username, string password)
        {
            var impersonatedTestUser = TestUser.GetTestUsers().Single(u => u.Username.Equals(username, StringComparison.OrdinalIgnoreCase) && u.Password.Equals(password, StringComparison.OrdinalIgnoreCase));

            var claims = impersonatedTestUser.Claims.ToList();

            // The caller's subject is read only when a request with an Authorization header
            // exists; without an HttpContext or header it stays null.
            var subject = _httpContextAccessor.HttpContext?.Request.Headers.ContainsKey("Authorization") == true ? _httpContextAccessor.GetSubject() : null;

            if (!string.IsNullOrEmpty(subject))
            {
                // OriginToken is added only for a signed-in caller different from the impersonated
                // user. For example, signed in as 00004 and impersonating 00003, the new token
                // carries 00004's raw JWT; if 00003 impersonates itself, the token has no
                // OriginToken.
                if (!impersonatedTestUser.SubjectId.Equals(subject, StringComparison.OrdinalIgnoreCase))
                {
                    var originToken = _httpContextAccessor.GetJwtSecurityToken().RawData;
                    claims.Add(new Claim("OriginToken", originToken));
                }
            }

            return GenerateToken(claims);
        }

        /// <summary>
        /// The sub claim comes from ToPseudoGuid when the username passes
        /// IsValidMandantennummer(false), otherwise it is the all-zero GUID. Benutzer is always
        /// added, then one role claim per entry in roles, duplicates included; a null roles
        /// sequence throws at the foreach.
        /// </summary>
        public JwtSecurityToken GenerateTestToken(string username, IEnumerable<string> roles)
        {
            var claims = new List<Claim>();

            if (string.IsNullOrEmpty(username))
            {
                throw new ArgumentNullException(nameof(username));
            }

            if (username.IsValidMandantennummer(false))
            {
                claims.Add(new Claim("sub", username.ToPseudoGuid().ToString()));
            }
            else
            {
                claims.Add(new Claim("sub", Guid.Empty.ToString()));
            }

            claims.Add(new Claim("preferred_username", username));
            claims.Add(new Claim("name", username));
            claims.Add(new Claim("role", RoleDefaults.Benutzer.ToString()));

            foreach (var role in roles)
            {
                claims.Add(new Claim("role", role));
            }

            return GenerateToken(claims);
        }

        /// <summary>
        /// The token is created, serialized and parsed back, so the returned token's RawData holds
        /// the compact string that CreateTestCallContext and OriginToken rely on. Expiry is now
        /// plus TokenLifetime seconds, for example 600 gives ten minutes.
        /// </summary>
        private JwtSecurityToken GenerateToken(IEnumerable<Claim> claims)
        {
            var tokenHandler = new JwtSecurityTokenHandler();

            var tokenDescriptor = new SecurityTokenDescriptor
            {
                Subject = new ClaimsIdentity(claims),
                Expires = DateTime.UtcNow.AddSeconds(_options.Value.TokenLifetime),
                Issuer = Issuer,
                Audience = Audience,
                SigningCredentials = new SigningCredentials(SecurityKey, "http://www.w3.org/2001/04/xmldsig-more#hmac-sha256")
            };

            var accessToken = tokenHandler.CreateToken(tokenDescriptor);
            var result = new JwtSecurityToken(tokenHandler.WriteToken(accessToken));

            _logger.LogTrace("generated a new Test Token for '{0}'", result.GetUsername());

            return result;
        }
    }
}
