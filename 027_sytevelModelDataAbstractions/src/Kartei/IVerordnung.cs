using System;
using System.Collections.Generic;
using sytevel.Common.Data.Abstractions;
using sytevel.Model.Data.Abstractions.Abstract;
using sytevel.Model.Data.Abstractions.Rechnungen;

namespace sytevel.Model.Data.Abstractions.Kartei
{
	/// <summary>
	/// Prescription that combines header, case data, planned services and sessions.
	/// </summary>
	public interface IVerordnung :
		IEntity,
		IInput,
		ISupportBezeichnung,
		ISupportRezeptkopf,
		ISupportPerson,
		ISupportAdresse,
		ISupportFalldaten,
		ISupportTimelineElement,
		ISupportRechnungszuordnung,
		ISupportBezugLeistungserbringer
	{
        // Alle betriebsdemographischen Daten sind dupliziert und
        // gewissermassen denormalisiert. Es wäre sicher besser die
        // Verordnung mit der Begegnung und den Datenbeständen der
        // Praxis zu verkoppeln, wenn die Verordnung abgerechnet wird.
        // Aber die Verordnung enthält subsidiär die nötigen Daten,
        // um etwa bei einem Wechsel der Abrechnungsbasis die 'Scans'
        // in der Datenbasis problemlos mit den bestehenden Daten
        // weiterverarbeiten zu können.

		/// <summary>
		/// IsNeuste ist für die Lesbarkeit der Anwendung vorgesehen. Nach dem
		/// initialen Zustand in der Datenbank ist es ein Zeichen, dass eine
		/// Verordnung in einem konkreten Anwendungskontext sinnvoll behandelt
		/// werden kann.
		/// </summary>
		bool IsNeuste { get; }

		/// <summary>
		/// Locked prescription.
		/// </summary>
		bool IsGesperrt { get; }

		/// <summary>
		/// Vorher: OffeneVerordnungsmenge
		/// </summary>
		int OffeneBegegnungen { get; }

		string Stichwort { get; }

		string Diagnose { get; } // Text üblicherweise auf den Vorlagen notiert

		bool IsZuzahlungsfreieDiagnose { get; }

		string PatientenindividuelleLeitsymptomatik { get; }

		/// <summary>
		/// Marks a virtual first prescription.
		/// </summary>
		bool HasVirtuelleErstverordnung { get; } // für WohnortnaheZuordnung

		bool UseStichwortFuerHMRPruefung { get; }

		// -----------------------------------------------
		// Ableitungen aus dem Dokument und dergleichen...
		// -----------------------------------------------

		IList<ILeistungsvorlage> Leistungsvorlagen { get; } // 0317: $7PosListe

		// 0520: ZusHMI Nicht verschlüsselt
		int ErgaenzendesHeilmittel { get; }

		bool IsDringlicherBedarf { get; }

		// 0520: ZieleBefHinw
		string TherapiezielBefundeHinweise { get; }

		Guid? ArztId { get; }

		// Begegnungen
		IList<IBegegnung> Begegnungen { get; }

		/// <summary>
		/// Not nullable, unlike Unfalltag and Genehmigungsdatum, so callers cannot tell an unset
		/// date from a set one here.
		/// </summary>
		DateTime ErsteBegegnung { get; } // erster Sitzungstag

		DateTime LetzteBegegnung { get; }

		// Geldsummen
		decimal Bruttobetrag { get; }

		decimal Steuerbetrag { get; }

		decimal Nettobetrag { get; }

		decimal Zuzahlungsbetrag { get; }

		/// <summary>
		/// Co-payment for the prescription itself, in addition to the per-session Zuzahlungsbetrag.
		/// </summary>
		decimal ZuzahlungsbetragVerordnung { get; }

		// Viele Kassen verlangen eine zusätzliche Kennung für die einzelne
		// Verordnung. Die Kennung wird wegen nicht überschneidender
		// Zuständigkeit eigentlich nur zusammen mit der Kasse verwendet.
		string ExterneKennung { get; }
	}
}
