/*
 * Registers the holiday calendar with dependency injection as one shared instance.
 */
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using sytevel.Common.Feiertage.Abstractions;
namespace sytevel.Common.Feiertage.Extensions
{
    public static class ServiceCollectionExtensions
    {
        public static IServiceCollection AddFeiertagsKalender(this IServiceCollection services)
        {
            // TryAddSingleton adds nothing if an IFeiertagskalender is already registered, so an
            // earlier registration wins.
            services.TryAddSingleton<IFeiertagskalender, Feiertagskalender>();
            return services;
        }
    }
}
