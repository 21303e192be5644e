/*
 * Defines a documentation entity with a settable Bezeichnung and Text string.
 */
using sytevel.Common.Core.Daten;

namespace sytevel.Common.SYREVAN.Daten.Kartei
{
    public interface IDokumentation : IEntity
    {
        string Bezeichnung { get; set; }
        string Text { get; set; }
    }
}
