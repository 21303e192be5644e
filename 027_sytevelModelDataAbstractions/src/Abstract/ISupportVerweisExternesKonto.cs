/*
 * Exposes one KontoNr string that, unlike the sibling interfaces, can also be set.
 */
namespace sytevel.Model.Data.Abstractions.Abstract
{
	public interface ISupportVerweisExternesKonto
	{
		string KontoNr { get; set; }
	}
}
