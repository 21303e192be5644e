/*
 * German federal states whose value strings hold the codes 01 to 16. Members carry no explicit
 * numbers, so each state's underlying int equals its code (None is 0, Schleswig_Holstein 1,
 * Thueringen 16) as long as the declaration order is kept.
 */
using sytevel.Common.Attributes;

namespace sytevel.Core.bl.XPO.KTR302.Model.Enumerations
{
    public enum Bundesland
    {
        /// <summary>
        /// Inserting a member anywhere but the end would shift every later underlying value out of
        /// line with its code string.
        /// </summary>
        [ValueAndCaption("", "")]
        None,

        [ValueAndCaption("01", "01 - Schleswig-Holstein")]
        Schleswig_Holstein,

        [ValueAndCaption("02", "02 - Hamburg")]
        Hamburg,

        [ValueAndCaption("03", "03 - Niedersachsen")]
        Niedersachsen,

        [ValueAndCaption("04", "04 - Bremen")]
        Bremen,

        [ValueAndCaption("05", "05 - Nordrhein-Westfalen")]
        Nordrhein_Westfalen,

        [ValueAndCaption("06", "06 - Hessen")]
        Hessen,

        [ValueAndCaption("07", "07 - Rheinland-Pfalz")]
        Rheinland_Pfalz,

        [ValueAndCaption("08", "08 - Baden-Württemberg")]
        Baden_Wuerttemberg,

        [ValueAndCaption("09", "09 - Bayern")]
        Bayern,

        [ValueAndCaption("10", "10 - Saarland")]
        Saarland,

        [ValueAndCaption("11", "11 - Berlin")]
        Berlin,

        [ValueAndCaption("12", "12 - Brandenburg")]
        Brandenburg,

        [ValueAndCaption("13", "13 - Mecklenburg-Vorpommern")]
        Mecklenburg_Vorpommern,

        [ValueAndCaption("14", "14 - Sachsen")]
        Sachsen,

        [ValueAndCaption("15", "15 - Sachsen-Anhalt")]
        Sachsen_Anhalt,

        [ValueAndCaption("16", "16 - Thüringen")]
        Thueringen,
    }
}
