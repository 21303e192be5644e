/*
 * Declares the fixed value sets for currency, tax key, message level, German federal state,
 * holiday and holiday type. The federal-state, holiday and holiday-type members carry
 * ValueAndCaption attributes that pair each member with a display caption, and federal states also
 * with a two-digit code. Steuerschluessel is read by GetSteuersatz, which gives keine a rate of 0
 * in every period.
 */
using sytevel.Common.Attributes;

#region sytevel::Common::Enumerations
namespace sytevel.Common.Enumerations
{
	/// <summary>
	/// Waehrung
	/// </summary>
	public enum Waehrung
	{
		/// <summary>
		/// EURO is the only member, so it is also the default value 0.
		/// </summary>
		EURO
	};

    /// <summary>
    /// Steuerschluessel
    /// </summary>
    public enum Steuerschluessel
    {
        keine,      // keine
        voll,       // voller Steuersatz
        ermaessigt, // ermaessigter Steuersatz
    };

    /// <summary>
    /// Meldungsstufe
    /// </summary>
    public enum Meldungsstufe
    {
        Information,        // Information
        Warnung,            // Warnung
        Fehler,             // Fehler
        Intern              // Interne Fehlermeldung
    };

	/// <summary>
	/// Bundesländer in Deutschland
	/// </summary>
	public enum Bundesland
	{
		/// <summary>
		/// Keines is member 0 and so the default; its code and caption are both empty, and each
		/// code below is a string matching the member's numeric value, e.g. Hessen is 6 with code
		/// "06".
		/// </summary>
		[ValueAndCaption("", "")] Keines,
		[ValueAndCaption("01", "Schleswig-Holstein")] Schleswig_Holstein,
		[ValueAndCaption("02", "Hamburg")] Hamburg,
		[ValueAndCaption("03", "Niedersachsen")] Niedersachsen,
		[ValueAndCaption("04", "Bremen")] Bremen,
		[ValueAndCaption("05", "Nordrhein-Westfalen")] Nordrhein_Westfalen,
		[ValueAndCaption("06", "Hessen")] Hessen,
		[ValueAndCaption("07", "Rheinland-Pfalz")] Rheinland_Pfalz,
		[ValueAndCaption("08", "Baden-Württemberg")] Baden_Wuerttemberg,
		[ValueAndCaption("09", "Bayern")] Bayern,
		[ValueAndCaption("10", "Saarland")] Saarland,
		[ValueAndCaption("11", "Berlin")] Berlin,
		[ValueAndCaption("12", "Brandenburg")] Brandenburg,
		[ValueAndCaption("13", "Mecklenburg-Vorpommern")] Mecklenburg_Vorpommern,
		[ValueAndCaption("14", "Sachsen")] Sachsen,
		[ValueAndCaption("15", "Sachsen-Anhalt")] Sachsen_Anhalt,
		[ValueAndCaption("16", "Thüringen")] Thueringen
	};

	/// <summary>
	/// Feiertag
	/// </summary>
	public enum Feiertag
	{
		/// <summary>
		/// Numbering starts at 1, so 0 belongs to no holiday and later members count up from there,
		/// e.g. Weltkindertag is 19. Only Caption is set, by named argument, and Value is left
		/// unset.
		/// </summary>
		[ValueAndCaption(Caption = "Neujahrstag")] Neujahrstag = 1,
		[ValueAndCaption(Caption = "Heilige Drei Könige")] Heilige_Drei_Koenige,
		[ValueAndCaption(Caption = "Karfreitag")] Karfreitag,
		[ValueAndCaption(Caption = "Ostermontag")] Ostermontag,
		[ValueAndCaption(Caption = "Tag der Arbeit")] Tag_der_Arbeit,
		[ValueAndCaption(Caption = "Christi Himmelfahrt")] Christi_Himmelfahrt,
		[ValueAndCaption(Caption = "Pfingstmontag")] Pfingstmontag,
		[ValueAndCaption(Caption = "Fronleichnam")] Fronleichnam,
		[ValueAndCaption(Caption = "Mariä Himmelfahrt")] Mariae_Himmelfahrt,
		[ValueAndCaption(Caption = "Tag der Deutschen Einheit")] Tag_der_Deutschen_Einheit,
		[ValueAndCaption(Caption = "Reformationstag")] Reformationstag,
		[ValueAndCaption(Caption = "Allerheiligen")] Allerheiligen,
		[ValueAndCaption(Caption = "Buss und Bettag")] Buss_und_Bettag,
		[ValueAndCaption(Caption = "Erster Weihnachtsfeiertag")] Erster_Weihnachtsfeiertag,
		[ValueAndCaption(Caption = "Zweiter Weihnachtsfeiertag")] Zweiter_Weihnachtsfeiertag,
		[ValueAndCaption(Caption = "Sylvester")] Sylvester,
		[ValueAndCaption(Caption = "Heilig Abend")] Heilig_Abend,
		[ValueAndCaption(Caption = "Internationaler Frauentag")] Internationaler_Frauentag,
		[ValueAndCaption(Caption = "Weltkindertag")] Weltkindertag,
	};

	/// <summary>
	/// Feiertagstyp
	/// </summary>
	public enum Feiertagstyp
	{
		/// <summary>
		/// Ohne (0) marks a listed day that is no holiday (Heilig Abend, Sylvester) and is the
		/// result for a day that is not listed at all.
		/// </summary>
		[ValueAndCaption(Caption = "Ohne")] Ohne = 0,
		[ValueAndCaption(Caption = "Feiertag")] Feiertag = 1,
		/// <summary>
		/// Takes the value 2, following Feiertag = 1.
		/// </summary>
		[ValueAndCaption(Caption = "Halber Feiertag")] HalberFeiertag,
	};
}
#endregion
