/*
 * Adds an ApiKey to the IK and RegistrierNr of ISupportKassenMessage.
 */
namespace sytevel.Asello.Client.Abstractions
{
    public interface ISupportKassenRequest : ISupportKassenMessage
    {
        string ApiKey { get; }
    }
}
