namespace sytevel.Model.Data.Abstractions.Abstract
{
	/// <summary>
	/// ISupportMengePreisMultiplikation ist der Vertretbarkeit der
	/// manchmal miteinander wechselseitig zu berechnenden Größen
	/// Preis und Menge miniert, wenn gleichzeitig die Möglichkeit bestehen
	/// soll, das Ergebnis 'von Hand' zu ändern.
	/// </summary>
	/// <remarks>Manchmal wechselseitig heißt, bei der Menge wird die 'Default-
	/// einstellung' heraufgesetzt, falls die Zahl nicht 'durch' die Anzahl der
	/// Sitzungen teilbar ist, es bleibt Spielraum für eine erneute Änderung. Für
	/// das Setzen bei Preis und Faktor gibt es ein Flag.</remarks>
	public interface ISupportMengePreisMultiplikation
	{
		/// <summary>
		/// Quantity of sessions. Can be raised automatically while IsAusgerechnet is false.
		/// </summary>
		int Menge { get; }

		decimal Faktor { get; }

		decimal Preis { get; }

		// if false Menge can change over time
		// if true it is clear that a given amount has been set by user
		bool IsAusgerechnet { get; }

	}
}
