/*
 * Pairs ISupportBezeichnung with a KassenId typed as object, so implementers pick the type.
 */
using sytevel.Common.Data.Abstractions;

namespace sytevel.Asello.Client.Abstractions
{
    public interface IUeberleitungsZielMessage :
        ISupportBezeichnung
    {
        object KassenId { get; }
    }
}
