/*
 * Describes a contract partner identified by Kennung and IK, named by Bezeichnung and classified
 * by a Vertragspartnergruppe; every member is settable.
 */
using sytevel.Common.Data.Abstractions;
using sytevel.Model.Data.Abstractions.Preise.Enumerations;

namespace sytevel.Model.Data.Abstractions.Preise
{
    public interface IVertragspartner : IEntity, IInput, ISupportBezeichnung
    {
        string Kennung { get; set; }
        string Bezeichnung { get; set; }
	    Vertragspartnergruppe Gruppe { get; set; }
        string IK { get; set; }
    }
}
