using System.Xml.Serialization;

namespace sytevel.Model.Data.Abstractions.Kartei.Enumerations
{
	/// <summary>
	/// Implicit values follow their anchor: PhysiotherapieGKV is 1301 through
	/// ErnaehrungstherapieGKV 1305. Reordering changes stored numbers.
	/// </summary>
	public enum Verordnungstyp
	{
		Selbstzahler = 0,
		Beihilfe,
		Privat,

		// Krankenkasse ICD10
		Muster13 = 1300,
		PhysiotherapieGKV,
		LogopaedieGKV,
		ErgotherapieGKV,
		PodologieGKV,
		ErnaehrungstherapieGKV,
		ZahnarztGKV = 1309,
		MusterZA = 1399,

		// Heilfuersorge
		Muster14 = 1400,

		// Unfallkasse
		Muster16 = 1600,

		// Sozialhilfe
		Muster18 = 1800,

		// BG
		PhysiotherapieGUV = 2400,
		ErgotherapieGUV = 2402,

		// REHA
		RehasportGKV = 5600, //  Mit Muster "R" ist in den Feldern 0104 'Personenkennzahl des Veranlassers' und 0105 'Personenkennzahl des behandelnden Arztes' von 'Basisdaten' die Personenkennziffer nach dem XPersV zu verschlüsseln. Dadurch ist die Rehabilitationseinrichtung über die Veranlassung informiert.
		RehasportGRV = 5601,
	}
}
