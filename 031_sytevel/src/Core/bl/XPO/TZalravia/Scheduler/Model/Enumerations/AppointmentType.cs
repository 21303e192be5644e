/*
 * Appointment kinds numbered 0 to 8 with captions only; Single is 0 and so the default.
 */
using sytevel.Common.Attributes;

namespace sytevel.Core.bl.XPO.TZalravia.Scheduler.Model.Enumerations
{
    public enum AppointmentType
    {
        [ValueAndCaption(Caption = "Einzeltermin")] Single = 0,
        [ValueAndCaption(Caption = "Gruppentermin")] Group = 1,
        [ValueAndCaption(Caption = "Patiententermin")] Patient = 2,
        [ValueAndCaption(Caption = "Wahltermin")] Select = 3,
        [ValueAndCaption(Caption = "Mitarbeitertermin")] Employee = 4,
        /// <summary>
        /// By caption, the ad-hoc and container kinds pair with plain ones: 5 is the ad-hoc form of
        /// Group (1), and 6 and 7 are the container forms of 1 and 5.
        /// </summary>
        [ValueAndCaption(Caption = "Ad-Hoc Gruppentermin")] AdHocGroup = 5,
        [ValueAndCaption(Caption = "Gruppencontainer")] GroupContainer = 6,
        [ValueAndCaption(Caption = "Ad-Hoc Gruppencontainer")] AdHocGroupContainer = 7,
        [ValueAndCaption(Caption = "Stationstermin")] Station = 8
    }
}
