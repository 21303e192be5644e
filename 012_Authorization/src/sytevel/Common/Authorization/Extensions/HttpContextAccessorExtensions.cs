/*
 * Moves a JWT between the Authorization header of the current HttpContext and a JwtSecurityToken
 * object. Reading decodes the header value without any validation by this code; writing stores the
 * token's raw compact form behind the "Bearer " prefix, so a token written here reads back as the
 * same raw string.
 */
using Microsoft.AspNetCore.Http;
using System.IdentityModel.Tokens.Jwt;

namespace sytevel.Common.Authorization.Extensions;

public static class HttpContextAccessorExtensions
{
    /// <summary>Returns the <see cref="JwtSecurityToken"/> from the Authorization header.</summary>
    public static JwtSecurityToken GetJwtSecurityToken(this IHttpContextAccessor httpContextAccessor) => httpContextAccessor switch
    {
        null => throw new ArgumentNullException(nameof(httpContextAccessor)),
        { HttpContext: null } => throw new InvalidOperationException("Es existiert kein HttpContext für den Zugriff auf das Sicherheitstoken."),
        _ when httpContextAccessor.HttpContext.Request.Headers["Authorization"].ToString() is string s && !string.IsNullOrEmpty(s) => new JwtSecurityToken(s.Replace("Bearer", string.Empty).Trim()),
        _ => throw new InvalidProgramException("Es existiert kein Authorization Header im aktuellen HttpContext.")
    };

    /// <summary>Sets the <see cref="JwtSecurityToken"/> into the Authorization header.</summary>
    public static void SetJwtSecurityToken(this IHttpContextAccessor httpContextAccessor, JwtSecurityToken token)
    {
        // A null accessor throws; a missing HttpContext is replaced by a new DefaultHttpContext so
        // the header can be written outside a request.
        switch (httpContextAccessor)
        {
            case null:
                throw new ArgumentNullException(nameof(httpContextAccessor));
            case { HttpContext: null }:
                httpContextAccessor.HttpContext = new DefaultHttpContext();
                break;
        }

        // An existing header value is overwritten, otherwise the header is added; a null token
        // fails with NullReferenceException at RawData.
        if (httpContextAccessor.HttpContext.Request.Headers.TryGetValue("Authorization", out var v))
            httpContextAccessor.HttpContext.Request.Headers["Authorization"] = $"Bearer {token.RawData}";
        else
            httpContextAccessor.HttpContext.Request.Headers.Add("Authorization", $"Bearer {token.RawData}");
    }
}
