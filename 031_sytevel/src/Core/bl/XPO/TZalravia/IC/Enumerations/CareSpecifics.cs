/*
 * Lists special care indicators, each with a German caption and a one-digit code equal to its enum
 * number.
 */
using sytevel.Common.Attributes;

namespace sytevel.Core.bl.XPO.TZalravia.IC.Enumerations {

    /// <summary>
    /// Sonderkennzeichen
    /// </summary>
    public enum CareSpecifics {
        /// <summary>
        /// None is the zero default but carries an empty code string, not "0".
        /// </summary>
        [ValueAndCaption("", "keine")]
        None = 0,
        [ValueAndCaption("1", "Zahnarztverordnung")]
        DentalPrescription = 1,
        [ValueAndCaption("2", "Schwangerschaft")]
        Pregnancy = 2,
        [ValueAndCaption("3", "Blankoverordnung")]
        BlankPrescription = 3,
        [ValueAndCaption("4", "Entlassmanagement")]
        DischargeManagement = 4,
        /// <summary>
        /// The numbering jumps from 4 to 7, so 5 and 6 are not members; 7 carries the code "7".
        /// </summary>
        [ValueAndCaption("7", "Terminservicestelle")]
        AppointmentServiceCenter = 7,
    }
}
