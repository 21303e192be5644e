/*
 * Resolves services from the current request's scoped container, for code such as the layout
 * renderers that has no injection path of its own.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using System;
using sytevel.Common.Logging.Abstractions;

namespace sytevel.Common.Logging
{
    internal class HttpContextServiceProviderProxy : IServiceProviderProxy
    {
        private readonly IHttpContextAccessor _contextAccessor;

        public HttpContextServiceProviderProxy(IHttpContextAccessor contextAccessor)
        {
            _contextAccessor = contextAccessor;
        }

        public T? GetService<T>() where T : class
        {
            // Outside a request the result is null; after the request scope is disposed the
            // resolve throws ObjectDisposedException, which is also turned into null.
            try
            {
                return _contextAccessor.HttpContext?.RequestServices?.GetService<T>();
            }
            catch (ObjectDisposedException)
            {
                return null;
            }
        }
    }
}
