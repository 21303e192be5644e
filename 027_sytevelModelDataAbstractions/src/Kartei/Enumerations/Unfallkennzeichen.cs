/*
 * Lists accident markers numbered 0 to 3, with keines as 0.
 */
namespace sytevel.Model.Data.Abstractions.Kartei.Enumerations
{
	public enum Unfallkennzeichen
	{
		keines = 0,
		Arbeitsunfall = 1,
		Unfallfolgen = 2,
		Sonstiges = 3
	}
}
