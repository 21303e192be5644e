/*
 * Patients live in the parent table under ClassID 1111 and are exposed through IPatient, whose
 * German-named members forward to the insurance properties, the user key and GetTermine. A patient
 * reaches its invoice cases, a one-to-one file folder, file links and
 * Provisionsabrechnungsposition rows. It reaches scheduling data through LocationUnitOfWorks,
 * keyed by location identity. AddCase builds new cases in the patient's session and lets them
 * initialise themselves. GetPayMaster resolves an insurer key to the paying insurer.
 */
using System;
using System.Linq;
using System.Drawing;
using System.Linq.Expressions;

using DevExpress.Xpo;
using DevExpress.Data.Filtering;

using NLog;

using sytevel.Common.Core.Xpo;
using sytevel.Common.Core.Xpo.Converters;
using sytevel.Core.bl.XPO.TZalravia.Attributes;
using sytevel.Core.bl.XPO.TZalravia.IC;
using sytevel.Core.bl.XPO.TZalravia.DI.Enumerations;
using sytevel.Core.bl.XPO.TZalravia.IN;
using sytevel.Core.bl.XPO.TZalravia.CR;
using System.Data.SqlTypes;
using System.Collections.Generic;
using sytevel.Common.Extensions;
using sytevel.Common.SYREVAN.Daten.Stammdaten;
using sytevel.Common.SYREVAN.Daten.Terminplanung;
using sytevel.Core.bl.XPO.TZalravia.Scheduler.Model;
using DocumentType = sytevel.Core.bl.XPO.TZalravia.IC.Enumerations.DocumentType;

namespace sytevel.Core.bl.XPO.TZalravia.DI
{
    /// <summary>
    /// List source for active patients. The empty-string Identity criterion applies until
    /// OnUpdateFilter sets FilterCriteria to null.
    /// </summary>
    [NonPersistent]
    public class PatientContext : FilteredEntityContext<Patient>
    {
        public PatientContext(Session session)
            : base(session)
        {
            Query = (from p in new XPQuery<Patient>(Session)
                     where p.IsInactive == false
                     select p);

            AllowNew = false;
            ContextType = typeof(Patient);
            FilterCriteria = CriteriaOperator.Parse("Identity = ?", string.Empty);
        }

        protected override void OnUpdateFilter()
        {
            FilterCriteria = null;
        }
    }

    /// <summary>
    /// A patient: the insured person the invoice cases, the patient file and the appointments of
    /// the locations belong to. Rows share the DIMAIN table under ClassID 1111.
    /// </summary>
    [MapInheritance(MapInheritanceType.ParentTable)]
    [DBObjectType(ClassID = "1111")]
    public class Patient : _Individual, IPatient
    {
        string insuranceNo;
        string insuranceStatus;
        string insurance;
        DateTime? coPaymentFreeSince;
        DateTime? coPaymentFreeThrough;
        string cargo;
        MedicalDoctor doctor;
        PF.Folder fileFolder;

        public Patient(Session session)
            : base(session)
        {
        }

        #region IPatient Members

        /// <summary>
        /// The register number is the user key and is read-only through the interface.
        /// </summary>
        string IPatient.Registernummer => UserKey;

        string IPatient.Kostentraegerkennung
        {
            get { return Insurance; }
            set { Insurance = value; }
        }

        string IPatient.Versichertennummer
        {
            get { return InsuranceNo; }
            set { InsuranceNo = value; }
        }

        string IPatient.Versichertenstatus
        {
            get { return InsuranceStatus; }
            set { InsuranceStatus = value; }
        }

        /// <summary>
        /// Forwards to the public GetTermine. The Appointment queries are returned as ITermin
        /// queries through interface covariance.
        /// </summary>
        IEnumerable<IQueryable<ITermin>> IPatient.GetTermine(string standort)
        {
            return GetTermine(standort);
        }

        #endregion

        [Persistent("InsuranceNo"), Size(20)]
        public string InsuranceNo
        {
            get { return insuranceNo; }
            set { SetPropertyValue<string>("InsuranceNo", ref insuranceNo, value); }
        }

        [Persistent("InsuranceStatus"), Size(5)]
        public string InsuranceStatus
        {
            get { return insuranceStatus; }
            set { SetPropertyValue<string>("InsuranceStatus", ref insuranceStatus, value); }
        }

        /// <summary>
        /// Institution code (IK) of the patient's insurer.
        /// </summary>
        [Persistent("Insurance"), Size(9)]
        public string Insurance
        {
            get { return insurance; }
            set { SetPropertyValue<string>("Insurance", ref insurance, value); }
        }

        [Persistent("CoPaymentFreeSince"), DbType("date")]
        public DateTime? CoPaymentFreeSince
        {
            get { return coPaymentFreeSince; }
            set { SetPropertyValue<DateTime?>("CoPaymentFreeSince", ref coPaymentFreeSince, value); }
        }

        [Persistent("CoPaymentFreeThrough"), DbType("date")]
        public DateTime? CoPaymentFreeThrough
        {
            get { return coPaymentFreeThrough; }
            set { SetPropertyValue<DateTime?>("CoPaymentFreeThrough", ref coPaymentFreeThrough, value); }
        }

        /// <summary>
        /// Patient code handed over by the case manager of the scheduler; cleared once the case
        /// has been written to the locations.
        /// </summary>
        [Persistent("Cargo"), Size(12)]
        public string Cargo
        {
            get { return cargo; }
            set { SetPropertyValue<string>("Cargo", ref cargo, value); }
        }

        /// <summary>
        /// Reference end of the association whose collection end is
        /// MedicalDoctor._DoctorOfCollection.
        /// </summary>
        [Association]
        public MedicalDoctor Doctor
        {
            get { return doctor; }
            set { SetPropertyValue<MedicalDoctor>("Doctor", ref doctor, value); }
        }

        /// <summary>
        /// One-to-one link to the patient file; the folder's Parent points back here.
        /// </summary>
        [ExplicitLoading]
        [DBOneToOneAssociation]
        public PF.Folder FileFolder
        {
            get { return fileFolder; }
            set
            {
                if (fileFolder == value) return;
                var oldValue = fileFolder;
                fileFolder = value;
                // While the object is loading, only the field is set: the folder's Parent is not
                // touched and no change is raised.
                if (IsLoading) return;
                // The old folder is detached only if its Parent still points here, so a folder
                // already moved to another patient keeps its new owner. After the new folder's
                // Parent is set, OnChanged fires.
                if (oldValue != null && oldValue.Parent == this) oldValue.Parent = null;
                if (fileFolder != null) fileFolder.Parent = this;
                OnChanged("FileFolder");
            }
        }

        /// <summary>
        /// Age in completed years today; null without a birthday.
        /// </summary>
        [NonPersistent]
        public int? Age => Birthday == null ? (int?)null : _InsuranceInvoiceCase.GetAlter(Birthday);

        /// <summary>
        /// The invoice cases of the patient.
        /// </summary>
        [NonPersistent]
        public XPCollection<_InvoiceCase> Cases => new XPCollection<_InvoiceCase>(Session, new BinaryOperator("Patient", this));

        /// <summary>
        /// The scheduling cases of the patient at all locations that no invoice case has taken over
        /// yet.
        /// </summary>
        [NonPersistent]
        public IEnumerable<SchedulingCase> FreeSchedulingCases =>
            LocationUnitOfWorks.Values.SelectMany(uow => uow.Query<SchedulingCase>()
                .Where(c => c.PatientUOID == this.UOID && (c.InvoiceCaseUserKey == null || c.InvoiceCaseUserKey == "")).ToList());

        /// <summary>
        /// These private collections back XPO associations with PatientFileLink.Patient and with
        /// the CS.Provisionsabrechnungsposition side. nameof keeps the property name and the
        /// collection name identical.
        /// </summary>
        [Association]
        XPCollection<PatientFileLink> _PatientFileLinks => GetCollection<PatientFileLink>(nameof(_PatientFileLinks));

        [Association]
        XPCollection<CS.Provisionsabrechnungsposition> _Provisionsabrechnungspositionen => GetCollection<CS.Provisionsabrechnungsposition>(nameof(_Provisionsabrechnungspositionen));

        /// <summary>
        /// Creates a new case of the given type for the patient, initialised from the patient's
        /// payer, doctor, price group and company.
        /// </summary>
        public T AddCase<T>(DocumentType documentType) where T : _InvoiceCase
        {
            // The cast succeeds because the non-generic AddCase creates an instance of typeof(T).
            return (T)AddCase(typeof(T), documentType);
        }

        public _InvoiceCase AddCase(Type caseType, DocumentType documentType)
        {
            // caseType must be an _InvoiceCase type with a public constructor taking a Session.
            // Otherwise Activator throws MissingMethodException, or the cast throws
            // InvalidCastException.
            var invoiceCase = (_InvoiceCase)Activator.CreateInstance(caseType, Session);
            // Patient is assigned before InitCase runs, so the case is already linked when its
            // initialisation starts.
            invoiceCase.Patient = this;
            invoiceCase.InitCase(documentType);
            return invoiceCase;
        }

        /// <summary>
        /// The patient's appointments: one deferred query per location, or only for the given
        /// location.
        /// </summary>
        public IEnumerable<IQueryable<Appointment>> GetTermine(string standortIdentity)
        {
            // Accepted identities are null or empty (meaning all locations), XMIG in any letter
            // case, or a string that IsUOID accepts. Anything else throws through
            // ExceptionFactory.
            ExceptionFactory.ThrowIfArgument(!string.IsNullOrEmpty(standortIdentity) && !standortIdentity.Equals("XMIG", StringComparison.OrdinalIgnoreCase) && !standortIdentity.IsUOID(),
                nameof(standortIdentity), "Der Wert '{0}' für den Parameter '{1}' ist keine gültige Identität.", standortIdentity, nameof(standortIdentity));

            // Both the filter and the select below are deferred, so nothing runs until the caller
            // enumerates.
            IEnumerable<KeyValuePair<string, UnitOfWork>> uows = LocationUnitOfWorks.AsEnumerable();

            // With an identity given, only the location with that exact key remains. An unknown
            // key yields an empty sequence, not an error.
            if (!string.IsNullOrEmpty(standortIdentity))
                uows = uows.Where(uow => uow.Key == standortIdentity);

            // Each element is an unexecuted query matching PatientUOID to this patient's UOID, one
            // per remaining location.
            return uows.Select(uow => uow.Value.Query<Appointment>()
                .Where(termin => termin.PatientUOID == this.UOID));
        }

        /// <summary>
        /// The insurer that pays for a patient of the insurer with the given institution code: the
        /// imported insurer, or the one it names as alternative payer. Unless the key is kept for
        /// the legacy program, the key is changed to the payer's code and newKeyForLegacy tells so.
        /// Null when no insurer has the code.
        /// </summary>
        public static Insurance GetPayMaster(Session session, ref string insuranceKey, out string insuranceText, out bool newKeyForLegacy, bool keepKeyForLegacy = false)
        {
            // Both out values are set before any early return. A null or empty key returns null
            // with empty text and no new key.
            newKeyForLegacy = false;
            insuranceText = string.Empty;

            if (string.IsNullOrEmpty(insuranceKey))
                return null;

            // An insurer that names an AlternativePayMaster is replaced by it once; the
            // alternative's own alternative is not followed.
            ImportedInsurance payMaster = ImportedInsurance.GetPayMaster(session, insuranceKey);
            if (payMaster != null && payMaster.AlternativePayMaster != null)
                payMaster = payMaster.AlternativePayMaster;

            if (payMaster == null)
                return null;

            insuranceText = payMaster.DisplayCaption;
            // Example: key "A" resolves to an alternative whose InstitutionNo is "B". Then
            // insuranceKey becomes "B" and newKeyForLegacy becomes true. With keepKeyForLegacy,
            // the key stays "A" and the flag stays false, but insuranceText still holds the
            // caption of "B".
            if (!keepKeyForLegacy && payMaster.InstitutionNo != insuranceKey)
            {
                insuranceKey = payMaster.InstitutionNo;
                newKeyForLegacy = true;
            }

            return payMaster;
        }
    }

    /// <summary>
    /// Link row in its own PatientFileLink table between a patient and a file ID of up to 10
    /// characters, with check-in and check-out dates and an active flag.
    /// </summary>
    [Persistent("PatientFileLink")]
    public class PatientFileLink : DBEntity
    {
        string fileID;
        DateTime? checkInDate;
        DateTime? checkOutDate;
        bool? isActive;
        Patient patient;
        
        public PatientFileLink(Session session)
            : base(session)
        {

        }

        [Persistent("FileID"), Size(10)]
        public string FileID
        {
            get { return fileID; }
            set { SetPropertyValue<string>("FileID", ref fileID, value); }
        }

        [Persistent("CheckInDate")]
        public DateTime? CheckInDate
        {
            get { return checkInDate; }
            set { SetPropertyValue<DateTime?>("CheckInDate", ref checkInDate, value); }
        }

        [Persistent("CheckOutDate")]
        public DateTime? CheckOutDate
        {
            get { return checkOutDate; }
            set { SetPropertyValue<DateTime?>("CheckOutDate", ref checkOutDate, value); }
        }

        [Persistent("IsActive")]
        public bool? IsActive
        {
            get { return isActive; }
            set { SetPropertyValue<bool?>("IsActive", ref isActive, value); }
        }

        /// <summary>
        /// Reference end of the association whose collection is Patient._PatientFileLinks.
        /// </summary>
        [Association]
        public Patient Patient
        {
            get { return patient; }
            set { SetPropertyValue<Patient>("Patient", ref patient, value); }
        }

        /// <summary>
        /// New links start active; the catch only rethrows.
        /// </summary>
        protected override void Default()
        {
            try
            {
                base.Default();

                IsActive = true;
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// After base loading, SetPropertyReadOnly is called for FileID. XPO calls OnLoaded only
        /// for objects read from the database, so newly created links skip this call.
        /// </summary>
        protected override void OnLoaded()
        {
            try
            {
                base.OnLoaded();

                SetPropertyReadOnly("FileID", true);
            }
            catch (Exception)
            {
                throw;
            }
        }
    }
}
