/*
 * Exposes read-only bank details as strings: IBAN, BIC and Kreditinstitut.
 */
namespace sytevel.Model.Data.Abstractions.Abstract
{
	public interface ISupportIBAN
	{
		string IBAN { get; }

		string BIC { get; }

		string Kreditinstitut { get; }
	}
}
