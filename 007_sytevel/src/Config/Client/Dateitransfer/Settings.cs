namespace sytevel.Config.Client.Dateitransfer
{
    /// <summary>
    /// Settings of the Dateitransfer client (appSettings key "Client.Dateitransfer.&lt;property&gt;"). Folders
    /// left empty are not processed.
    /// </summary>
    public class Settings : SettingsBase
    {
        public static Settings Default => new Settings();

        /// <summary>
        /// Seconds between two runs of the download worker.
        /// </summary>
        public int DownloadFrequency { get; set; } = 60;

        /// <summary>
        /// Seconds between two runs of the upload worker.
        /// </summary>
        public int UploadFrequency { get; set; } = 60;

        public string ClientUserName { get; set; } = "";

        public string ClientPassword { get; set; } = "";

        /// <summary>
        /// Chooses the client certificate when several of the configured issuer are valid.
        /// </summary>
        public string ClientCertificateCommonName { get; set; } = "";

        /// <summary>
        /// Downloaded files are moved here (keeping their relative path).
        /// </summary>
        public string InterfaceDownloadDirectory { get; set; } = "";

        /// <summary>
        /// HL7 files here (and below) are uploaded to the interface.
        /// </summary>
        public string InterfaceUploadDirectory { get; set; } = "";

        /// <summary>
        /// Downloads are written here first.
        /// </summary>
        public string TempDirectory { get; set; } = "";

        /// <summary>
        /// Files here are uploaded into the document store (Ablage).
        /// </summary>
        public string AblageVerzeichnis { get; set; } = "";

        /// <summary>
        /// Files here are uploaded into the file system of the practice.
        /// </summary>
        public string DateisystemVerzeichnis { get; set; } = "";

        /// <summary>
        /// Files refused by type or size are moved here.
        /// </summary>
        public string AbgelehntVerzeichnis { get; set; } = "";

        /// <summary>
        /// Uploaded files the server has imported are moved here.
        /// </summary>
        public string VerarbeitetVerzeichnis { get; set; } = "";

        /// <summary>
        /// Folder of the document store that uploads into the Ablage go to.
        /// </summary>
        public string AblageOrdner { get; set; } = "";
    }
}
