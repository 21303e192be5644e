/*
 * Two enums whose members each carry a ValueAndCaption pair. Category sorts its members into
 * catalog, file-sheet text and letter data regions. Context holds a single file-sheet entry.
 */
using sytevel.Common.Attributes;

namespace sytevel.Core.bl.XPO.TZalravia.PF.Enumerations
{
    public enum Category
    {
        #region Catalog
        [ValueAndCaption("1", "Diagnosen")]
        Diagnosis = 1,

        [ValueAndCaption("2", "ICD-10 Diagnosen")]
        ICD_10_Diagnosis = 2,

        [ValueAndCaption("3", "KTL-Texte")]
        KTL_Text = 3,

        [ValueAndCaption("4", "Indikationsgruppen HMK")]
        IndicationGroups = 4,

        [ValueAndCaption("9", "Berufsgruppenschlüssel")]
        CareerKey = 9,
        #endregion Catalog

        #region FileSheetText
        /// <summary>
        /// File-sheet members put a D in front of their value string. StateOfTherapy has integer
        /// 101 but value "D101", so its value string cannot be turned back into the integer by
        /// parsing alone.
        /// </summary>
        [ValueAndCaption("D101", "Stand der Therapie")]
        StateOfTherapy = 101,

        [ValueAndCaption("D102", "Besonderheiten")]
        Specifics = 102,

        [ValueAndCaption("D103", "Änderung Therapie nach Rücksprache")]
        ChangeAfterConsulting = 103,

        [ValueAndCaption("D104", "Behandlungsabbruch")]
        TherapyCancel = 104,

        [ValueAndCaption("D105", "prognostische Einschätzung")]
        PrognosticEvaluation = 105,

        [ValueAndCaption("D106", "Vorschläge Therapieplanänderung")]
        SuggestionTherapyChange = 106,

        [ValueAndCaption("D107", "angewandte Therapieverfahren")]
        AppliedTreatment = 107,
        #endregion FileSheetText

        #region Letter
        [ValueAndCaption("51", "Patientendaten")]
        PatientData = 51,

        /// <summary>
        /// PrescriptionData is 512 as integer and as value string, yet it is listed between 51 and
        /// 52, so declaration order does not follow numeric order here.
        /// </summary>
        [ValueAndCaption("512", "Verordnungsdaten")]
        PrescriptionData = 512,

        [ValueAndCaption("52", "Mitarbeiterdaten")]
        ProviderData = 52,

        [ValueAndCaption("53", "Arztdaten")]
        DoctorData = 53,

        [ValueAndCaption("54", "Krankenkassendaten")]
        InsuranceData = 54,

        [ValueAndCaption("59", "Betriebsdaten")]
        CompanyData = 59,
        #endregion Letter
    }

    /// <summary>
    /// Context is a separate enum, and its only member, FileSheet = 71, does not reuse any Category
    /// integer.
    /// </summary>
    public enum Context
    {
        [ValueAndCaption("71", "Karteiblatteintrag")]
        FileSheet = 71,
    }
}
