/*
 * Reference-date choices: price date, first service, last service and prescription date. They are
 * numbered 1 to 4, carry captions only and have no 0 member.
 */
using sytevel.Common.Attributes;

namespace sytevel.Core.bl.XPO.TZalravia.RS.Enumerations
{
    public enum Separation
    {
        [ValueAndCaption(Caption = "Preisdatum")] PriceDate = 1,
        [ValueAndCaption(Caption = "erste Leistung")] FirstAppointment = 2,
        [ValueAndCaption(Caption = "letzte Leistung")] LastAppointment = 3,
        [ValueAndCaption(Caption = "Verordnungsdatum")] PrescriptionDate = 4
    }
}
