using System.Collections.Generic;
using sytevel.Common.Data.Abstractions;
using sytevel.Model.Data.Abstractions.Abstract;

namespace sytevel.Model.Data.Abstractions.Mandant
{
	// Lokation in der zweiten Stufe. Zeit und Personal liegt hier.
	public interface IStandort :
		IEntity,
		IInput,
		ISupportBezeichnung,
		ISupportAktiv,
		ISupportAdresse
	{
		/// <summary>
		/// Whole hours, so half hours cannot be stored.
		/// </summary>
		int ArbeitszeitBeginn { get; } // Stunde am Tag (9 = 9 Uhr)

		int ArbeitszeitEnde { get; } // Stunde am Tag (17 = 17 Uhr)

		string Arbeitstage { get; } // Kommasepariert ausgewiesen

		IList<IMitarbeiter> Employees { get; }
	}
}
