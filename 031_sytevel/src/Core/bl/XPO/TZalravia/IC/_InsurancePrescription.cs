using DevExpress.Xpo;
using sytevel.Common.Core.Xpo.Converters;
using sytevel.Core.bl.XPO.TZalravia.Attributes;
using sytevel.Core.bl.XPO.TZalravia.IC.Enumerations;

namespace sytevel.Core.bl.XPO.TZalravia.IC
{
    /// <summary>
    /// Statutory prescription (Heilmittelverordnung) as kept in the shared case table; base of the
    /// prescriptions before and after the 2020 remedies guideline.
    /// </summary>
    [MapInheritance(MapInheritanceType.ParentTable)]
    [DBObjectType(ClassID = "51111")]
    public abstract class _InsurancePrescription : _InsuranceInvoiceCase
    {
        private InsurancePermissionType insurancePermissionType;
        private int? regelfallnummer;
        private string diagnosis;
        private bool? isMDReportNecessary;
        private bool? isAutoCheckHMK;
        private bool? isPrimaryPrescriptionMissing;

        public _InsurancePrescription(Session session) : base(session) { }

        #region Persistent Properties

        [ValueConverter(typeof(EnumStringValueConverter<InsurancePermissionType>))]
        [Persistent("InsurancePermissionType"), Size(1)]
        public InsurancePermissionType InsurancePermissionType
        {
            get { return insurancePermissionType; }
            set { SetPropertyValue(nameof(InsurancePermissionType), ref insurancePermissionType, value); }
        }

        [Persistent("Regelfallnummer")]
        public int? Regelfallnummer
        {
            get { return regelfallnummer; }
            set { SetPropertyValue(nameof(Regelfallnummer), ref regelfallnummer, value); }
        }

        [Persistent("Diagnosis")]
        [Size(SizeAttribute.Unlimited)]
        public string Diagnosis
        {
            get { return diagnosis; }
            set { SetPropertyValue(nameof(Diagnosis), ref diagnosis, value); }
        }

        [Persistent("MDReportNecessary")]
        public bool? IsMDReportNecessary
        {
            get { return isMDReportNecessary; }
            set { SetPropertyValue(nameof(IsMDReportNecessary), ref isMDReportNecessary, value); }
        }

        [Persistent("AutoCheckHMK")]
        public bool? IsAutoCheckHMK
        {
            get { return isAutoCheckHMK; }
            set { SetPropertyValue(nameof(IsAutoCheckHMK), ref isAutoCheckHMK, value); }
        }

        [Persistent("PrimaryPrescriptionMissing")]
        public bool? IsPrimaryPrescriptionMissing
        {
            get { return isPrimaryPrescriptionMissing; }
            set { SetPropertyValue(nameof(IsPrimaryPrescriptionMissing), ref isPrimaryPrescriptionMissing, value); }
        }

        #endregion

        /// <summary>
        /// Errors, warnings and log of the last prescription check; a prescription without such a
        /// check has none.
        /// </summary>
        public virtual string GetMeldungen() => string.Empty;

        public virtual string GetWarnungen() => string.Empty;

        public virtual string GetProtokoll() => string.Empty;
    }
}
