/*
 * Search result kinds with captions: patients 1, extended patient data 2, all addresses 99. There
 * is no zero member, so a default value matches none.
 */
using sytevel.Common.Attributes;

namespace sytevel.Core.bl.XPO.Search.Model.Enumerations
{
    public enum SearchResultType
    {
        [ValueAndCaption(Caption = "Patienten")]
        Patients = 0x1,

        [ValueAndCaption(Caption = "Patientendaten erweitert")]
        PatientsExtendedData = 0x2,

        [ValueAndCaption(Caption = "Alle Adressen")]
        Addresses = 99,
    }
}
