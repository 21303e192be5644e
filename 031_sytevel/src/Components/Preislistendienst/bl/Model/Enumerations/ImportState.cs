/*
 * Price list import status, from 0 (new) to 3 (imported), with captions only; an unset value reads
 * as a new price list.
 */
using sytevel.Common.Attributes;

namespace sytevel.Components.Preislistendienst.bl.Model.Enumerations
{
    public enum ImportState
    {
        [ValueAndCaption(Caption = "Neue Preisliste")]
        None = 0,

        [ValueAndCaption(Caption = "Korrektur verfügbar")]
        Expired = 1,

        [ValueAndCaption(Caption = "Neuer Import erforderlich")]
        InComplete = 2,

        [ValueAndCaption(Caption = "importiert")]
        Valid = 3
    }
}
