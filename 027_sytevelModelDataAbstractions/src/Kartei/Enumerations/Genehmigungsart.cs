/*
 * Lists approval kinds: keine as 0, ausserhalbRegelfall as 1 and langfristig as 2.
 */
namespace sytevel.Model.Data.Abstractions.Kartei.Enumerations
{
	public enum Genehmigungsart
	{
		keine = 0,
		ausserhalbRegelfall = 1,
		langfristig = 2,
 	}
}
