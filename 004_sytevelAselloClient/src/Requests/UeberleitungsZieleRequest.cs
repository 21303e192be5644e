using sytevel.Asello.Client.Abstractions;

namespace sytevel.Asello.Client.Requests
{
    /// <summary>
    /// Asks for the tills a practice can transfer receipts to.
    /// </summary>
    public sealed class UeberleitungsZieleRequest : ISupportKassenRequest
    {
        public string ApiKey { get; set; }
        public string IK { get; set; }
        public string RegistrierNr { get; set; }
    }
}
