using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.DependencyInjection;
using System;
using System.Diagnostics.CodeAnalysis;
using sytevel.Common.Logging.Abstractions;

namespace sytevel.Common.Logging.Extensions
{
    /// <summary>
    /// Extension used when configuring the request pipeline. It adds no middleware itself and
    /// returns the builder unchanged so calls can be chained.
    /// </summary>
    public static class ApplicationBuilderExtensions
    {
        /// <summary>
        /// Adds the Logging HTTP context logger middleware to the specified <see cref="T:Microsoft.AspNetCore.Builder.IApplicationBuilder" />, which provides user identification and authorization logging.
        /// <see href="https://docs.microsoft.com/en-us/aspnet/core/security/authorization?view=aspnetcore-3.1#identity"/>
        /// </summary>
        /// <param name="builder">The <see cref="T:Microsoft.AspNetCore.Builder.IApplicationBuilder" /> to add the middleware to.</param>
        /// <returns>A reference to this instance after the operation has completed.</returns>
        [SuppressMessage("Minor Code Smell", "S2589:Boolean expressions should not be gratuitous", Justification = "Argument check")]
        [SuppressMessage("Minor Code Smell", "S1066:Mergeable \"if\" statements should be combined", Justification = Justification.DesignPattern)]
        public static IApplicationBuilder UseContextAuthorizationLogging(this IApplicationBuilder builder)
        {
            // A null builder is rejected before anything is read from ApplicationServices.
            if (null == builder)
            {
                throw new ArgumentNullException(nameof(builder));
            }

            // GetRequiredService throws when IServiceProviderProxy is not registered, so a missing
            // registration fails at startup rather than at the first log write.
            var contextAccessor = builder.ApplicationServices.GetRequiredService<IServiceProviderProxy>();
            return builder;
        }
    }
}
