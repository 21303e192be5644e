/*
 * Reads claims, role membership and expiry from an already decoded JwtSecurityToken, matching raw
 * JWT claim names such as "sub" and "role". Lookups for one value need exactly one claim of that
 * type.
 */
using Microsoft.IdentityModel.Tokens;
using System.IdentityModel.Tokens.Jwt;
using System.Security.Claims;

namespace sytevel.Common.Authorization.Extensions;

public static class JwtSecurityTokenExtensions
{
    public static string GetSubject(this JwtSecurityToken jwtSecurityToken) => GetClaimValue(jwtSecurityToken, JwtRegisteredClaimNames.Sub);

    /// <summary>
    /// The claim holds another compact JWT, decoded into a new token; a missing claim throws, so
    /// check HasOriginToken first.
    /// </summary>
    public static JwtSecurityToken GetOriginToken(this JwtSecurityToken jwtSecurityToken) => new (GetClaimValue(jwtSecurityToken, AuthorizationDefaults.ClaimDefaults.OriginToken));

    public static bool HasOriginToken(this JwtSecurityToken jwtSecurityToken) => HasClaimValue(jwtSecurityToken, AuthorizationDefaults.ClaimDefaults.OriginToken);

    public static string GetUsername(this JwtSecurityToken jwtSecurityToken) => GetClaimValue(jwtSecurityToken, "preferred_username");

    /// <summary>
    /// Guid.ToString() yields lowercase digits; the case-insensitive comparison still matches
    /// uppercase claim values.
    /// </summary>
    public static bool IsMemberOfRole(this JwtSecurityToken jwtSecurityToken, Guid role) => IsMemberOfRole(jwtSecurityToken, role.ToString());

    public static bool IsMemberOfRole(this JwtSecurityToken jwtSecurityToken, string? role)
    {
        if (jwtSecurityToken == null)
            throw new ArgumentNullException(nameof(jwtSecurityToken));

        return jwtSecurityToken.Claims.Any(claim => claim.Type == "role" && claim.Value.Equals(role, StringComparison.OrdinalIgnoreCase));
    }

    public static string GetClaimValue(this JwtSecurityToken jwtSecurityToken, string claimType)
    {
        if (jwtSecurityToken == null)
            throw new ArgumentNullException(nameof(jwtSecurityToken));

        // Single throws InvalidOperationException when the claim is absent or appears more than
        // once, as a role array in the payload does.
        return jwtSecurityToken.Claims.Single(claim => claim.Type == claimType).Value;
    }

    public static bool HasClaimValue(this JwtSecurityToken jwtSecurityToken, string claimType)
    {
        if (jwtSecurityToken == null)
            throw new ArgumentNullException(nameof(jwtSecurityToken));

        return jwtSecurityToken.Claims.Any(claim => claim.Type == claimType);
    }

    public static bool IsTokenAboutToExpire(this JwtSecurityToken jwtSecurityToken, int tokenExpirationLimit)
    {
        if (jwtSecurityToken == null)
            throw new ArgumentNullException(nameof(jwtSecurityToken));

        // Example: a token expiring in 10 minutes with a limit of 15 returns true; with a limit of
        // 5 it returns false.
        return DateTime.UtcNow.AddMinutes(tokenExpirationLimit) >= jwtSecurityToken.ValidTo;
    }
}
