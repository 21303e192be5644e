/*
 * Supplier keys whose integer equals the two-digit value string, each also tagged with a
 * SupplierKeyFirstDigit string. Members split into a primary block from 21 to 29 and a secondary
 * block from 61 to 72, with None as 0 and empty strings.
 */
using sytevel.Common.Attributes;
using sytevel.Core.bl.XPO.TZalravia.RS.Attributes;


namespace sytevel.Core.bl.XPO.TZalravia.RS.Enumerations
{
    public enum SupplierKey
    {
        #region None
        /// <summary>
        /// None uses empty strings for both attributes and, being 0, is the default value of the
        /// enum.
        /// </summary>
        [SupplierKeyFirstDigit("")]
        [ValueAndCaption("", "")]
        None = 0,
        #endregion None

        #region Primary
        /// <summary>
        /// The first-digit string is not derived from the key: it runs from 1 to 9 over keys 21 to
        /// 29 but skips 7, and 23 and 24 both get 3.
        /// </summary>
        [SupplierKeyFirstDigit("1")]
        [ValueAndCaption("21", "21 - Masseur/med.Badebetrieb")]
        Masseur_Badebetrieb = 21,

        [SupplierKeyFirstDigit("2")]
        [ValueAndCaption("22", "22 - Krankengymnast/Physiotherapeut")]
        Krankengymnast_Physiotherapeut = 22,

        [SupplierKeyFirstDigit("3")]
        [ValueAndCaption("23", "23 - Logopäde")]
        Logopaede = 23,

        [SupplierKeyFirstDigit("3")]
        [ValueAndCaption("24", "24 - Sprachheilpädagoge/Dipl.Pädagoge")]
        Sprachpaedagoge_Dipl_Paedagoge = 24,

        [SupplierKeyFirstDigit("4")]
        [ValueAndCaption("25", "25 - Sonstiger Sprachtherapeut")]
        Sonstige_Sprachtherapeut = 25,

        [SupplierKeyFirstDigit("5")]
        [ValueAndCaption("26", "26 - Ergotherapeut")]
        Ergotherapeut = 26,

        [SupplierKeyFirstDigit("6")]
        [ValueAndCaption("27", "27 - Krankenhaus")]
        Krankenhaus = 27,

        [SupplierKeyFirstDigit("8")]
        [ValueAndCaption("28", "28 - Kurbetrieb")]
        Kurbetrieb = 28,

        [SupplierKeyFirstDigit("9")]
        [ValueAndCaption("29", "29 - Sonstiger Therapeut")]
        Sonstiger_Therapeut = 29,
        #endregion Primary

        #region Secondary
        /// <summary>
        /// In the secondary block the first digit repeats primary ones: 61 has 6 like 27, and 62,
        /// 71 and 72 all have 7, so the digit alone does not identify a key.
        /// </summary>
        [SupplierKeyFirstDigit("6")]
        [ValueAndCaption("61", "61 - Rehabilitationssport")]
        Rehabilitationssport = 61,

        [SupplierKeyFirstDigit("7")]
        [ValueAndCaption("62", "62 - Funktionstraining")]
        Funktionstraining = 62,

        /// <summary>
        /// Keys 63 to 68 carry an empty first digit, as None does, so by that attribute alone they
        /// cannot be told apart from None or from each other.
        /// </summary>
        [SupplierKeyFirstDigit("")]
        [ValueAndCaption("63", "63 - Leistungserbringer für ergänzende Rehabilitationsmaßnahmen")]
        Leistungserbringer_fuer_ergaenzende_Rehabilitationsmassnahmen = 63,

        [SupplierKeyFirstDigit("")]
        [ValueAndCaption("65", "65 - Sonstiger Leistungserbringer")]
        Sonstiger_Leistungserbringer = 65,

        [SupplierKeyFirstDigit("")]
        [ValueAndCaption("66", "66 - Präventionsmaßnahmen in amb.Kuren")]
        Praeventionsmassnahmen_in_amb_Kuren = 66,

        [SupplierKeyFirstDigit("")]
        [ValueAndCaption("67", "67 - Ambulantes Rehazentrum/Mobile Rehabilitationseinrichtung")]
        Ambulantes_Rehazentrum = 67,

        [SupplierKeyFirstDigit("")]
        [ValueAndCaption("68", "68 - Sozialpädiatrische Zentren")]
        Sozialpaediatrische_Zentren = 68,

        [SupplierKeyFirstDigit("7")]
        [ValueAndCaption("71", "71 - Podologen")]
        Podologen = 71,

        [SupplierKeyFirstDigit("7")]
        [ValueAndCaption("72", "72 - Med. Fußpfleger")]
        Med_Fusspfleger = 72,
        #endregion Secondary
    }
}
