/*
 * Describes a catalogue entry entity with Positionsnummer and Leistungsart strings.
 */
using sytevel.Common.Data.Abstractions;

namespace sytevel.Model.Data.Abstractions.Katalog
{
	public interface IKatalogeintrag : IEntity, IInput
	{
		string Positionsnummer { get; }

		string Leistungsart { get; }
	}
}
