/*
 * Describes a business that combines IRechnungssteller with institution, address and IBAN data,
 * plus settings for a billing service.
 */
using System.Collections.Generic;
using sytevel.Common.Data.Abstractions;
using sytevel.Model.Data.Abstractions.Abstract;
using sytevel.Model.Data.Abstractions.Kartei.Enumerations;
using sytevel.Model.Data.Abstractions.Rechnungen;

namespace sytevel.Model.Data.Abstractions.Mandant
{
	public interface IBetrieb :
		IRechnungssteller,
		ISupportBezeichnung,
		ISupportAktiv,
		ISupportInstitution,
		ISupportAdresse,
		ISupportIBAN
	{
		// Mandantspezifische Daten
		string AbrechnungsdienstIK { get; }

		string Abrechnungsdienstnummer { get; }

		/// <summary>
		/// As an IEnumerable, this filter offers no way to add or remove Verordnungstyp values
		/// through this interface.
		/// </summary>
		IEnumerable<Verordnungstyp> AbrechnungsdienstFilter { get; }
	}
}
