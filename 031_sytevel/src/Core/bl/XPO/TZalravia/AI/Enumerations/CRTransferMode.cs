/*
 * Three transfer settings, off, single entries or a compound entry at closing, each with a German
 * caption.
 */
using sytevel.Common.Attributes;

namespace sytevel.Core.bl.XPO.TZalravia.AI.Enumerations {
    public enum CRTransferMode {        
        [ValueAndCaption(Caption="Aus")]
        None = 0,
        [ValueAndCaption(Caption="Einzelbuchungen")]
        SingleEntries = 2,
        [ValueAndCaption(Caption="Sammelbuchung bei Abschluß")]
        CompoundEntry = 6
    }
}
