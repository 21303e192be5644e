/*
 * Billing codes for service-provider groups. Each member's numeric value equals its two-digit
 * code, so casting a member to int gives the same number as its attribute's value string. Each
 * caption prefixes that code to a readable group name. None is 0 with an empty value string and an
 * empty caption.
 */
using sytevel.Common.Attributes;

namespace sytevel.Core.bl.XPO.KTR302.Model.Enumerations
{
    public enum Abrechnungscode
    {
        /// <summary>
        /// The empty value string sets an unset code apart from every real two-digit code.
        /// </summary>
        [ValueAndCaption("", "")]
        None = 0,

        [ValueAndCaption("21", "21 - Masseur/med.Badebetrieb")]
        Masseur_Badebetrieb = 21,

        [ValueAndCaption("22", "22 - Krankengymnast/Physiotherapeut")]
        Krankengymnast_Physiotherapeut = 22,

        [ValueAndCaption("23", "23 - Logopäde")]
        Logopaede = 23,

        [ValueAndCaption("24", "24 - Sprachheilpädagoge/Dipl.Pädagoge")]
        Sprachpaedagoge_Dipl_Paedagoge = 24,

        [ValueAndCaption("25", "25 - Sonstiger Sprachtherapeut")]
        Sonstige_Sprachtherapeut = 25,

        [ValueAndCaption("26", "26 - Ergotherapeut")]
        Ergotherapeut = 26,

        [ValueAndCaption("27", "27 - Krankenhaus")]
        Krankenhaus = 27,

        [ValueAndCaption("28", "28 - Kurbetrieb")]
        Kurbetrieb = 28,

        [ValueAndCaption("29", "29 - Sonstiger Therapeut")]
        Sonstiger_Therapeut = 29,

        /// <summary>
        /// Numbering jumps here from 29 to 61; casting any number in between gives an unnamed value
        /// rather than a member.
        /// </summary>
        [ValueAndCaption("61", "61 - Rehabilitationssport")]
        Rehabilitationssport = 61,

        [ValueAndCaption("62", "62 - Funktionstraining")]
        Funktionstraining = 62,

        [ValueAndCaption("63", "63 - Leistungserbringer für ergänzende Rehabilitationsmaßnahmen")]
        Leistungserbringer_fuer_ergaenzende_Rehabilitationsmassnahmen = 63,

        /// <summary>
        /// 64 has no member, so 63 is followed directly by 65.
        /// </summary>
        [ValueAndCaption("65", "65 - Sonstiger Leistungserbringer")]
        Sonstiger_Leistungserbringer = 65,

        [ValueAndCaption("66", "66 - Präventionsmaßnahmen in amb.Kuren")]
        Praeventionsmassnahmen_in_amb_Kuren = 66,

        [ValueAndCaption("67", "67 - Ambulantes Rehazentrum/Mobile Rehabilitationseinrichtung")]
        Ambulantes_Rehazentrum = 67,

        [ValueAndCaption("68", "68 - Sozialpädiatrische Zentren")]
        Sozialpaediatrische_Zentren = 68,

        /// <summary>
        /// Another gap: 69 and 70 have no member.
        /// </summary>
        [ValueAndCaption("71", "71 - Podologen")]
        Podologen = 71,

        [ValueAndCaption("72", "72 - Med. Fußpfleger")]
        Med_Fusspfleger = 72,
    }
}
