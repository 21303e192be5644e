/*
 * Reads single claims and role membership from the current request's bearer token. Each call
 * decodes the Authorization header anew through GetJwtSecurityToken, so its exceptions reach the
 * caller.
 */
using Microsoft.AspNetCore.Http;
using System.IdentityModel.Tokens.Jwt;

namespace sytevel.Common.Authorization.Extensions;

public static class HttpContextAccessorClaimExtensions
{
    public static string GetSubject(this IHttpContextAccessor httpContextAccessor) => httpContextAccessor.GetJwtSecurityToken().GetClaimValue("sub");
    public static string GetUserName(this IHttpContextAccessor httpContextAccessor) => httpContextAccessor.GetJwtSecurityToken().GetClaimValue("preferred_username");
    public static string GetMandantId(this IHttpContextAccessor httpContextAccessor) => httpContextAccessor.GetJwtSecurityToken().GetClaimValue("sub");
    public static string GetMandantNr(this IHttpContextAccessor httpContextAccessor) => httpContextAccessor.GetJwtSecurityToken().GetClaimValue("preferred_username");

    public static bool IsMemberOf(this IHttpContextAccessor httpContextAccessor, string role)
    {
        var jwt = httpContextAccessor.GetJwtSecurityToken();

        // Compares the value exactly and case-sensitively, so "Admin" does not match a role claim
        // "admin"; IsMemberOfRole on the token ignores case.
        return jwt.Claims.Any(c => c.Type == "role" && c.Value == role);
    }
}
