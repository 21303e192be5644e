/*
 * Lists tariff region identifiers. 0, 24 and 25 are the nationwide variants, 1 to 23 are single
 * regions, and 90 to 99 cover cross-state tariffs and contract levels. The members numbered 91 to
 * 99 are named by their own value.
 */
namespace sytevel.Model.Data.Abstractions.Preise.Enumerations
{
    public enum Tarifkennzeichen
    {
        /// <summary>
        /// Bundeseinheitlich is 0 and is therefore the default for an unassigned value.
        /// </summary>
        Bundeseinheitlich = 0,
        BadenWuerttemberg = 1,
        Bayern = 2,
        BerlinOst = 3,
        Bremen = 4,
        Hamburg = 5,
        Hessen = 6,
        Niedersachsen = 7,
        NordrheinWestfalen = 8,
        RheinlandPfalz = 9,
        Saarland = 10,
        SchleswigHolstein = 11,
        Brandenburg = 12,
        Sachsen = 13,
        SachsenAnhalt = 14,
        MecklenburgVorpommern = 15,
        Thueringen = 16,
        StuttgartundKarlsruhe = 17,
        FreiburgundThuebingen = 18,
        BerlinWest = 19,
        Nordrhein = 20,
        WestfalenLippe = 21,
        Lippe = 22,
        Berlin = 23,
        BundeseinheitlichWest = 24,
        BundeseinheitlichOst = 25,
        /// <summary>
        /// There is a gap here: no member uses 26 to 89, so casting such a number yields an unnamed
        /// value.
        /// </summary>
        Laenderuebergreifend = 90,
        VertragKassenebene91 = 91,
        VertragKassenebene92 = 92,
        VertragKassenebene93 = 93,
        VertragKassenebene94 = 94,
        VertragKassenebene95 = 95,
        VertragKassenebene96 = 96,
        VertragKassenebene97 = 97,
        VertragKassenebene98 = 98,
        VertragKassenebene99 = 99,
    }
}
