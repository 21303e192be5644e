/*
 * State keys numbered 1 to 16 without gaps, after None at 0, which has an empty code and caption.
 * Each code is the value as two digits, so ((int)key).ToString("00") yields it, e.g. "04" for
 * Bremen.
 */
using sytevel.Common.Attributes;

namespace sytevel.Core.bl.XPO.TZalravia.DI.Enumerations {
    public enum ProvinceKey {
        [ValueAndCaption("", "")]
        None = 0,
        [ValueAndCaption("01", "01 - Schleswig-Holstein")]
        Schleswig_Holstein = 1, 
        [ValueAndCaption("02", "02 - Hamburg")]
        Hamburg = 2,
        [ValueAndCaption("03", "03 - Niedersachsen")]
        Niedersachsen = 3,
        /// <summary>
        /// Values differ from DistrictKey members with the same names: Bremen is 4 here but 3
        /// there, and 3 here is Niedersachsen.
        /// </summary>
        [ValueAndCaption("04", "04 - Bremen")]
        Bremen = 4,
        [ValueAndCaption("05", "05 - Nordrhein-Westfalen")]
        Nordrhein_Westfalen = 5,
        [ValueAndCaption("06", "06 - Hessen")]
        Hessen = 6,
        [ValueAndCaption("07", "07 - Rheinland-Pfalz")]
        Rheinland_Pfalz = 7,
        [ValueAndCaption("08", "08 - Baden-Württemberg")]
        Baden_Wuerttemberg = 8,
        [ValueAndCaption("09", "09 - Bayern")]
        Bayern = 9,
        [ValueAndCaption("10", "10 - Saarland")]
        Saarland = 10,
        [ValueAndCaption("11", "11 - Berlin")]
        Berlin = 11,
        [ValueAndCaption("12", "12 - Brandenburg")]
        Brandenburg = 12,
        [ValueAndCaption("13", "13 - Mecklenburg-Vorpommern")]
        Mecklenburg_Vorpommern = 13,
        [ValueAndCaption("14", "14 - Sachsen")]
        Sachsen = 14,
        [ValueAndCaption("15", "15 - Sachsen-Anhalt")]
        Sachsen_Anhalt = 15,
        /// <summary>
        /// This is the highest value; casts of 17 and above give unnamed values.
        /// </summary>
        [ValueAndCaption("16", "16 - Thüringen")]
        Thueringen = 16
    }           
}
