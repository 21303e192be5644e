/*
 * The price service answers a price query with another IPreisabfrage and looks up contract
 * communities by group or by key.
 */
using System.Collections.Generic;
using sytevel.Model.Data.Abstractions.Preise.Enumerations;
using sytevel.Common.Data.Abstractions;

namespace sytevel.Model.Data.Abstractions.Preise
{
    public interface ISrvPreisdienst
    {
        IPreisabfrage GetPreise(IPreisabfrage abfrage);

        IList<IVertragspartner> GetVertragsgemeinschaften(Vertragspartnergruppe gruppe);
        IVertragspartner GetVertragsgemeinschaft(string kennung);
    }
}
