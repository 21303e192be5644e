/*
 * Contract for a Diagnosegruppe: an IEntity, IInput and ISupportBezeichnung that also exposes
 * Buch.
 */
using sytevel.Common.Data.Abstractions;

namespace sytevel.HMR2020.GraphQL.Client.Abstractions
{
    public interface IDiagnosegruppe : IEntity, IInput, ISupportBezeichnung
    {
        string Buch { get; }
    }
}
