/*
 * Reads the Authorization header of the current request and, when it holds a readable JWT, returns
 * it parsed, so the context-user layout renderers can put the caller's identity into log lines.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.IdentityModel.Tokens.Jwt;
using Microsoft.AspNetCore.Http;

namespace sytevel.Common.Logging.Extensions
{
    internal static class HttpContextAccessorExtensions
    {
        /// <summary>
        /// Get the JWT token from current HTTP context.
        /// </summary>
        /// <param name="httpContextAccessor">The accessor of the current HTTP context.</param>
        /// <returns>JWT token if available; otherwise Null.</returns>
        [SuppressMessage("Minor Code Smell", "S1125:Boolean literals should not be redundant", Justification = "Code is more readable due to proper checks first and simple Return after that.")]
        public static JwtSecurityToken? GetJwtSecurityToken(this IHttpContextAccessor httpContextAccessor)
        {
            if (null == httpContextAccessor)
            {
                throw new ArgumentNullException(nameof(httpContextAccessor));
            }

            // A missing HTTP context or request, for example on a background thread, or a missing
            // Authorization header yields null; several header values are joined with commas by
            // ToString.
            if (httpContextAccessor.HttpContext?.Request != null && httpContextAccessor.HttpContext.Request.Headers.TryGetValue("Authorization", out var values))
            {
                var output = values.ToString();
                if (!string.IsNullOrEmpty(output))
                {
                    // Example: "Bearer eyJ..." becomes "eyJ...". The replace is case-sensitive, so
                    // a lower-case "bearer" prefix stays and CanReadToken rejects the string.
                    var token = output.Replace("Bearer", string.Empty).Trim();
                    if (new JwtSecurityTokenHandler().CanReadToken(token))
                    {
                        return new JwtSecurityToken(token);
                    }
                }
            }

            return null;
        }
    }
}
