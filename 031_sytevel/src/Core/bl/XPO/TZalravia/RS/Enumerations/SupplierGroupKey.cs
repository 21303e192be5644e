/*
 * Supplier group keys whose captions begin with the two-digit supplier code; unlike SupplierKey,
 * the members set no value string. Single-code members share their integers with SupplierKey, so
 * casting between the two keeps the member name. The three combined-group members 210, 230 and 710
 * have no SupplierKey counterpart.
 */
namespace sytevel.Core.bl.XPO.TZalravia.RS.Enumerations
{
    using sytevel.Common.Attributes;

    public enum SupplierGroupKey
    {
        [ValueAndCaption(Caption = "21 - Masseur/med.Badebetrieb")]
        Masseur_Badebetrieb = 21,

        [ValueAndCaption(Caption = "22 - Krankengymnast/Physiotherapeut")]
        Krankengymnast_Physiotherapeut = 22,

        /// <summary>
        /// A combined group takes the integer of its first code times ten: 21/22 becomes 210, so it
        /// cannot collide with any single two-digit key.
        /// </summary>
        [ValueAndCaption(Caption = "21/22 - Masseur/med.Badebetrieb/Krankengymnast/Physiotherapeut")]
        Masseur_Badebetrieb_Krankengymnast_Physiotherapeut = 210,

        [ValueAndCaption(Caption = "23 - Logopäde")]
        Logopaede = 23,

        [ValueAndCaption(Caption = "24 - Sprachheilpädagoge/Dipl.Pädagoge")]
        Sprachpaedagoge_Dipl_Paedagoge = 24,

        [ValueAndCaption(Caption = "25 - Sonstiger Sprachtherapeut")]
        Sonstige_Sprachtherapeut = 25,

        /// <summary>
        /// 230 covers codes 23, 24 and 25 together, and its caption lists all four profession names
        /// from those three codes.
        /// </summary>
        [ValueAndCaption(Caption = "23/24/25 - Logopäde/Sprachheilpädagoge/Dipl.Pädagoge/Sonstiger Sprachtherapeut")]
        Logopaede_Sprachpaedagoge_Dipl_Paedagoge_Sonstige_Sprachtherapeut = 230,

        [ValueAndCaption(Caption = "26 - Ergotherapeut")]
        Ergotherapeut = 26,

        [ValueAndCaption(Caption = "27 - Krankenhaus")]
        Krankenhaus = 27,

        [ValueAndCaption(Caption = "28 - Kurbetrieb")]
        Kurbetrieb = 28,

        [ValueAndCaption(Caption = "29 - Sonstiger Therapeut")]
        Sonstiger_Therapeut = 29,

        /// <summary>
        /// From 61 onward the members match SupplierKey's secondary block by integer, and no
        /// combined member spans any of 61 to 68.
        /// </summary>
        [ValueAndCaption(Caption = "61 - Rehabilitationssport")]
        Rehabilitationssport = 61,

        [ValueAndCaption(Caption = "62 - Funktionstraining")]
        Funktionstraining = 62,

        [ValueAndCaption(Caption = "63 - Leistungserbringer für ergänzende Rehabilitationsmaßnahmen")]
        Leistungserbringer_fuer_ergaenzende_Rehabilitationsmassnahmen = 63,

        [ValueAndCaption(Caption = "65 - Sonstiger Leistungserbringer")]
        Sonstiger_Leistungserbringer = 65,

        [ValueAndCaption(Caption = "66 - Präventionsmaßnahmen in amb.Kuren")]
        Praeventionsmassnahmen_in_amb_Kuren = 66,

        [ValueAndCaption(Caption = "67 - Ambulantes Rehazentrum/Mobile Rehabilitationseinrichtung")]
        Ambulantes_Rehazentrum = 67,

        [ValueAndCaption(Caption = "68 - Sozialpädiatrische Zentren")]
        Sozialpaediatrische_Zentren = 68,

        [ValueAndCaption(Caption = "71 - Podologen")]
        Podologen = 71,

        [ValueAndCaption(Caption = "72 - Med. Fußpfleger")]
        Med_Fusspfleger = 72,

        /// <summary>
        /// 710 joins codes 71 and 72; the first-code-times-ten pattern keeps it clear of every
        /// single key.
        /// </summary>
        [ValueAndCaption(Caption = "71/72 - Podologen/Med. Fußpfleger")]
        Podologen_Med_Fusspfleger = 710,

    }
}
