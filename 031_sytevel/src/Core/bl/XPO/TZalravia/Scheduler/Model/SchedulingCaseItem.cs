using DevExpress.Xpo;
using sytevel.Core.bl.XPO.TZalravia.Scheduler.Database;

namespace sytevel.Core.bl.XPO.TZalravia.Scheduler.Model
{
    /// <summary>
    /// One planned service line of a patient, linked to the patient by PAT_CODE and to the billing
    /// case by ICUOID rather than by an association.
    /// </summary>
    [Persistent("RPSTAPEL")]
    public class SchedulingCaseItem : SchedulerEntity
    {
        private string patientCode;
        private int? quantity;
        private int? quantityPerWeek;
        private int? quantityPerDay;
        private string serviceUserKey;
        private string providerUserKey;
        private bool? isAdjusted;
        private string planningCode;
        private string uoid;
        private string invoiceCaseUOID;
        private string frequency;
        /// <summary>
        /// This is a single-character flag string, not a bool. Its allowed values are not enforced
        /// here.
        /// </summary>
        private string billed;
        private string _leistungsvorlageID;


        public SchedulingCaseItem(Session session) : base(session)
        {
        }


        /// <summary>
        ///     Eindeutiger Patientencode.
        /// </summary>
        [Persistent("PAT_CODE")]
        [Size(12)]
        public string PatientCode { get { return patientCode; } set { SetPropertyValue("PatientCode", ref patientCode, value); } }


        /// <summary>
        ///     Anzahl der Abrechnungspositionen
        /// </summary>
        [Persistent("ANZAHL")]
        public int? Quantity { get { return quantity; } set { SetPropertyValue("Quantity", ref quantity, value); } }


        /// <summary>
        ///     Anzahl der Abrechnungspositionen
        /// </summary>
        [Persistent("ANZ_WO")]
        public int? QuantityPerWeek { get { return quantityPerWeek; } set { SetPropertyValue("QuantityPerWeek", ref quantityPerWeek, value); } }


        /// <summary>
        ///     Anzahl der Abrechnungspositionen
        /// </summary>
        [Persistent("ANZ_TG")]
        public int? QuantityPerDay { get { return quantityPerDay; } set { SetPropertyValue("QuantityPerDay", ref quantityPerDay, value); } }


        /// <summary>
        ///     HM/AH/TL der Abrechnungsposition.
        /// </summary>
        [Persistent("LEISTUNG")]
        [Size(5)]
        public string ServiceUserKey { get { return serviceUserKey; } set { SetPropertyValue("ServiceUserKey", ref serviceUserKey, value); } }


        /// <summary>
        ///     Herkunft der Zeile der Abrechnungsposition (z.B. WPM).
        /// </summary>
        [Persistent("HERKUNFT")]
        [Size(3)]
        public string ProviderUserKey { get { return providerUserKey; } set { SetPropertyValue("ProviderUserKey", ref providerUserKey, value); } }


        /// <summary>
        ///     Abgleich des Datensatzes
        /// </summary>
        [Persistent("ABGLEICH")]
        public bool? IsAdjusted { get { return isAdjusted; } set { SetPropertyValue("IsAdjusted", ref isAdjusted, value); } }


        /// <summary>
        ///     Eindeutiger Code für ein Planungsdatum.
        /// </summary>
        [Persistent("PLAN_CODE")]
        [Size(12)]
        public string PlanningCode { get { return planningCode; } set { SetPropertyValue("PlanningCode", ref planningCode, value); } }


        /// <summary>
        ///     Code des Abrechnungspostensatzes
        /// </summary>
        [Persistent("UOID")]
        [Size(12)]
        public string UOID { get { return uoid; } set { SetPropertyValue("UOID", ref uoid, value); } }


        /// <summary>
        ///     Code des Abrechnungsfalls.
        /// </summary>
        [Persistent("ICUOID")]
        [Size(12)]
        public string InvoiceCaseUOID { get { return invoiceCaseUOID; } set { SetPropertyValue("InvoiceCaseUOID", ref invoiceCaseUOID, value); } }


        /// <summary>
        ///     Anzahl der Abrechnungspositionen pro Zeiteinheit ohne spezifische Angabe
        /// </summary>
        [Persistent("FREQUENCY")]
        [Size(3)]
        public string Frequency { get { return frequency; } set { SetPropertyValue("Frequency", ref frequency, value); } }


        /// <summary>
        ///     Flag, dass eine Position fakturiert wurde.
        /// </summary>
        [Persistent("FAKTURIERT")]
        [Size(1)]
        public string Billed { get { return billed; } set { SetPropertyValue("Billed", ref billed, value); } }


        /// <summary>
        ///     Verknüpfung einer Planung mit einer ggf. vorhandenen Leistungsvorlage.
        /// </summary>
        [Persistent("LeistungsvorlageID")]
        [Size(32)]
        public string LeistungsvorlageID { get { return _leistungsvorlageID; } set { SetPropertyValue("LeistungsvorlageID", ref _leistungsvorlageID, value); } }
    }
}
