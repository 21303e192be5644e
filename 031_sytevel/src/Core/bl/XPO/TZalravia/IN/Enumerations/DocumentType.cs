using sytevel.Common.Attributes;

namespace sytevel.Core.bl.XPO.TZalravia.IN.Enumerations {

    /// <summary>
    /// Belegart bei der Abrechnung von Rezepten, Heilmittelverordnungen u. a.
    /// </summary>
    public enum DocumentType {

        /// <summary>
        /// Keine Belegart (leere Spalte)
        /// </summary>
        [ValueAndCaption("", "keine Angabe")]
        NONE = -1,

        /// <summary>
        /// Kassenrechnung für Papiereinreichung
        /// </summary>
        [ValueAndCaption("00", "Kassenrechnung Papier")]
        II_Paper = 0,

        /// <summary>
        /// Kassenrechnung für § 302 Test
        /// </summary>
        [ValueAndCaption("01", "Kassenrechnung Testbetrieb")]
        II_302T = 1,

        /// <summary>
        /// Kassenrechnung für § 302 Echt
        /// </summary>
        [ValueAndCaption("02", "Kassenrechnung Echtbetrieb")]
        II_302E = 2,

        /// <summary>
        /// Kassenrechnung für § 302 Mischbetrieb
        /// </summary>
        [ValueAndCaption("03", "Kassenrechnung Mischbetrieb")]
        II_302E_EXT = 3,

        /// <summary>
        /// LVA-Rechnung
        /// </summary>
        [ValueAndCaption("05", "Sammelrechnung LVA")]
        II_LVA = 5,

        /// <summary>
        /// BFA-Rechnung
        /// </summary>
        [ValueAndCaption("06", "Sammelrechnung BFA")]
        II_BFA = 6,

        /// <summary>
        /// Einzelrechnung für stationären Patienten
        /// </summary>
        [ValueAndCaption("07", "Einzelrechnung stationär")]
        II_Single = 7,


        #region Accidentinsurance

        /// <summary>
        /// BG/GUV-Rechnung für ambulanten Patienten
        /// </summary>
        [ValueAndCaption("10", "BG/GUV-Rechnung")]
        AI_Normal = 10,
        /// <summary>
        /// BG/GUV-Rechnung für ambulanten Patienten
        /// </summary>
        [ValueAndCaption("11", "BG/GUV-Rechnung EAP")]
        AI_EAP = 11,
        /// <summary>
        /// BG/GUV-Rechnung für stationären Patienten
        /// </summary>
        [ValueAndCaption("13", "BG/GUV-Rechnung stationär")]
        AI_Linear = 13,
        

        #endregion


        #region Private Insurance

        /// <summary>
        /// Privatrechnung für ambulanten Patienten
        /// </summary>
        [ValueAndCaption("20", "Privatrechnung ambulant")]
        PI_Normal = 20,
        /// <summary>
        /// Lapse-Rechnung für ambulanten Patienten
        /// </summary>
        [ValueAndCaption("21", "Terminsäumnisrechnung")]
        PI_Lapse = 21,
        /// <summary>
        /// Eigenanteil-Rechnung für ambulanten Patienten
        /// </summary>
        [ValueAndCaption("22", "Eigenanteilsrechnung")]
        PI_SimpleTransit = 22,
        /// <summary>
        /// Privatrechnung für stationären Patienten
        /// </summary>
        [ValueAndCaption("23", "Privatrechnung stationär")]
        PI_Linear = 23,

        #endregion


        /// <summary>
        /// Beleg für Rechenzentrum (intern, nicht für Benutzer - nur für RZ)
        /// </summary>
        [ValueAndCaption("30", "Beleg für Rechenzentrum")]
        DPSC = 30,


        #region CashSystemDocuments

        /// <summary>
        /// Rechnung für die Praxis
        /// </summary>
        [ValueAndCaption("60", "Betriebsrechnung")]
        CS_Independent = 60,
        /// <summary>
        /// Vergütungsbeleg (interne Rechnung/Beleg)
        /// </summary>
        [ValueAndCaption("70", "Vergütungsbeleg")]
        CS_Employee = 70,

        #endregion
        
        /// <summary>
        /// Überweisungsformular
        /// </summary>
        [ValueAndCaption("89", "Überweisungsformular")]
        Remittance = 89,

        #region Reminder

        /// <summary>
        /// 1. Mahnung
        /// </summary>
        [ValueAndCaption("91", "1. Mahnung")]
        Reminder_1 = 91,
        /// <summary>
        /// 2. Mahnung
        /// </summary>
        [ValueAndCaption("92", "2. Mahnung")]
        Reminder_2 = 92,
        /// <summary>
        /// 3. Mahnung
        /// </summary>
        [ValueAndCaption("93", "3. Mahnung")]
        Reminder_3 = 93,
        /// <summary>
        /// 4. Mahnung
        /// </summary>
        [ValueAndCaption("94", "4. Mahnung")]
        Reminder_4 = 94,

        #endregion


        /// <summary>
        /// Honorarvereinbarung
        /// </summary>
        [ValueAndCaption("98", "Honorarvereinbarung")]
        FeeAgreement = 98,

        /// <summary>
        /// Zuzahlungsaufforderung
        /// </summary>
        [ValueAndCaption("99", "Zuzahlungsaufforderung")]
        CoPaymentDemand = 99,
    }
}
