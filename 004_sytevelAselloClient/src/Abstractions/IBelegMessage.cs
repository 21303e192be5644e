/*
 * Bundles a Betrag, three texts, the target Kasse and an optional UeberleitungId with the
 * inherited IK and RegistrierNr.
 */
using System;

namespace sytevel.Asello.Client.Abstractions
{
    public interface IBelegMessage : ISupportKassenMessage
    {
        IUeberleitungsZielMessage Kasse { get; }
        Guid? UeberleitungId { get; }

        decimal Betrag { get; }
        string Bezeichnung { get; }
        string Beschreibung { get; }
        string Notiz { get; }
    }
}
