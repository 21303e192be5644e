/*
 * Numbers the parts of the address field so that each value is a sum of parts: Title is 1, Address
 * 2 and the bank account 4.
 */
using sytevel.Common.Attributes;

namespace sytevel.Core.bl.XPO.TZalravia.IN.Enumerations {

    /// <summary>
    /// Druckumfang des Adressfeldes
    /// </summary>
    public enum HeaderPrintLevel {

        [ValueAndCaption(Caption = "keine Angaben")]
        None = 0,

        [ValueAndCaption(Caption = "Titel")]
        Title = 1,

        [ValueAndCaption(Caption = "Anschrift")]
        Address = 2,

        /// <summary>
        /// Title_and_Address is 3, which is Title 1 plus Address 2.
        /// </summary>
        [ValueAndCaption(Caption = "Titel und Anschrift")]
        Title_and_Address = 3,

        [ValueAndCaption(Caption = "Bankverbindung")]
        BankingAccount = 4,

        [ValueAndCaption(Caption = "Titel und Bankverbindung")]
        Title_and_BankingAccount = 5,

        [ValueAndCaption(Caption = "Anschrift und Bankverbindung")]
        Address_and_BankingAccount = 6,

        /// <summary>
        /// AllData is 7, the sum 1 + 2 + 4 of all three parts.
        /// </summary>
        [ValueAndCaption(Caption = "allen Angaben")]
        AllData = 7
    }
}
