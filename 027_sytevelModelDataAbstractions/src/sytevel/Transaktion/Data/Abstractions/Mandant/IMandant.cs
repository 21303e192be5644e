/*
 * Describes a tenant with its number, names, limits on the IK count and on concurrent users, and
 * its list of Betriebe. IBetrieb comes from the model Mandant namespace, although this interface
 * sits in the Transaktion namespace.
 */
using System.Collections.Generic;

using sytevel.Common.Data.Abstractions;
using sytevel.Model.Data.Abstractions.Abstract;
using sytevel.Model.Data.Abstractions.Mandant;

namespace sytevel.Transaktion.Data.Abstractions.Mandant
{
    public interface IMandant : IEntity, IInput, ISupportBezeichnung, ISupportAktiv, ISupportAdresse, ISupportPerson
    {
        string MandantNr { get; }
        string Name1 { get; }
        string Name2 { get; }
        int MaxIK { get; }
        int MaxConcurrentUsers { get; }

        IList<IBetrieb> Betriebe { get; }
    }
}
