/*
 * Extends the address contract with two read-only name lines.
 */
using sytevel.Common.Core.Daten;

namespace sytevel.Common.SYREVAN.Daten.Stammdaten
{
    public interface IInstitution : IAdresse
    {
        string Name1 { get; }
        string Name2 { get; }
    }
}
