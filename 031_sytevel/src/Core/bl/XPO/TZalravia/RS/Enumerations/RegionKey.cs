/*
 * Region keys whose integer equals the two-digit value string, zero-padded below ten, with
 * captions that repeat that code before the region name. Keys 0 to 25 cover nationwide, state and
 * sub-state areas, and keys 90 to 99 form a special-payer block.
 */
using sytevel.Common.Attributes;

namespace sytevel.Core.bl.XPO.TZalravia.RS.Enumerations
{
    public enum RegionKey
    {
        /// <summary>
        /// Bundeseinheitlich is 0 with value "00", so it is also the default of an uninitialised
        /// RegionKey.
        /// </summary>
        [ValueAndCaption("00", "00 - bundeseinheitlich")] Bundeseinheitlich = 0,
        [ValueAndCaption("01", "01 - Baden-Württemberg")] Baden_Wuerttemberg = 1,
        [ValueAndCaption("02", "02 - Bayern")] Bayern = 2,
        [ValueAndCaption("03", "03 - Berlin Ost")] Berlin_Ost = 3,
        [ValueAndCaption("04", "04 - Bremen")] Bremen = 4,
        [ValueAndCaption("05", "05 - Hamburg")] Hamburg = 5,
        [ValueAndCaption("06", "06 - Hessen")] Hessen = 6,
        [ValueAndCaption("07", "07 - Niedersachsen")] Niedersachsen = 7,
        [ValueAndCaption("08", "08 - Nordrhein-Westfalen")] Nordrhein_Westfalen = 8,
        [ValueAndCaption("09", "09 - Rheinland-Pfalz")] Rheinland_Pfalz = 9,
        [ValueAndCaption("10", "10 - Saarland")] Saarland = 10,
        [ValueAndCaption("11", "11 - Schleswig-Holstein")] Schleswig_Holstein = 11,
        [ValueAndCaption("12", "12 - Brandenburg")] Brandenburg = 12,
        [ValueAndCaption("13", "13 - Sachsen")] Sachsen = 13,
        [ValueAndCaption("14", "14 - Sachsen-Anhalt")] Sachsen_Anhalt = 14,
        [ValueAndCaption("15", "15 - Mecklenburg-Vorpommern")] Mecklenburg_Vorpommern = 15,
        [ValueAndCaption("16", "16 - Thüringen")] Thueringen = 16,
        /// <summary>
        /// Keys 17 to 23 name parts or unions of states next to the state keys: 17 and 18 lie in
        /// Baden-Württemberg, 20 to 22 in Nordrhein-Westfalen, and 03 plus 19 make up the area that
        /// 23 covers as a whole.
        /// </summary>
        [ValueAndCaption("17", "17 - Stuttgart und Karlsruhe")] Stuttgart_und_Karlsruhe = 17,
        [ValueAndCaption("18", "18 - Freiburg und Tübingen")] Freiburg_und_Thuebingen = 18,
        [ValueAndCaption("19", "19 - Berlin West")] Berlin_West = 19,
        [ValueAndCaption("20", "20 - Nordrhein")] Nordrhein = 20,
        [ValueAndCaption("21", "21 - Westfalen-Lippe")] Westfalen_Lippe = 21,
        [ValueAndCaption("22", "22 - Lippe")] Lippe = 22,
        [ValueAndCaption("23", "23 - Berlin (gesamt)")] Berlin = 23,
        /// <summary>
        /// 24 and 25 split the nationwide key 00 into West and East variants.
        /// </summary>
        [ValueAndCaption("24", "24 - bundeseinheitlich (West)")] Bundeseinheitlich_West = 24,
        [ValueAndCaption("25", "25 - bundeseinheitlich (Ost)")] Bundeseinheitlich_Ost = 25,

        #region SpecialPayer
        /// <summary>
        /// Keys 90 to 99 exist only here and not in ScopeKey. 91 to 99 share one caption text and
        /// are told apart only by the number in their member name and value string.
        /// </summary>
        [ValueAndCaption("90", "90 - länderübergreifend")] Laenderuebergreifend = 90,
        [ValueAndCaption("91", "91 - Vertrag auf Kassenebene")] Vertrags_auf_Kassenebene_91 = 91,
        [ValueAndCaption("92", "92 - Vertrag auf Kassenebene")] Vertrags_auf_Kassenebene_92 = 92,
        [ValueAndCaption("93", "93 - Vertrag auf Kassenebene")] Vertrags_auf_Kassenebene_93 = 93,
        [ValueAndCaption("94", "94 - Vertrag auf Kassenebene")] Vertrags_auf_Kassenebene_94 = 94,
        [ValueAndCaption("95", "95 - Vertrag auf Kassenebene")] Vertrags_auf_Kassenebene_95 = 95,
        [ValueAndCaption("96", "96 - Vertrag auf Kassenebene")] Vertrags_auf_Kassenebene_96 = 96,
        [ValueAndCaption("97", "97 - Vertrag auf Kassenebene")] Vertrags_auf_Kassenebene_97 = 97,
        [ValueAndCaption("98", "98 - Vertrag auf Kassenebene")] Vertrags_auf_Kassenebene_98 = 98,
        [ValueAndCaption("99", "99 - Vertrag auf Kassenebene")] Vertrags_auf_Kassenebene_99 = 99,
        #endregion SpecialPayer
    }
}
