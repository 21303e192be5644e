using sytevel.Common.Attributes;

namespace sytevel.Common.Core.Feiertage.Enumerations
{
    /// <summary>
    /// Deutsche Feiertage.<br />
    /// 1 ... "Neujahrstag"<br />
    /// 2 ... "Heilige Drei Könige"<br />
    /// 3 ... "Karfreitag"<br />
    /// 4 ... "Ostermontag"<br />
    /// 5 ... "Tag der Arbeit"<br />
    /// 6 ... "Christi Himmelfahrt"<br />
    /// 7 ... "Pfingstmontag"<br />
    /// 8 ... "Fronleichnam"<br />
    /// 9 ... "Mariä Himmelfahrt"<br />
    /// 10 ... "Tag der Deutschen Einheit"<br />
    /// 11 ... "Reformationstag"<br />
    /// 12 ... "Allerheiligen"<br />
    /// 13 ... "Buss_und_Bettag"<br />
    /// 14 ... "Erster Weihnachtsfeiertag"<br />
    /// 15 ... "Zweiter Weihnachtsfeiertag"<br />
    /// 16 ... "Sylvester"<br />
    /// 17 ... "Heilig Abend"<br />
    /// 18 ... "Internationaler Frauentag"<br />
    /// 19 ... "Weltkindertag"<br />
    /// </summary>
    public enum Feiertag
    {
        /// <summary>
        /// 1
        /// </summary>
        [ValueAndCaption(Caption = "Neujahrstag")]
        Neujahrstag = 1,

        /// <summary>
        /// 2
        /// </summary>
        [ValueAndCaption(Caption = "Heilige Drei Könige")]
        Heilige_Drei_Koenige = 2,

        /// <summary>
        /// 3
        /// </summary>
        [ValueAndCaption(Caption = "Karfreitag")]
        Karfreitag = 3,

        /// <summary>
        /// 4
        /// </summary>
        [ValueAndCaption(Caption = "Ostermontag")]
        Ostermontag = 4,

        /// <summary>
        /// 5
        /// </summary>
        [ValueAndCaption(Caption = "Tag der Arbeit")]
        Tag_der_Arbeit = 5,

        /// <summary>
        /// 6
        /// </summary>
        [ValueAndCaption(Caption = "Christi Himmelfahrt")]
        Christi_Himmelfahrt = 6,

        /// <summary>
        /// 7
        /// </summary>
        [ValueAndCaption(Caption = "Pfingstmontag")]
        Pfingstmontag = 7,

        /// <summary>
        /// 8
        /// </summary>
        [ValueAndCaption(Caption = "Fronleichnam")]
        Fronleichnam = 8,

        /// <summary>
        /// 9
        /// </summary>
        [ValueAndCaption(Caption = "Mariä Himmelfahrt")]
        Mariae_Himmelfahrt = 9,

        /// <summary>
        /// 10
        /// </summary>
        [ValueAndCaption(Caption = "Tag der Deutschen Einheit")]
        Tag_der_Deutschen_Einheit = 10,

        /// <summary>
        /// 11
        /// </summary>
        [ValueAndCaption(Caption = "Reformationstag")]
        Reformationstag = 11,

        /// <summary>
        /// 12
        /// </summary>
        [ValueAndCaption(Caption = "Allerheiligen")]
        Allerheiligen = 12,

        /// <summary>
        /// 13
        /// </summary>
        [ValueAndCaption(Caption = "Buss_und_Bettag")]
        Buss_und_Bettag = 13,

        /// <summary>
        /// 14
        /// </summary>
        [ValueAndCaption(Caption = "Erster Weihnachtsfeiertag")]
        Erster_Weihnachtsfeiertag = 14,

        /// <summary>
        /// 15
        /// </summary>
        [ValueAndCaption(Caption = "Zweiter Weihnachtsfeiertag")]
        Zweiter_Weihnachtsfeiertag = 15,

        /// <summary>
        /// 16
        /// </summary>
        [ValueAndCaption(Caption = "Sylvester")]
        Sylvester = 16,

        /// <summary>
        /// 17
        /// </summary>
        [ValueAndCaption(Caption = "Heilig Abend")]
        Heilig_Abend = 17,

        /// <summary>
        /// 18
        /// </summary>
        [ValueAndCaption(Caption = "Internationaler Frauentag")]
        Internationaler_Frauentag = 18,

        /// <summary>
        /// 19
        /// </summary>
        [ValueAndCaption(Caption = "Weltkindertag")]
        Weltkindertag = 19,
    }
}
