/*
 * Input that names a target GeraeteId, a Befehl and its Parameter, all as strings.
 */
using sytevel.Common.Data.Abstractions;

namespace sytevel.Asello.Client.Abstractions
{
    public interface ICommandRequest : IInput
    {
        string GeraeteId { get; }
        string Befehl { get; }
        string Parameter { get; }
    }
}
