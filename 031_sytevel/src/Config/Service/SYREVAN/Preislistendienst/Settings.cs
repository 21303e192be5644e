namespace sytevel.Config.Service.SYREVAN.Preislistendienst
{
    /// <summary>
    /// Settings of the price list service: the registration whose database holds the source price
    /// lists and the XML file mapping insurance item keys.
    /// </summary>
    public class Settings : SettingsBase
    {
        public string SourceRegisterNo { get; set; } = "";

        public string InsuranceItemKeyMapping { get; set; } = "";
    }
}
