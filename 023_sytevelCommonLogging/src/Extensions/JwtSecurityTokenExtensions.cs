/*
 * Reads single claim values from a JWT. The subject and username helpers both call GetClaimValue,
 * which rejects a null token and returns the value of the first claim whose type matches.
 */
using System;
using System.IdentityModel.Tokens.Jwt;
using System.Linq;

namespace sytevel.Common.Logging.Extensions
{
    internal static class JwtSecurityTokenExtensions
    {
        public static string GetSubject(this JwtSecurityToken jwtSecurityToken)
        {
            return jwtSecurityToken.GetClaimValue("sub");
        }

        public static string GetUsername(this JwtSecurityToken jwtSecurityToken)
        {
            return jwtSecurityToken.GetClaimValue("preferred_username");
        }

        public static string GetClaimValue(this JwtSecurityToken jwtSecurityToken, string claimType)
        {
            if (jwtSecurityToken == null)
            {
                throw new ArgumentNullException(nameof(jwtSecurityToken));
            }

            // Type matching is exact and case-sensitive. If several claims share a type, the first
            // one wins, and a missing claim returns null instead of throwing.
            return jwtSecurityToken.Claims.FirstOrDefault(claim => claim.Type == claimType)?.Value;
        }
    }
}
