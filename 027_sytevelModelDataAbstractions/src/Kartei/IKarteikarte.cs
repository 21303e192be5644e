/*
 * Describes a patient card entity that combines person, address, invoice-recipient and
 * external-account data and holds lists of Befreiungen, Verordnungen and Begegnungen.
 */
using System.Collections.Generic;
using sytevel.Common.Data.Abstractions;
using sytevel.Model.Data.Abstractions.Abstract;
using sytevel.Model.Data.Abstractions.Rechnungen;

namespace sytevel.Model.Data.Abstractions.Kartei
{
	public interface IKarteikarte : IEntity,
											IInput,
											ISupportBezeichnung,
											ISupportAktiv,
											ISupportPerson,
											ISupportAdresse,
											ISupportRechnungsempfaenger,
											ISupportVerweisExternesKonto
	{
		// Timeline
		IEnumerable<ISupportTimelineElement> TimelineElements { get; }

		IList<IBefreiung> Befreiungen { get; }

		IList<IVerordnung> Verordnungen { get; }

		IVerordnung NeusteVerordnung { get; } // die letzte Verordnung, die als Vorlage für eine neue Verordnung dient

		/// <summary>
		/// IBegegnung and IBefreiung each expose a Patient of type IKarteikarte, so entries of
		/// these lists point back to a card.
		/// </summary>
		IList<IBegegnung> Begegnungen { get; }
	}
}
