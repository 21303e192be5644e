/*
 * Scheduler qualification kind. Keine (0) has an empty value and caption, and 1 to 5 show their
 * names; Geraet is stored as "Gerät".
 */
using sytevel.Common.Data.Abstractions;
using sytevel.Common.Attributes;
namespace sytevel.Common.SYREVAN.TZalravia.Scheduler.Model.Enumerations
{
    public enum Qualifikationsart
    {
        [ValueAndCaption("","")] Keine = 0,
        [ValueAndCaption("Person", "Person")] Person = 1,
        [ValueAndCaption("Ort", "Ort")] Ort = 2,
        [ValueAndCaption("Gruppe", "Gruppe")] Gruppe = 3,
        [ValueAndCaption("Gerät", "Gerät")] Geraet = 4,
        [ValueAndCaption("Extern", "Extern")] Extern = 5
    }
}
