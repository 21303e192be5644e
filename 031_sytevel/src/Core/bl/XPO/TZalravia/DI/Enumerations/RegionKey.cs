/*
 * Lists region keys. Each member's number equals the two-digit code string in the first
 * ValueAndCaption argument, so Bayern = 2 carries "02" and Berlin = 23 carries "23". The second
 * argument repeats that code before the region name to form the caption. Changing a member's
 * number therefore also means changing both of its strings.
 */
using sytevel.Common.Attributes;

namespace sytevel.Core.bl.XPO.TZalravia.DI.Enumerations {

    /// <summary>
    /// ACHTUNG!!!
    /// Der Wert muss mit dem ersten Ziffernblock vom vorletzten Element des Aufrufkennzeichens (Performance Indicator) übereinstimmen!!!
    /// Beispiel Aufrufkennzeichen "12 1040033200900002 14 09 008 0510": 1. Block vom vorletzten Element
    /// Beispiel Job-Id             "12 1040033200900002 14 09 008 0510": reicht bis zum letzten Element
    /// </summary>
    public enum RegionKey {
        /// <summary>
        /// None is the enum's zero default, and both its code and its caption are empty strings.
        /// </summary>
        [ValueAndCaption("", "")]
        None = 0,
        [ValueAndCaption("01", "01 - Baden-Württemberg")]
        Baden_Wuerttemberg = 1,
        [ValueAndCaption("02", "02 - Bayern")]
        Bayern = 2,
        /// <summary>
        /// Berlin has three separate members: Berlin_Ost is 03, Berlin_West is 19 and the combined
        /// Berlin is 23.
        /// </summary>
        [ValueAndCaption("03", "03 - Berlin Ost")]
        Berlin_Ost = 3,
        [ValueAndCaption("04", "04 - Bremen")]
        Bremen = 4,
        [ValueAndCaption("05", "05 - Hamburg")]
        Hamburg = 5,
        [ValueAndCaption("06", "06 - Hessen")]
        Hessen = 6,
        [ValueAndCaption("07", "07 - Niedersachsen")]
        Niedersachsen = 7,
        [ValueAndCaption("08", "08 - Nordrhein-Westfalen")]
        Nordrhein_Westfalen = 8,
        [ValueAndCaption("09", "09 - Rheinland-Pfalz")]
        Rheinland_Pfalz = 9,
        [ValueAndCaption("10", "10 - Saarland")]
        Saarland = 10,
        [ValueAndCaption("11", "11 - Schleswig-Holstein")]
        Schleswig_Holstein = 11,
        [ValueAndCaption("12", "12 - Brandenburg")]
        Brandenburg = 12,
        [ValueAndCaption("13", "13 - Sachsen")]
        Sachsen = 13,
        [ValueAndCaption("14", "14 - Sachsen-Anhalt")]
        Sachsen_Anhalt = 14,
        [ValueAndCaption("15", "15 - Mecklenburg-Vorpommern")]
        Mecklenburg_Vorpommern = 15,
        [ValueAndCaption("16", "16 - Thüringen")]
        Thueringen = 16,
        /// <summary>
        /// Values 17 to 22 are sub-regions placed beside the whole-state keys above, so the list is
        /// not one entry per state. For example, 20 and 21 stand next to Nordrhein_Westfalen at 08.
        /// </summary>
        [ValueAndCaption("17", "17 - Stuttgart und Karlsruhe")]
        Stuttgart_und_Karlsruhe = 17,
        [ValueAndCaption("18", "18 - Freiburg und Tübingen")]
        Freiburg_und_Thuebingen = 18,
        [ValueAndCaption("19", "19 - Berlin West")]
        Berlin_West = 19,
        [ValueAndCaption("20", "20 - Nordrhein")]
        Nordrhein = 20,
        [ValueAndCaption("21", "21 - Westfalen-Lippe")]
        Westfalen_Lippe = 21,
        [ValueAndCaption("22", "22 - Lippe")]
        Lippe = 22,
        [ValueAndCaption("23", "23 - Berlin (gesamt)")]
        Berlin = 23
    }
}
