/*
 * Confirmation state: 0 is unspecified with empty strings, 1 has the value "Ja" (confirmed), and 2
 * has "Nein" (cancelled).
 */
using sytevel.Common.Attributes;

namespace sytevel.Core.bl.XPO.TZalravia.Scheduler.Model.Enumerations
{
    public enum BestaetigungsStatus
    {
        [ValueAndCaption("", "")] Keine_Angabe = 0,
        [ValueAndCaption("Ja", "Bestätigt")] Bestaetigt = 1,
        [ValueAndCaption("Nein", "Storniert")] Storniert = 2
    }
}
