namespace sytevel.Model.Data.Abstractions.Kartei.Enumerations
{
	/// <summary>
	/// The numbers are sparse and kept to match the codes.
	/// </summary>
	public enum Verordnungsbesonderheit
	{
		keine = 0,
		Zahnarzt = 1, // Verordnung im Zusammenhang mit einer zahnärztlichen Behandlung
		Schwangerschaft = 2, // Die Überschreitung der Richtgrössenvolumen für Frauen im Zusammenhang mit einer Schwangerschaft 
		Entlassmanagement = 4,
		Terminservicestelle = 7, // Terminvermittlung am selben Tag	Nein
	}
}
