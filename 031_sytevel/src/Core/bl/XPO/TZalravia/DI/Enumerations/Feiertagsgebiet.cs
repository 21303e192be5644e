/*
 * Holiday regions, each tagged with a code whose last two digits equal its value, e.g. "DE04" for
 * 4, while None is coded "0000"; several members cover more than one state.
 */
using sytevel.Common.Attributes;

namespace sytevel.Core.bl.XPO.TZalravia.DI.Enumerations {
    public enum Feiertagsgebiet {
        [ValueAndCaption("0000","keine Feiertage")]
        None = 0,
        [ValueAndCaption("DE01", "Baden-Wuerttemberg, Bayern evangelisch")]
        BadenWuerttemberg_Bayern_evangelisch = 1,
        [ValueAndCaption("DE02", "Bayern katholish")]
        Bayern_katholisch = 2,
        [ValueAndCaption("DE03", "Hessen")]
        Hessen = 3,
        [ValueAndCaption("DE04", "NRW und Rheinland-Pfalz")]
        NRW_Rheinland_Pfalz = 4,
        [ValueAndCaption("DE05", "Schleswig-Holstein, Hamburg, Bremen, Niedersachsen")]
        Schleswig_Holstein_Hamburg_Bremen_Niedersachsen = 5,
        [ValueAndCaption("DE06", "Mecklenburg-Vorpommern, Brandenburg, Sachsen ev.")]
        Mecklenburg_Vorpommern_Brandenurg_Sachsen_ev = 6,
        [ValueAndCaption("DE07", "Saarland")]
        Saarland = 7,
        [ValueAndCaption("DE08", "Sachsen-Anhalt")]
        Sachsen_Anhalt = 8,
        /// <summary>
        /// The member name leaves out the denomination that its caption gives; Sachsen here (9) is
        /// separate from the Sachsen part of member 6.
        /// </summary>
        [ValueAndCaption("DE09", "Sachsen katholisch")]
        Sachsen = 9,
        /// <summary>
        /// Berlin is 10 here but 11 in ProvinceKey and 72 in DistrictKey, so values do not carry
        /// across enums.
        /// </summary>
        [ValueAndCaption("DE10", "Berlin")]
        Berlin = 10,
        [ValueAndCaption("DE11", "Thüringen ev.")]
        Thueringen = 11
    }
}
