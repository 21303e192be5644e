/*
 * Lists document number patterns that start with "VB-". The captions tie the placeholders %C, %Y
 * and %# to company, year and running number, combined in that order. User_Defined has an empty
 * pattern.
 */
using sytevel.Common.Attributes;

namespace sytevel.Core.bl.XPO.TZalravia.IN.Enumerations {

    public enum DocumentNoFormat {
        [ValueAndCaption("VB-%#", "Standard (fortlaufend)")]
        Default = 0,
        [ValueAndCaption("VB-%C %#", "fortlaufend mit Betrieb")]
        Include_Company = 1,
        [ValueAndCaption("VB-%Y.%#", "fortlaufend mit Jahr")]
        Include_Year = 2,
        [ValueAndCaption("VB-%C %Y.%#", "fortlaufend mit Betrieb und Jahr")]
        Include_Company_And_Year = 3,
        [ValueAndCaption("", "benutzerdefiniert")]
        User_Defined = 4
    }

}
