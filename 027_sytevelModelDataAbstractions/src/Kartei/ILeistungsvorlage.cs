using sytevel.Common.Data.Abstractions;
using sytevel.Model.Data.Abstractions.Abstract;

namespace sytevel.Model.Data.Abstractions.Kartei
{
	/// <summary>
	/// Planned service on a prescription. Sessions are derived from it and OffeneMenge counts down.
	/// </summary>
	public interface ILeistungsvorlage :
		IEntity,
		IInput,
		ISupportMengePreisMultiplikation,
		ISupportBruttoNettoRechnung,
		ISupportBezeichnung
	{
		IVerordnung Verordnung { get; }

		/// <summary>
		/// Dient zur Gruppierung der Heilmittel auf dem Muster 13.
		/// </summary>
		int Zeile { get; }

		string HPN { get; }

		string Text { get; } // Kurztext etwa "MAD10 11 15"

		/// <summary>
		/// Ist die noch offene Anzahl von Behandlungen der Vorlage.
		/// </summary>
		int OffeneMenge { get; }

		/// <summary>
		/// Ist der Wert für die Behandlung der Vorlage.
		/// </summary>
		int Wiederholungen { get; }

		string Frequenz { get; }

		/// <summary>
		/// Setzt sich aus den Zuzahlungen der Behandlungen zusammen.
		/// </summary>
		decimal Zuzahlung { get; }

		/// <summary>
		/// Example: Zuzahlung 1, Faktor 10, gross 11, net 10 gives 10.
		/// </summary>
		decimal Zuzahlungsbetrag { get; } // Zuzahlung * Faktor * (Bruttobetrag - Nettobetrag)

		string Leistungserbringergruppe { get; }
	}
}
