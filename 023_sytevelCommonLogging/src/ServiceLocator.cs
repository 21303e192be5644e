/*
 * Process-wide holder for the service proxy that the layout renderers read; it stays null until
 * Initialize, and the last call wins.
 */
using sytevel.Common.Logging.Abstractions;

namespace sytevel.Common.Logging
{
    internal static class ServiceLocator
    {
        public static IServiceProviderProxy? ServiceProvider { get; private set; }

        internal static void Initialize(IServiceProviderProxy proxy)
        {
            ServiceProvider = proxy;
        }
    }
}
