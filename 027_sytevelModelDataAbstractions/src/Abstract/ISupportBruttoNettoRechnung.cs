/*
 * Exposes gross amount, tax rate, tax amount and net amount; with Bruttobetrag 119 and Steuersatz
 * 19, the noted formulas give Nettobetrag 100 and Steuerbetrag 19.
 */
namespace sytevel.Model.Data.Abstractions.Abstract
{
	public interface ISupportBruttoNettoRechnung
	{
		decimal Bruttobetrag { get; }

		decimal Steuersatz { get; }

		decimal Steuerbetrag { get; } // brutto - netto

		decimal Nettobetrag { get; } // brutto / (100 + steuersatz) * 100
	}
}
