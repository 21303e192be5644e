/*
 * Adds ConnectionId and ClientName to an entity that also carries ISupportBezeichnung data.
 */
using sytevel.Common.Data.Abstractions;

namespace sytevel.Asello.Client.Abstractions
{
    public interface IGeraeteResponse : IEntity, IInput, ISupportBezeichnung
    {
        string ConnectionId { get; }
        string ClientName { get; }
    }
}
