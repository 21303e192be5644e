/*
 * Adds Datum, ExterneId and a numeric BelegId to IBelegMessage, as an IEntity and IInput.
 */
using sytevel.Common.Data.Abstractions;

using System;

namespace sytevel.Asello.Client.Abstractions
{
    public interface IBelegResponse : IEntity, IInput, IBelegMessage
    {
        DateTime Datum { get; }
        string ExterneId { get; }
        long BelegId { get; }
    }
}
