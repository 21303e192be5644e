/*
 * Lists co-payment markers numbered 0 to 5, with keine as 0 and two uebergang variants.
 */
namespace sytevel.Model.Data.Abstractions.Kartei.Enumerations
{
	public enum Zuzahlungskennzeichen
	{
		keine = 0,
		befreit = 1,
		verweigert = 2, // -> Exp't Zuzahlung
		pflichtig = 3,
		uebergangBefreit = 4,
		uebergangPflichtig = 5,
	}
}
