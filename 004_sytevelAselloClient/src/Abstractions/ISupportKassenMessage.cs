/*
 * Supplies the IK and RegistrierNr that the other message interfaces inherit.
 */
namespace sytevel.Asello.Client.Abstractions
{
    public interface ISupportKassenMessage
    {
        string IK { get; }
        string RegistrierNr { get; }
    }
}
