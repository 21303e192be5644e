/*
 * Holds one price line: HPN, an optional Sonderform, Leistungsdatum, Wiederholungen and CargoId
 * are settable, and Preislisteneintrag is read-only.
 */
using System;
using sytevel.Model.Data.Abstractions.Preise.Enumerations;

namespace sytevel.Model.Data.Abstractions.Preise
{
	public interface IPreisdetail
	{
		string HPN { get; set; }

		Sonderform? Sonderform { get; set; }

		DateTime Leistungsdatum { get; set; }

		int Wiederholungen { get; set; }

		string CargoId { get; set; }

		IPreislisteneintrag Preislisteneintrag { get; }
	}
}
