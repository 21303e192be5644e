/*
 * Lists the appointment kinds. Each member's ValueAndCaption attribute repeats the same string
 * twice, and numbering starts at 1.
 */
using sytevel.Common.Attributes;

namespace sytevel.Core.bl.XPO.TZalravia.Scheduler.Model.Enumerations
{


    /// <summary>
    /// Enumeration zur Auswahl der gueltigen Termintypen
    /// </summary>
    public enum SchedulingLogic
    {
        /// <summary>
        /// None uses empty strings for both attribute arguments, as in the other enums.
        /// </summary>
        [ValueAndCaption("", "")]
        None = 1,

        [ValueAndCaption("Einzeltermin", "Einzeltermin")]
        Single = 2,

        [ValueAndCaption("Gruppe", "Gruppe")]
        Group = 3,

        [ValueAndCaption("Patiententermin", "Patiententermin")]
        Patient = 4,

        [ValueAndCaption("Wahltermin", "Wahltermin")]
        Select = 5,
    }
}
