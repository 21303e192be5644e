namespace sytevel.Config.Service.Edifact.TPMLA
{
    /// <summary>
    /// Settings of the TPMLA interface: the TPMLA programs, the KTR302 table they fill, the folder
    /// of the cost-carrier EDIFACT files (*.ke?) and the MLA working folder.
    /// </summary>
    public class Settings : SettingsBase
    {
        public string TPMLAExecutable { get; set; } = "";

        public string TPMLA13Executable { get; set; } = "";

        public string TPMLADataFile { get; set; } = "";

        public string TPMLAKtrEdifactDirectory { get; set; } = "";

        public string MLADataDirectory { get; set; } = "";
    }
}
