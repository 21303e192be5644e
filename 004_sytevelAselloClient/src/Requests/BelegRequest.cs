using sytevel.Asello.Client.Abstractions;
using sytevel.Asello.Client.Messages;

using System;

namespace sytevel.Asello.Client.Requests
{
    /// <summary>
    /// A receipt to be booked at the till chosen as transfer target.
    /// </summary>
    public sealed class BelegRequest : IBelegMessage, ISupportKassenRequest
    {
        public string ApiKey { get; set; }
        public string IK { get; set; }
        public string RegistrierNr { get; set; }

        public UeberleitungsZielMessage Kasse { get; set; }
        public Guid? UeberleitungId { get; set; }

        public decimal Betrag { get; set; }
        public string Bezeichnung { get; set; }
        public string Beschreibung { get; set; }
        public string Notiz { get; set; }

        IUeberleitungsZielMessage IBelegMessage.Kasse => Kasse;
    }
}
