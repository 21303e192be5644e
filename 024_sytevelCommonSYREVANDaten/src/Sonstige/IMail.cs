/*
 * Defines a settable message entity with sender, single recipient, subject and body, all plain
 * strings.
 */
using sytevel.Common.Core.Daten;

namespace sytevel.Common.SYREVAN.Daten.Sonstige
{
    public interface IMail : IEntity
    {
        string Absender { get; set; }
        string Empfaenger { get; set; }
        string Betreff { get; set; }
        string Nachricht { get; set; }
    }
}
