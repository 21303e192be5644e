/*
 * Chooses whether to print a remittance slip and with which of two bank accounts. None is 1, so
 * the zero default matches no member.
 */
using sytevel.Common.Attributes;

namespace sytevel.Core.bl.XPO.TZalravia.IN.Enumerations {

    public enum PrintRemittance {
        [ValueAndCaption(Caption = "nein")]
        None = 1,

        [ValueAndCaption(Caption = "Bankverbindung 1")]
        BankAccount1 = 2,

        [ValueAndCaption(Caption = "Bankverbindung 2")]
        BankAccount2 = 3
    }
}
