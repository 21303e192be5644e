namespace sytevel.Config.Service.SYREVAN.Abrechnungsdienst
{
    /// <summary>
    /// Settings of the billing service's database account.
    /// </summary>
    public class Settings : SettingsBase
    {
        public string UserID { get; set; } = "";

        public string Password { get; set; } = "";
    }
}
