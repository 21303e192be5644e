/*
 * Options bound from the HMR2011Settings section: UseLegacyMode defaults to true and
 * ShowMeldungsnummern to false.
 */
namespace sytevel.HMR2011.GraphQL.Client.Settings
{
    public class HMR2011Settings
    {
        public bool UseLegacyMode { get; set; } = true;
        public bool ShowMeldungsnummern { get; set; }
    }
}
