/*
 * District keys, each tagged with a code string and a caption of the form "code - name". Every
 * member's numeric value equals its code read as an integer, e.g. "1706" for Aurich at 1706. Codes
 * have two or four digits and are declared in order of their first two digits, which is not
 * numeric order. Member names spell umlauts as ae, oe and ue, and use underscores where captions
 * have hyphens, spaces or slashes.
 */
using sytevel.Common.Attributes;

namespace sytevel.Core.bl.XPO.TZalravia.DI.Enumerations {
    public enum DistrictKey {
        /// <summary>
        /// None is the only member whose code is not a number; its code is empty, and 0 is also the
        /// default.
        /// </summary>
        [ValueAndCaption("", "")]
        None = 0,
        /// <summary>
        /// Leading zeros exist only in the string: ((int)key).ToString() gives "1" here, not the
        /// code "01", so formatting the number does not reproduce two-digit codes below 10.
        /// </summary>
        [ValueAndCaption("01", "01 - Schleswig-Holstein")]
        Schleswig_Holstein = 1, 
        [ValueAndCaption("02", "02 - Hamburg")]
        Hamburg = 2,
        [ValueAndCaption("03", "03 - Bremen")]
        Bremen = 3,
        /// <summary>
        /// Four-digit codes begin here; value / 100 gives their first two digits, e.g. 1706 / 100 =
        /// 17, which matches the order they are declared in.
        /// </summary>
        [ValueAndCaption("1706", "1706 - Aurich")]
        Aurich = 1706,
        [ValueAndCaption("1707", "1707 - Braunschweig")]
        Braunschweig = 1707,
        [ValueAndCaption("1708", "1708 - Göttingen")]
        Goettingen = 1708,
        [ValueAndCaption("1709", "1709 - Hannover")]
        Hannover = 1709,
        [ValueAndCaption("1710", "1710 - Hildesheim")]
        Hildesheim = 1710,
        [ValueAndCaption("1711", "1711 - Lüneburg")]
        Lueneburg = 1711,
        [ValueAndCaption("1712", "1712 - Oldenburg")]
        Oldenburg = 1712,
        [ValueAndCaption("1713", "1713 - Osnabrück")]
        Osnabrueck = 1713,
        [ValueAndCaption("1714", "1714 - Stade")]
        Stade = 1714,
        [ValueAndCaption("1715", "1715 - Verden")]
        Verden = 1715,
        [ValueAndCaption("1716", "1716 - Wilhelmshaven")]
        Wilhelmshaven = 1716,
        [ValueAndCaption("2018", "2018 - Dortmund")]
        Dortmund = 2018,
        [ValueAndCaption("2019", "2019 - Münster")]
        Muenster = 2019,
        [ValueAndCaption("3821", "3821 - Aachen")]
        Aachen = 3821,
        [ValueAndCaption("3824", "3824 - Düsseldorf")]
        Duesseldorf = 3824,
        [ValueAndCaption("3825", "3825 - Duisburg")]
        Duisburg = 3825,
        [ValueAndCaption("3827", "3827 - Köln")]
        Koeln = 3827,
        [ValueAndCaption("3828", "3828 - Linker Niederrhein")]
        Linker_Niederrhein = 3828,
        [ValueAndCaption("3831", "3831 - Ruhr")]
        Ruhr = 3831,
        [ValueAndCaption("3837", "3837 - Bergisch-Land")]
        Bergisch_Land = 3837,
        [ValueAndCaption("4639", "4639 - Darmstadt")]
        Darmstadt = 4639,
        [ValueAndCaption("4640", "4640 - Frankfurt")]
        Frankfurt = 4640,
        [ValueAndCaption("4641", "4641 - Giessen")]
        Giessen = 4641,
        [ValueAndCaption("4642", "4642 - Kassel")]
        Kassel = 4642,
        [ValueAndCaption("4643", "4643 - Limburg")]
        Limburg = 4643,
        [ValueAndCaption("4644", "4644 - Marburg")]
        Marburg = 4644,
        [ValueAndCaption("4645", "4645 - Wiesbaden")]
        Wiesbaden = 4645,
        /// <summary>
        /// Two-digit codes resume between the four-digit ones, so Koblenz at 47 sorts numerically
        /// before Aurich at 1706 even though it is declared after it.
        /// </summary>
        [ValueAndCaption("47", "47 - Koblenz")]
        Koblenz = 47, 
        [ValueAndCaption("48", "48 - Rheinhessen")]
        Rheinhessen = 48,
        [ValueAndCaption("49", "49 - Pfalz")]
        Pfalz = 49,
        [ValueAndCaption("50", "50 - Trier")]
        Trier = 50,
        [ValueAndCaption("5552", "5552 - Karlsruhe")]
        Karlsruhe = 5552,
        [ValueAndCaption("5553", "5553 - Mannheim")]
        Mannheim = 5553,
        [ValueAndCaption("5554", "5554 - Pforzheim")]
        Pforzheim = 5554,
        [ValueAndCaption("5556", "5556 - Baden-Baden")]
        Baden_Baden = 5556,
        [ValueAndCaption("6057", "6057 - Freiburg")]
        Freiburg = 6057,
        [ValueAndCaption("6058", "6058 - Konstanz")]
        Konstanz = 6058,
        [ValueAndCaption("6059", "6059 - Offenburg")]
        Offenburg = 6059,
        /// <summary>
        /// 61 and 62 come after 6059 because declaration follows the first two digits, 60 then 61.
        /// </summary>
        [ValueAndCaption("61", "61 - Nordwürttemberg")]
        Nordwuerttemberg = 61,
        [ValueAndCaption("62", "62 - Südwürttemberg")]
        Suedwuerttemberg = 62,
        [ValueAndCaption("7163", "7163 - München Stadt u. Land")]
        Muenchen_Stadt_und_Land = 7163,
        [ValueAndCaption("7164", "7164 - Oberbayern")]
        Oberbayern = 7164,
        [ValueAndCaption("7165", "7165 - Oberfranken")]
        Oberfranken = 7165,
        [ValueAndCaption("7166", "7166 - Mittelfranken")]
        Mittelfranken = 7166,
        [ValueAndCaption("7167", "7167 - Unterfranken")]
        Unterfranken = 7167,
        [ValueAndCaption("7168", "7168 - Oberpfalz")]
        Oberpfalz = 7168,
        [ValueAndCaption("7169", "7169 - Niederbayern")]
        Niederbayern = 7169,
        [ValueAndCaption("7170", "7170 - Schwaben")]
        Schwaben = 7170,
        /// <summary>
        /// Names shared with ProvinceKey do not share values: Berlin is 72 here but 11 there, and
        /// Bremen is 3 here but 4 there, so an int cast between the two enums lands on a different
        /// or unnamed member.
        /// </summary>
        [ValueAndCaption("72", "72 - Berlin")]
        Berlin = 72,
        [ValueAndCaption("73", "73 - Saarland")]
        Saarland = 73,
        [ValueAndCaption("78", "78 - Mecklenburg-Vorpommern")]
        Mecklenburg_Vorpommern = 78,
        [ValueAndCaption("8379", "8379 - Potsdam")]
        Potsdam = 8379,
        [ValueAndCaption("8380", "8380 - Cottbus")]
        Cottbus = 8380,
        /// <summary>
        /// This is separate from Frankfurt at 4640; the captions tell them apart as "Frankfurt" and
        /// "Frankfurt/Oder".
        /// </summary>
        [ValueAndCaption("8381", "8381 - Frankfurt/Oder")]
        Frankfurt_an_der_Oder = 8381,
        [ValueAndCaption("8885", "8885 - Magdeburg")]
        Magdeburg = 8885,
        [ValueAndCaption("8886", "8886 - Halle")]
        Halle = 8886,
        [ValueAndCaption("8887", "8887 - Dessau")]
        Dessau = 8887,
        [ValueAndCaption("9389", "9389 - Erfurt")]
        Erfurt = 9389,
        [ValueAndCaption("9390", "9390 - Gera")]
        Gera = 9390,
        [ValueAndCaption("9391", "9391 - Suhl")]
        Suhl = 9391,
        [ValueAndCaption("9894", "9894 - Chemnitz")]
        Chemnitz = 9894,
        [ValueAndCaption("9895", "9895 - Dresden")]
        Dresden = 9895,
        /// <summary>
        /// This is the highest value, 9896; any int not listed, such as 4 or 1705, casts to an
        /// unnamed value.
        /// </summary>
        [ValueAndCaption("9896", "9896 - Leipzig")]
        Leipzig = 9896
    }
}
