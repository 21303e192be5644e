using sytevel.Common.Data.Abstractions;
using sytevel.Model.Data.Abstractions.Abstract;

namespace sytevel.Model.Data.Abstractions.Kartei
{
	/// <summary>
	/// Service rendered in one session, with quantity, price and gross/net amounts.
	/// </summary>
	public interface ILeistung :
		IEntity,
		IInput,
		ISupportBezeichnung,
		ISupportMengePreisMultiplikation,
		ISupportBruttoNettoRechnung
	{
		IBegegnung Begegnung { get; }

		/// <summary>
		/// Dient zur Gruppierung der Leistungen im Arbeitsblatt.
		/// </summary>
		int Zeile { get; }

		/// <summary>
		/// Ist der Wert für die Behandlung der Vorlage.
		/// </summary>
		int Wiederholungen { get; }

		/// <summary>
		/// Setzt sich aus der Behandlung im Streifenmodus zusammen.
		/// </summary>
		decimal Zuzahlung { get; }

		decimal Zuzahlungsbetrag { get; }
	}
}
