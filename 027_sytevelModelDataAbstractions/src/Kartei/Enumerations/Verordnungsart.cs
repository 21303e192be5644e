/*
 * Enumerates prescription kinds with ValueAndCaption codes; after keine at 0 with an empty code,
 * the implicit values 1 to 5 line up with codes 01 to 05.
 */
using sytevel.Common.Attributes;

namespace sytevel.Model.Data.Abstractions.Kartei.Enumerations
{
	public enum Verordnungsart
	{
		[ValueAndCaption("", "Keine Angabe")]
		keine,
		[ValueAndCaption("01", "Erstverordnung")]
		Erstverordnung,
		[ValueAndCaption("02", "Folgeverordnung")]
		Folgeverordnung,
		[ValueAndCaption("03", "OrientierendeBehandlungsmenge")]

		OrientierendeBehandlungsmenge,
		[ValueAndCaption("04", "BesondererUndLangfristigerBedarf")]
		BesondererUndLangfristigerBedarf,
		[ValueAndCaption("05", "Blankoverordnung")]

		Blankoverordnung,
		/// <summary>
		/// Set explicitly so the numeric value matches code 10 instead of the implicit 6.
		/// </summary>
		[ValueAndCaption("10", "außerhalb des Regelfalls")]

		AusserhalbRegelfall = 10
	}
}
