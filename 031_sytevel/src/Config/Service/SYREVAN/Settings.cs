namespace sytevel.Config.Service.SYREVAN
{
    /// <summary>
    /// Settings of the SYREVAN services: the data folder of the API endpoint, the file whose presence
    /// there turns the bank account form on, and the address of that form.
    /// </summary>
    public class Settings : SettingsBase
    {
        public string ApiEndpointDatenVerzeichnis { get; set; } = "";

        public string BankverbindungFormularEnabledFile { get; set; } = "";

        public string AppUrl { get; set; } = "";
    }
}
