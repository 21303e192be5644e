/*
 * The code strings do not follow the enum numbers: 1 carries "00", 2 carries "01" and 3 carries
 * "10". The zero default Unknown carries an empty code.
 */
using sytevel.Common.Attributes;

namespace sytevel.Core.bl.XPO.TZalravia.IC.Enumerations {

    /// <summary>
    /// PrescriptionLevel
    /// </summary>
    public enum PrescriptionLevel {
        [ValueAndCaption("", "unzutreffend")]
        Unknown = 0,
        [ValueAndCaption("00", "Erstverordnung")]
        PrimaryPrecription = 1,
        [ValueAndCaption("01", "Folgeverordnung")]
        SequencePrescription = 2,
        [ValueAndCaption("10", "außerhalb des Regelfalls")]
        OutOfNormalCase = 3
    }
}
