/*
 * Exposes read-only decimal totals for gross, tax and net amounts, without a tax rate.
 */
namespace sytevel.Model.Data.Abstractions.Abstract
{
	public interface ISupportBruttoNettoSummen
	{
		decimal Bruttobetrag { get; }

		decimal Steuerbetrag { get; }

		decimal Nettobetrag { get; }
	}
}
