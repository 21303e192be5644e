/*
 * Describes a price query whose settable inputs are Kostentraeger, Tarifgebiet,
 * Leistungserbringerschluessel, Leistungserbringer and an optional Waehrung; the results sit in
 * the Preise list.
 */
using System.Collections.Generic;
using sytevel.Common.Enumerations;
using sytevel.Model.Data.Abstractions.Preise.Enumerations;

namespace sytevel.Model.Data.Abstractions.Preise
{
	public interface IPreisabfrage
	{
		IVertragspartner Kostentraeger { get; set; }

		Tarifkennzeichen Tarifgebiet { get; set; }

		Abrechnungscode Leistungserbringerschluessel { get; set; }

		IVertragspartner Leistungserbringer { get; set; }

		Waehrung? Waehrung { get; set; }

		IList<IPreisdetail> Preise { get; }
	}
}
