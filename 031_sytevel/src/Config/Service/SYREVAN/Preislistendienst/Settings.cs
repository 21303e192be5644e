namespace sytevel.Config.Service.SYREVAN.Preislistendienst
{
    /// <summary>
    /// Settings of the price list service: the registration whose database holds the source price
    /// lists, the server it lies on and the XML file mapping insurance item keys.
    /// </summary>
    public class Settings : SettingsBase
    {
        public string SourceRegisterNo { get; set; } = "";

        public string SourceDefaultServer { get; set; } = "";

        public string InsuranceItemKeyMapping { get; set; } = "";
    }
}
