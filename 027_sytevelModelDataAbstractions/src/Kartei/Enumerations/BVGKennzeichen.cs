namespace sytevel.Model.Data.Abstractions.Kartei.Enumerations
{
	/// <summary>
	/// Only 0 and 6 are defined.
	/// </summary>
	public enum BVGKennzeichen
	{
		keines = 0,
		BVG = 6,  // -> Fahrkosten BVG - 3"oe"1
	}
}
