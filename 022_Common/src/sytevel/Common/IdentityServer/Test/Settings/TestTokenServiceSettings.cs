/*
 * Configures test token lifetime in seconds, defaulting to 600 (ten minutes).
 */
namespace sytevel.Common.IdentityServer.Test.Settings
{
    public class TestTokenServiceSettings
    {
        public int TokenLifetime { get; set; } = 600;
    }
}
