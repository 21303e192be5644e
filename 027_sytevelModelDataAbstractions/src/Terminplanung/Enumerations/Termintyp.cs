/*
 * Lists appointment kinds, each carrying a ValueAndCaption display caption. The values run from 0
 * to 9 without gaps, and Einzeltermin = 0 is the default.
 */
using sytevel.Common.Attributes;

namespace sytevel.Model.Data.Abstractions.Terminplanung.Enumerations
{
    public enum Termintyp
    {
        [ValueAndCaption("Einzeltermin")]
        Einzeltermin = 0,

        [ValueAndCaption("Gruppentermin")]
        Gruppentermin = 1,

        [ValueAndCaption("Patiententermin")]
        Patiententermin = 2,

        [ValueAndCaption("Wahltermin")]
        Wahltermin = 3,

        [ValueAndCaption("Mitarbeitertermin")]
        Mitarbeitertermin = 4,

        /// <summary>
        /// For the two Ad-Hoc members the caption differs from the member name by a hyphen and a
        /// space, so a caption cannot be rebuilt from the name.
        /// </summary>
        [ValueAndCaption("Ad-Hoc Gruppentermin")]
        AdHocGruppentermin = 5,

        [ValueAndCaption("Gruppencontainer")]
        Gruppencontainer = 6,

        [ValueAndCaption("Ad-Hoc Gruppencontainer")]
        AdHocGruppencontainer = 7,

        [ValueAndCaption("Stationstermin")]
        Stationstermin = 8,

        [ValueAndCaption("Sonderzeichentermin")]
        Sonderzeichentermin = 9
    }
}
