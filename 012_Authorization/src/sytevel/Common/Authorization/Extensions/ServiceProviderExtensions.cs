/*
 * Resolves IHttpContextAccessor from the container and reads the current user's name or id from
 * the request's bearer token.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;

namespace sytevel.Common.Authorization.Extensions;

public static class ServiceProviderExtensions
{
    public static string GetCurrentUserName(this IServiceProvider serviceProvider)
    {
        var httpContextAccessor = serviceProvider.GetRequiredService<IHttpContextAccessor>();
        return httpContextAccessor.GetUserName();
    }

    public static Guid GetCurrentUserId(this IServiceProvider serviceProvider)
    {
        var httpContextAccessor = serviceProvider.GetRequiredService<IHttpContextAccessor>();
        // Throws FormatException when the "sub" claim is not a GUID string.
        return new Guid(httpContextAccessor.GetSubject());
    }
}
