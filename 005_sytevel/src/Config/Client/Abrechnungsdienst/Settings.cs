namespace sytevel.Config.Client.Abrechnungsdienst
{
    /// <summary>
    /// Settings of the billing service client (appSettings keys Client.Abrechnungsdienst.&lt;property&gt;).
    /// </summary>
    public class Settings : SettingsBase
    {
        /// <summary>
        /// Directory groups whose members work as operators, separated by ';'.
        /// </summary>
        public string AbrechnungsdienstOperatorenGruppen { get; set; } = "";

        /// <summary>
        /// Directory groups whose members work as staff (Mitarbeiter), separated by ';'.
        /// </summary>
        public string AbrechnungsdienstMitarbeiterGruppen { get; set; } = "";
    }
}
