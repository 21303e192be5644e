/*
 * Exposes the case data of a prescription: ICD10 codes, Diagnosegruppe, Leitsymptomatik values,
 * and optional enum markers, flags and approval details.
 */
using System;
using System.Collections.Generic;
using sytevel.Model.Data.Abstractions.HMR.Enumerations;
using sytevel.Model.Data.Abstractions.Kartei.Enumerations;

namespace sytevel.Model.Data.Abstractions.Kartei
{
	public interface ISupportFalldaten
	{
		DateTime? SpaetesterBeginn { get; }

		IList<string> ICD10 { get; } // bis 0412(?): $3ICD

		string Diagnosegruppe { get; }

		IEnumerable<Leitsymptomatik> Leitsymptomatiken { get; }

		/// <summary>
		/// These enum markers are nullable, so null stays distinct from each enum's own zero
		/// member, such as keine or keines.
		/// </summary>
		Zuzahlungskennzeichen? Zuzahlungskennzeichen { get; }

		Unfallkennzeichen? Unfallkennzeichen { get; }

		BVGKennzeichen? BVG { get; }

		bool IsTherapieberichtAngefordert { get; }

		bool IsHausbesuchVerordnet { get; }

		Verordnungsart? Verordnungsart { get; }

		Heilmittelbereich? Heilmittelbereich { get; }

		Verordnungsbesonderheit? Verordnungsbesonderheit { get; }

		Genehmigungsart? Genehmigungsart { get; }

		string Genehmigungskennzeichen { get; }

		DateTime? Genehmigungsdatum { get; }
	}
}
