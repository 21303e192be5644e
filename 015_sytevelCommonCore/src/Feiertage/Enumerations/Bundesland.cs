/*
 * German federal states, each carrying a two-digit code and a display caption. The numeric value
 * equals the code, so Bayern is 9 with code "09". None has an empty code and caption. A
 * Feiertagskalender built for None gets none of the state-specific holidays, only those added for
 * every state.
 */
using sytevel.Common.Attributes;

namespace sytevel.Common.Core.Feiertage.Enumerations
{
    public enum Bundesland
    {
        [ValueAndCaptionAttribute("", "")]
        None = 0,

        [ValueAndCaptionAttribute("01", "Schleswig-Holstein")]
        Schleswig_Holstein = 1,

        [ValueAndCaptionAttribute("02", "Hamburg")]
        Hamburg = 2,

        [ValueAndCaptionAttribute("03", "Niedersachsen")]
        Niedersachsen = 3,

        [ValueAndCaptionAttribute("04", "Bremen")]
        Bremen = 4,

        [ValueAndCaptionAttribute("05", "Nordrhein-Westfalen")]
        Nordrhein_Westfalen = 5,

        [ValueAndCaptionAttribute("06", "Hessen")]
        Hessen = 6,

        [ValueAndCaptionAttribute("07", "Rheinland-Pfalz")]
        Rheinland_Pfalz = 7,
        /// <summary>
        /// Member names write hyphens as underscores and umlauts as ue, while the caption keeps the
        /// written form.
        /// </summary>
        [ValueAndCaptionAttribute("08", "Baden-Württemberg")]
        Baden_Wuerttemberg = 8,

        [ValueAndCaptionAttribute("09", "Bayern")]
        Bayern = 9,

        [ValueAndCaptionAttribute("10", "Saarland")]
        Saarland = 10,

        [ValueAndCaptionAttribute("11", "Berlin")]
        Berlin = 11,

        [ValueAndCaptionAttribute("12", "Brandenburg")]
        Brandenburg = 12,

        [ValueAndCaptionAttribute("13", "Mecklenburg-Vorpommern")]
        Mecklenburg_Vorpommern = 13,

        [ValueAndCaptionAttribute("14", "Sachsen")]
        Sachsen = 14,

        [ValueAndCaptionAttribute("15", "Sachsen-Anhalt")]
        Sachsen_Anhalt = 15,

        [ValueAndCaptionAttribute("16", "Thüringen")]
        Thueringen = 16
    }
}
