namespace sytevel.Model.Data.Abstractions.Kartei.Enumerations
{
    /// <summary>
    /// The TA 13 and TA 14 sets share no value, so a given Verordnungsart passes at most one of the
    /// two date-dependent checks.
    /// </summary>
    public static class VerordnungsartExtensions
    {
        /// <summary>
        /// Liefert zurück, ob gemäße den Kodierwerten der Transaktionsnummer 13 (Kostenübernahme) und damit auch den Abrechnungsregeln diese Verordnungsart zulässig ist.
        /// </summary>
        /// <param name="voart">Instanz der Verordnungsart</param>
        /// <returns>Wahr, falls zulässig, anderenfalls falsch</returns>
        public static bool IsZulaessigTA13(this Verordnungsart voart)
        {
            return voart == Verordnungsart.Erstverordnung
                || voart == Verordnungsart.Folgeverordnung
                || voart == Verordnungsart.AusserhalbRegelfall;
        }

        /// <summary>
        /// Liefert zurück, ob gemäße den Kodierwerten der Transaktionsnummer 14 (Kostenübernahmevereinbarung) und damit auch den Abrechnungsregeln diese Verordnungsart zulässig ist.
        /// </summary>
        /// <param name="voart">Instanz der Verordnungsart</param>
        /// <returns>Wahr, falls zulässig, anderenfalls falsch</returns>
        public static bool IsZulaessigTA14(this Verordnungsart voart)
        {
            return voart == Verordnungsart.OrientierendeBehandlungsmenge
                || voart == Verordnungsart.BesondererUndLangfristigerBedarf
                || voart == Verordnungsart.Blankoverordnung;
        }

        /// <summary>
        /// Liefert zurück, wie die als Enumaerationswert dargestellte Verordnungsart für das MLA-Format unter zuraten für durchgeführten Behandlungen (TAs 21, 31, 80, 85) und Kostenübernahmevereinbarungen (TA 14) aufzuzeichnen ist.
        /// </summary>
        /// <param name="voart">Instanz der Verordnungsart</param>
        /// <returns>Zeichenkette, die sich aus Kodierungswert andeutenden Zahlen enthaltenden Zeichenkette ergibt</returns>
        public static string ToMLAString(this Verordnungsart voart)
        {
            // The underlying enum value is zero-padded to two digits using the invariant culture,
            // so 3 becomes "03". Values of 100 or more come out longer than two digits, and
            // negative values are not padded correctly.
            return ((int)voart).ToString(System.Globalization.CultureInfo.InvariantCulture).PadLeft(2, '0');
        }
    }
}
