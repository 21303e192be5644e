namespace sytevel.Config.Service.SYREVAN.Abrechnungsfaelle
{
    /// <summary>
    /// Settings of the invoice case service: the folder the OCR writes its results to (one subfolder
    /// per registration) and the seconds between two looks into it; 0 looks never.
    /// </summary>
    public class Settings : SettingsBase
    {
        public string OCROutputDirectory { get; set; } = "";

        public int OCRCheckOutputDirectoryFrequency { get; set; }
    }
}
