/*
 * Same patterns as DocumentNoFormat but without the "VB-" prefix. %C, %Y and %# combine company,
 * year and running number, and User_Defined carries an empty pattern.
 */
using sytevel.Common.Attributes;

namespace sytevel.Core.bl.XPO.TZalravia.IN.Enumerations {

    public enum InvoiceNoFormat {
        [ValueAndCaption("%#", "Standard (fortlaufend)")]
        Default = 0,
        [ValueAndCaption("%C %#", "fortlaufend mit Betrieb")]
        Include_Company = 1,
        [ValueAndCaption("%Y.%#", "fortlaufend mit Jahr")]
        Include_Year = 2,
        [ValueAndCaption("%C %Y.%#", "fortlaufend mit Betrieb und Jahr")]
        Include_Company_And_Year = 3,
        [ValueAndCaption("", "benutzerdefiniert")]
        User_Defined = 4
    }

}
