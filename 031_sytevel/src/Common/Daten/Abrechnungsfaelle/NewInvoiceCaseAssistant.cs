/*
 * Gathers the data for a new invoice case from an imported prescription document, lets the user
 * correct it, and then creates the case. LoadFromFile deserializes the Dokument and fixes
 * DocumentType and CaseType. Import then fills the properties from the form header, the
 * space-separated PDF417 text, the catalogue, the diagnosis and the remedy list, and matches an
 * existing patient, doctor, indication and payer where it can. The On...Changed methods offer
 * competing values from the stored record, the 2D code and the form header as alternatives while
 * filling fields, and BuildMetadata's rules decide when the data is complete. Execute validates,
 * writes the patient and case in one unit of work, runs the external check, calculation and image
 * attachment, and deletes the committed case again if a later step throws.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Linq.Expressions;
using System.Text.RegularExpressions;
using DevExpress.Xpo;
using NLog;
using sytevel.Common.Core.Exceptions;
using sytevel.Common.Core.Extensions;
using sytevel.Common.Core.Validation;
using sytevel.Common.Core.Xpo;
using sytevel.Common.Core.Xpo.Attributes;
using sytevel.Common.Core.Xpo.DataAnnotations.MetadataBuilders;
using sytevel.Common.Core.Xpo.Extensions;
using sytevel.Common.Daten.Abrechnungsfaelle.Import;
using sytevel.Common.Daten.Abrechnungsfaelle.Import.Enumerations;
using sytevel.Common.Extensions;
using sytevel.Common.SYREVAN.Contexts;
using sytevel.Core.bl.Interop.TZalravia;
using sytevel.Core.bl.XPO.TZalravia.Database;
using sytevel.Core.bl.XPO.TZalravia.DI;
using sytevel.Core.bl.XPO.TZalravia.DI.Enumerations;
using sytevel.Core.bl.XPO.TZalravia.HM;
using sytevel.Core.bl.XPO.TZalravia.IC;
using sytevel.Core.bl.XPO.TZalravia.IC.Enumerations;
using sytevel.Core.bl.XPO.TZalravia.RS;
using sytevel.Core.bl.XPO.TZalravia.RS.Enumerations;
using DocumentType = sytevel.Core.bl.XPO.TZalravia.IC.Enumerations.DocumentType;

namespace sytevel.Common.Daten.Abrechnungsfaelle
{
    /// <summary>
    /// State lives in non-persistent properties backed by the fields below. The assistant reaches
    /// the database through the queries in its lookup methods and through the units of work opened
    /// in Execute and AddNewDoctor.
    /// </summary>
    [NonPersistent()]
    public class NewInvoiceCaseAssistant : NonPersistentEntity
    {
        #region Member
        private String userKey;
        private String lastname;
        private String firstname;
        private DateTime? birthday;
        private String street;
        private String zip;
        private String city;
        /// <summary>
        /// Cost-carrier entry matched by IK. OnInsuranceChanged turns it into PayMaster, and
        /// Execute copies its IK onto the patient, so it must be set before Execute runs.
        /// </summary>
        private KostentraegerInfo insurance;
        private String insuranceNo;
        private String insuranceStatus;
        private Boolean? isDPSCCase;
        /// <summary>
        /// Class of invoice case handed to Patient.AddCase in Execute. LoadFromFile sets it to
        /// InsurancePrescription, which is also the type for which Execute fills the
        /// prescription-specific data.
        /// </summary>
        private Type caseType;
        private DocumentType documentType;
        private DateTime? creationDate;
        /// <summary>
        /// Nullable catalogue-level flag that forms one choice together with the next two. Import
        /// sets exactly one of the three true for a known Katalogstufe, and Execute maps the first
        /// true flag to a PrescriptionLevel.
        /// </summary>
        private Boolean? isPrimaryPrescription;
        private Boolean? isSequencePrescription;
        private Boolean? isOutOfNormalCase;
        private DateTime? therapyStart;
        private Boolean? isHomeVisit;
        private Boolean? isMDReportNecessary;
        private String diagnosis;
        private String medicalDoctorNo;
        private String mdInstitutionNo;
        private Boolean? isPrimaryPrescriptionMissing;
        private Boolean? isAutoCheckHMK;
        private Boolean? isParallelNormalCase;
        private Boolean? isGroupTherapy;
        private String icdCode;
        private String icdCode2;
        private String therapyTargets;
        private String medicalReasons;
        /// <summary>
        /// Set by TakeMedicalDoctorFromDokument from the document's signature result. The metadata
        /// accepts only true, so null blocks validation just as false does.
        /// </summary>
        private Boolean? isSigned;
        /// <summary>
        /// Plain bool, so it starts false. Together with patient it satisfies the Patient rule, and
        /// Execute creates a new Patient only when it is true and no patient is selected.
        /// </summary>
        private Boolean isNewPatient;
        private String imageFile;
        private Sex sex;
        /// <summary>
        /// The imported document. OnPatientChanged returns early while it is null, and the other
        /// document-based methods check it before reading it.
        /// </summary>
        private Dokument dokument;
        private Patient patient;
        private Company company;
        private Indication indication;
        private MedicalDoctor medicalDoctor;
        private Insurance paymaster;
        /// <summary>
        /// Both items are created in Default with this assistant as owner. The setters are private,
        /// so outside code can fill the items but not replace them.
        /// </summary>
        private NewInvoiceCaseAssistantItem firstItem;
        private NewInvoiceCaseAssistantItem secondaryItem;
        #endregion Member

        #region Metadata

        /// <summary>
        /// Registers the validation rules and messages. A Required call with only a message needs a
        /// value. One with a predicate passes when the predicate returns true, as the Patient and
        /// InsuranceNo rules show by combining several fields.
        /// </summary>
        public static void BuildMetadata(XPMetadataBuilder<NewInvoiceCaseAssistant> builder)
        {
            builder.Property(x => x.Lastname)
                .Required((p, x) => "Bitte geben Sie einen Nachnamen an.");
            builder.Property(x => x.Firstname)
                .Required((p, x) => "Bitte geben Sie einen Vornamen an.");
            builder.Property(x => x.Birthday)
                .Required((p, x) => "Bitte geben Sie Geburtsdatum an.");
            builder.Property(x => x.Insurance)
                .Required((p, x) => "Bitte geben Sie eine Kostenträgerkennung an.");
            // Passes when a number is entered. It also passes when the number is empty but last
            // name, first name, street, zip, city and birthday are all filled, which is the
            // substitute data the message names. Example: an empty number with Zip missing fails,
            // while any non-empty number passes here and is checked further below.
            builder.Property(x => x.InsuranceNo)
                .Required((p, x) => (String.IsNullOrEmpty(x.InsuranceNo) && !String.IsNullOrEmpty(x.Lastname) &&
                                       !String.IsNullOrEmpty(x.Firstname) && !String.IsNullOrEmpty(x.Street) && !String.IsNullOrEmpty(x.Zip) &&
                                       !String.IsNullOrEmpty(x.City) && x.Birthday.HasValue)
                                   || !String.IsNullOrEmpty(x.InsuranceNo),
                    (p, x) => "Bitte geben Sie eine Versichertennummer oder die Daten für das Ersatzverfahren an.");
            // All three level flags are required, so each must be non-null and not just the one
            // that is true. Import writes false into the two unselected flags, which satisfies
            // these rules.
            builder.Property(x => x.IsPrimaryPrescription)
                .Required((p, x) => "Bitte geben Sie die Katalogstufe an.");
            builder.Property(x => x.IsSequencePrescription)
                .Required((p, x) => "Bitte geben Sie die Katalogstufe an.");
            builder.Property(x => x.IsOutOfNormalCase)
                .Required((p, x) => "Bitte geben Sie die Katalogstufe an.");
            builder.Property(x => x.IsHomeVisit)
                .Required((p, x) => "Bitte geben Sie an ob ein Hausbesuch erforderlich ist."); ;
            builder.Property(x => x.IsMDReportNecessary)
               .Required((p, x) => "Bitte geben Sie an ob ein Therapiebericht erforderlich ist."); ;
            builder.Property(x => x.MedicalDoctorNo)
               .Required((p, x) => "Bitte geben Sie eine Arztnummer an."); ;
            builder.Property(x => x.MDInstitutionNo)
               .Required((p, x) => "Bitte geben Sie eine Betriebsstättennummer an."); ;
            builder.Property(x => x.FirstItem)
               .Required((p, x) => "Bitte geben Sie mindestens ein Heilmittel an."); ;
            builder.Property(x => x.MedicalDoctor)
               .Required((p, x) => "Bitte wählen Sie einen Arzt aus.");
            builder.Property(x => x.PayMaster)
               .Required((p, x) => "Bitte wählen Sie einen Kostenträger aus.");
            builder.Property(x => x.Indication)
               .Required((p, x) => "Bitte wählen Sie eine Indikation aus.");
            builder.Property(x => x.ICDCode)
                .Required((p, x) => "Bitte geben Sie einen ICD-10 Code an.");
            builder.Property(x => x.CreationDate)
                .Required((p, x) => "Bitte geben Sie das Aussstellungsdatum an.");
            // Only true passes. Null, when no signature result was read, and false both show the
            // same message.
            builder.Property(x => x.IsSigned)
                .MatchesInstanceRule((p, x) => p == true, (p, x) => "Die Unterschrift auf der Verordnung wurde nicht gefunden.");
            // Passes with a selected patient or with IsNewPatient set, matching the two ways
            // Execute obtains the patient.
            builder.Property(x => x.Patient)
               .Required((p, x) => (x.Patient != null || x.IsNewPatient),
                   (p, x) => "Bitte wählen Sie einen Patienten aus oder klicken Sie auf die Neuanlage Schaltfläche (+).");
            // Rejects a non-empty number only when the selected patient already has a number that
            // IsValidKVNR accepts and the two differ, ignoring case. Example: a valid stored
            // number with a different entry fails, while an empty or invalid stored number lets
            // any entry pass.
            builder.Property(x => x.InsuranceNo)
                .MatchesInstanceRule((p, x) => 
                (x.Patient == null) || String.IsNullOrEmpty(p) || (String.IsNullOrEmpty(x.Patient.InsuranceNo) || !x.Patient.InsuranceNo.IsValidKVNR() || p.Equals(x.Patient.InsuranceNo, StringComparison.OrdinalIgnoreCase)),
                (p, x) => $"Für den Patienten '{x.Patient.DisplayCaption}' existiert bereits eine gültige Versichertennummer in den Stammdaten.");

            // A status is demanded only when InsuranceNo is non-empty and valid by IsValidKVNR.
            // The second rule checks the status with IsValidVersichertenstatus. To build its
            // message it calls the check again with throwException and
            // checkInsuranceStatusExistence set, and returns the thrown message, or an empty
            // string if nothing is thrown.
            builder.Property(x => x.InsuranceStatus)
                  .Required((p, x) => {
                      if (!String.IsNullOrEmpty(x.InsuranceNo) && x.InsuranceNo.IsValidKVNR() && String.IsNullOrEmpty(x.InsuranceStatus))
                          return false;
                      else
                          return true;
                  }, (p, x) => "Bitte geben Sie einen Status an.")
                  .MatchesInstanceRule((p, x) => p.IsValidVersichertenstatus(), (p, x) =>  
                  { try { p.IsValidVersichertenstatus(throwException:true, checkInsuranceStatusExistence:true); } catch (Exception ex) { return ex.Message; }  return String.Empty; } );
            // Default fills this from Company.GetDefaultCompany, so the rule fails only if no
            // default came back or the value was cleared later.
            builder.Property(x => x.Company)
               .Required((p, x) => "Bitte wählen Sie den Leistungserbringer aus.");
            // The ICD pattern is matched ignoring case, and the message quotes the rejected value.
            // Import stores codes upper-cased with a dot after the first three characters, for
            // example 'M54.12', which this pattern accepts.
            builder.Property(x => x.ICDCode)
                .MatchesRegularExpression(@"([-]{1}|[A-Z]{1}\d{2}([.]{1}\d{1,3}[(R|L|B)]{0,1}[(G|V|A|Z)]{0,1}|[(R|L|B)]{0,1}[(G|V|A|Z)]{0,1}))", RegexOptions.IgnoreCase, (p, x) => $"Der ICD-10-Code '{p}' ist ungültig.");
            // The second ICD code uses the same pattern as the first.
            builder.Property(x => x.ICDCode2)
                .MatchesRegularExpression(@"([-]{1}|[A-Z]{1}\d{2}([.]{1}\d{1,3}[(R|L|B)]{0,1}[(G|V|A|Z)]{0,1}|[(R|L|B)]{0,1}[(G|V|A|Z)]{0,1}))", RegexOptions.IgnoreCase, (p, x) => $"Der ICD-10-Code '{p}' ist ungültig.");
        }
        #endregion Metadata

        #region Constructor
        /// <summary>
        /// Sex starts as Sex.None, so a new assistant has a defined value before a patient supplies
        /// one.
        /// </summary>
        public NewInvoiceCaseAssistant(Session session) : base(session)
        {
            this.Sex = Sex.None;
        }
        #endregion Constructor

        #region persistent properties
        [NonPersistent()]
        [Size(10)]
        public String UserKey
        {
            get { return userKey; }
            set { base.SetPropertyValue(nameof(UserKey), ref userKey, value); }
        }

        /// <summary>
        /// Grouped under InsuranceNo because the InsuranceNo rule reads this field for the
        /// substitute-data case. The other name and address fields and the birthday carry the same
        /// group.
        /// </summary>
        [ValidationGroup("InsuranceNo")]
        [NonPersistent()]
        [Size(35)]
        public String Lastname
        {
            get { return lastname; }
            set { base.SetPropertyValue(nameof(Lastname), ref lastname, value); }
        }

        [ValidationGroup("InsuranceNo")]
        [NonPersistent()]
        [Size(35)]
        public String Firstname
        {
            get { return firstname; }
            set { base.SetPropertyValue(nameof(Firstname), ref firstname, value); }
        }

        [ValidationGroup("InsuranceNo")]
        [NonPersistent()]
        public DateTime? Birthday
        {
            get { return birthday; }
            set { base.SetPropertyValue(nameof(Birthday), ref birthday, value); }
        }

        [ValidationGroup("InsuranceNo")]
        [NonPersistent()]
        [Size(35)]
        public String Street
        {
            get { return street; }
            set { base.SetPropertyValue(nameof(Street), ref street, value); }
        }

        [ValidationGroup("InsuranceNo")]
        [NonPersistent()]
        [Size(8)]
        public String Zip
        {
            get { return zip; }
            set { base.SetPropertyValue(nameof(Zip), ref zip, value); }
        }

        [ValidationGroup("InsuranceNo")]
        [NonPersistent()]
        [Size(35)]
        public String City
        {
            get { return city; }
            set { base.SetPropertyValue(nameof(City), ref city, value); }
        }

        [EntityContext(typeof(KostentraegerInfoContext))]
        [NonPersistent()]
        public KostentraegerInfo Insurance
        {
            get { return insurance; }
            set { base.SetForeignEntityPropertyValue<KostentraegerInfo>(nameof(Insurance), ref insurance, value); }
        }

        /// <summary>
        /// Grouped under InsuranceStatus, whose Required rule depends on this number being present
        /// and valid.
        /// </summary>
        [ValidationGroup("InsuranceStatus")]
        [NonPersistent()]
        [Size(20)]
        public String InsuranceNo
        {
            get { return insuranceNo; }
            set { base.SetPropertyValue(nameof(InsuranceNo), ref insuranceNo, value); }
        }

        [NonPersistent()]
        [Size(5)]
        public String InsuranceStatus
        {
            get { return insuranceStatus; }
            set { base.SetPropertyValue(nameof(InsuranceStatus), ref insuranceStatus, value); }
        }

        [NonPersistent()]
        public Boolean? IsDPSCCase
        {
            get { return isDPSCCase; }
            set { base.SetPropertyValue(nameof(IsDPSCCase), ref isDPSCCase, value); }
        }

        [NonPersistent()]
        public Type CaseType
        {
            get { return caseType; }
            set { base.SetPropertyValue<Type>(nameof(CaseType), ref caseType, value); }
        }

        [NonPersistent()]
        public DocumentType DocumentType
        {
            get { return documentType; }
            set { base.SetPropertyValue<DocumentType>(nameof(DocumentType), ref documentType, value); }
        }

        [NonPersistent()]
        public DateTime? CreationDate
        {
            get { return creationDate; }
            set { base.SetPropertyValue(nameof(CreationDate), ref creationDate, value); }
        }

        [NonPersistent()]
        public Boolean? IsPrimaryPrescription
        {
            get { return isPrimaryPrescription; }
            set { base.SetPropertyValue(nameof(IsPrimaryPrescription), ref isPrimaryPrescription, value); }
        }

        [NonPersistent()]
        public Boolean? IsSequencePrescription
        {
            get { return isSequencePrescription; }
            set { base.SetPropertyValue(nameof(IsSequencePrescription), ref isSequencePrescription, value); }
        }

        [NonPersistent()]
        public Boolean? IsOutOfNormalCase
        {
            get { return isOutOfNormalCase; }
            set { base.SetPropertyValue(nameof(IsOutOfNormalCase), ref isOutOfNormalCase, value); }
        }

        [NonPersistent()]
        public DateTime? TherapyStart
        {
            get { return therapyStart; }
            set { base.SetPropertyValue(nameof(TherapyStart), ref therapyStart, value); }
        }

        [NonPersistent()]
        public Boolean? IsHomeVisit
        {
            get { return isHomeVisit; }
            set { base.SetPropertyValue(nameof(IsHomeVisit), ref isHomeVisit, value); }
        }

        [NonPersistent()]
        public Boolean? IsMDReportNecessary
        {
            get { return isMDReportNecessary; }
            set { base.SetPropertyValue(nameof(IsMDReportNecessary), ref isMDReportNecessary, value); }
        }

        [NonPersistent()]
        [Size(SizeAttribute.Unlimited)]
        public String Diagnosis
        {
            get { return diagnosis; }
            set { base.SetPropertyValue(nameof(Diagnosis), ref diagnosis, value); }
        }

        [NonPersistent()]
        [Size(9)]
        public String MedicalDoctorNo
        {
            get { return medicalDoctorNo; }
            set { base.SetPropertyValue(nameof(MedicalDoctorNo), ref medicalDoctorNo, value); }
        }

        [NonPersistent()]
        [Size(9)]
        public String MDInstitutionNo
        {
            get { return mdInstitutionNo; }
            set { base.SetPropertyValue(nameof(MDInstitutionNo), ref mdInstitutionNo, value); }
        }

        [NonPersistent()]
        public Boolean? IsPrimaryPrescriptionMissing
        {
            get { return isPrimaryPrescriptionMissing; }
            set { base.SetPropertyValue(nameof(IsPrimaryPrescriptionMissing), ref isPrimaryPrescriptionMissing, value); }
        }

        [NonPersistent()]
        public Boolean? IsAutoCheckHMK
        {
            get { return isAutoCheckHMK; }
            set { base.SetPropertyValue(nameof(IsAutoCheckHMK), ref isAutoCheckHMK, value); }
        }

        [NonPersistent()]
        public Boolean? IsParallelNormalCase
        {
            get { return isParallelNormalCase; }
            set { base.SetPropertyValue(nameof(IsParallelNormalCase), ref isParallelNormalCase, value); }
        }

        [NonPersistent()]
        public Boolean? IsGroupTherapy
        {
            get { return isGroupTherapy; }
            set { base.SetPropertyValue(nameof(IsGroupTherapy), ref isGroupTherapy, value); }
        }

        [NonPersistent()]
        [Size(12)]
        public String ICDCode
        {
            get { return icdCode; }
            set { base.SetPropertyValue(nameof(ICDCode), ref icdCode, value); }
        }

        [NonPersistent()]
        [Size(12)]
        public String ICDCode2
        {
            get { return icdCode2; }
            set { base.SetPropertyValue(nameof(ICDCode2), ref icdCode2, value); }
        }

        /// <summary>
        /// Joins the two codes for Execute's prescription.ICD. With ICDCode 'M54.1' and ICDCode2
        /// 'G44' the result is 'M54.1,G44'. With only ICDCode set no comma is added, and with both
        /// empty the result is an empty string.
        /// </summary>
        [NonPersistent()]
        public String ICD
        {
            get
            {
                String icd = String.Empty;
                if (!String.IsNullOrEmpty(this.ICDCode)) icd += $"{ this.ICDCode }";
                if (!String.IsNullOrEmpty(this.ICDCode2)) icd += $",{ this.ICDCode2 }";
                return icd;
            }
        }

        [NonPersistent()]
        [Size(SizeAttribute.Unlimited)]
        public String TherapyTargets
        {
            get { return therapyTargets; }
            set { base.SetPropertyValue(nameof(TherapyTargets), ref therapyTargets, value); }
        }

        [NonPersistent()]
        [Size(SizeAttribute.Unlimited)]
        public String MedicalReasons
        {
            get { return medicalReasons; }
            set { base.SetPropertyValue(nameof(MedicalReasons), ref medicalReasons, value); }
        }

        [NonPersistent()]
        public Boolean? IsSigned
        {
            get { return isSigned; }
            set { base.SetPropertyValue(nameof(IsSigned), ref isSigned, value); }
        }

        /// <summary>
        /// Grouped under Patient because the Patient rule accepts this flag in place of a selected
        /// patient.
        /// </summary>
        [ValidationGroup("Patient")]
        [NonPersistent()]
        public Boolean IsNewPatient
        {
            get { return isNewPatient; }
            set { base.SetPropertyValue(nameof(IsNewPatient), ref isNewPatient, value); }
        }

        [NonPersistent()]
        public String ImageFile
        {
            get { return imageFile; }
            set { base.SetPropertyValue(nameof(ImageFile), ref imageFile, value); }
        }

        [NonPersistent()]
        public Sex Sex
        {
            get { return sex; }
            set { base.SetPropertyValue<Sex>(nameof(Sex), ref sex, value); }
        }

        [NonPersistent()]
        public Dokument Dokument
        {
            get { return dokument; }
            set { base.SetPropertyValue<Dokument>(nameof(Dokument), ref dokument, value); }
        }

        /// <summary>
        /// Its group lists the person, address and insurance fields that OnPatientChanged
        /// overwrites or offers alternatives for.
        /// </summary>
        [ValidationGroup("Firstname", "Lastname", "Birthday", "Street", "Zip", "City", "Insurance", "InsuranceNo", "InsuranceStatus")]
        [EntityContext(typeof(PatientContext))]
        [NonPersistent()]
        public Patient Patient
        {
            get { return patient; }
            set { base.SetPropertyValue<Patient>(nameof(Patient), ref patient, value); }
        }

        [EntityContext(typeof(CompanyContext))]
        [NonPersistent()]
        public Company Company
        {
            get { return company; }
            set { base.SetPropertyValue<Company>(nameof(Company), ref company, value); }
        }

        [EntityContext(typeof(IndicationContext))]
        [NonPersistent()]
        public Indication Indication
        {
            get { return indication; }
            set { base.SetPropertyValue<Indication>(nameof(Indication), ref indication, value); }
        }

        [EntityContext(typeof(MedicalDoctorContext))]
        [NonPersistent()]
        public MedicalDoctor MedicalDoctor
        {
            get { return medicalDoctor; }
            set { base.SetPropertyValue<MedicalDoctor>(nameof(MedicalDoctor), ref medicalDoctor, value); }
        }

        [EntityContext(typeof(InsuranceContext))]
        [NonPersistent()]
        public Insurance PayMaster
        {
            get { return paymaster; }
            set { base.SetPropertyValue<Insurance>(nameof(PayMaster), ref paymaster, value); }
        }

        /// <summary>
        /// Default creates this item, and Import fills its quantity, caption and frequency from row
        /// 1 of the remedy list.
        /// </summary>
        [NonPersistent()]
        public NewInvoiceCaseAssistantItem FirstItem
        {
            get { return firstItem; }
            private set { base.SetPropertyValue<NewInvoiceCaseAssistantItem>(nameof(FirstItem), ref firstItem, value); }
        }

        /// <summary>
        /// Row 2 counterpart of FirstItem. ValidateLegacy checks it only when it has a caption.
        /// </summary>
        [NonPersistent()]
        public NewInvoiceCaseAssistantItem SecondaryItem
        {
            get { return secondaryItem; }
            private set { base.SetPropertyValue<NewInvoiceCaseAssistantItem>(nameof(SecondaryItem), ref secondaryItem, value); }
        }

        /// <summary>
        /// Keeps the catalogue level a single choice. Clearing this flag is undone when both others
        /// are false, so one level stays selected: old true, new false, sequence false and
        /// out-of-normal false give true again. Setting it to true clears the other two. A change
        /// from null to false leaves everything as it is.
        /// </summary>
        private void OnIsPrimaryPrescriptionChanged(Boolean? oldValue, Boolean? newValue)
        {
            if (oldValue == true && newValue == false && IsSequencePrescription == false && IsOutOfNormalCase == false)
                this.IsPrimaryPrescription = true;
            else if (newValue == true)
            {
                this.IsSequencePrescription = false;
                this.IsOutOfNormalCase = false;
            }
        }

        /// <summary>
        /// Same rule for the sequence flag. It snaps back to true when clearing it would leave no
        /// level chosen, and setting it clears the primary and out-of-normal flags.
        /// </summary>
        private void OnIsSequencePrescriptionChanged(Boolean? oldValue, Boolean? newValue)
        {
            if (oldValue == true && newValue == false && IsPrimaryPrescription == false && IsOutOfNormalCase == false)
                this.IsSequencePrescription = true;
            else if (newValue == true)
            {
                this.IsPrimaryPrescription = false;
                this.IsOutOfNormalCase = false;
            }
        }

        /// <summary>
        /// Same rule for the out-of-normal flag. It snaps back when it was the only level set, and
        /// setting it clears the primary and sequence flags.
        /// </summary>
        private void OnIsOutOfNormalCaseChanged(Boolean? oldValue, Boolean? newValue)
        {
            if (oldValue == true && newValue == false && IsPrimaryPrescription == false && IsSequencePrescription == false)
                this.IsOutOfNormalCase = true;
            else if (newValue == true)
            {
                this.IsPrimaryPrescription = false;
                this.IsSequencePrescription = false;
            }
        }

        /// <summary>
        /// Turns DateTime.MinValue into null, so the Required rule treats the minimum date as a
        /// missing birthday.
        /// </summary>
        private void OnBirthdayChanged()
        {
            if (this.Birthday.HasValue && this.Birthday == DateTime.MinValue)
                this.Birthday = null;
        }

        /// <summary>
        /// No HasValue test is needed here. Comparing a null DateTime? with MinValue yields false,
        /// so only a real MinValue is cleared to null.
        /// </summary>
        private void OnCreationDateChanged()
        {
            if (this.CreationDate == DateTime.MinValue)
                this.CreationDate = null;
        }

        /// <summary>
        /// Rebuilds the person, address, insurance number, status and cost-carrier suggestions from
        /// the selected patient and the imported document. Each section clears a field's
        /// alternatives and then adds them source by source. Person data is overwritten, while
        /// address, number and status are written only into empty fields. SelectPatientFromDokument
        /// also calls this with nulls when it finds no unique patient.
        /// </summary>
        private void OnPatientChanged(Patient oldValue, Patient newValue)
        {
            // Without a document there are no sources, so the current values and alternatives stay
            // untouched.
            if (this.Dokument == null)
                return;
            logger.Trace($"OnPatientChanged begin ...");
            #region zunächst alle alternativen Werte entfernen
            // Clearing first keeps alternatives from a previous patient from piling up. Values are
            // then added in a fixed order: patient, then 2D code, then form header.
            this.ClearAlternativePropertyValues(nameof(Lastname));
            this.ClearAlternativePropertyValues(nameof(Firstname));
            this.ClearAlternativePropertyValues(nameof(Birthday));
            if (this.Patient != null)
            {
                this.AddAlternativePropertyValue(nameof(Lastname), this.Patient.Lastname);
                this.AddAlternativePropertyValue(nameof(Firstname), this.Patient.Firstname);
                this.AddAlternativePropertyValue(nameof(Birthday), this.Patient.Birthday);
            }
            // The 2D-code values are offered only when PDF417 text exists. GetValueFromPDF417
            // returns an empty string when the layout is not recognised.
            if (!String.IsNullOrEmpty(this.Dokument.PDF417))
            {
                this.AddAlternativePropertyValue(nameof(Lastname), GetValueFromPDF417(nameof(Lastname)));
                this.AddAlternativePropertyValue(nameof(Firstname), GetValueFromPDF417(nameof(Firstname)));
                // Only an eight-digit yyyyMMdd birthday in the 2D code is offered; an empty or badly
                // formed field is left out, and the form header birthday follows below.
                if (DateTime.TryParseExact(GetValueFromPDF417(nameof(Birthday)), "yyyyMMdd", CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime pdfBirthday))
                    this.AddAlternativePropertyValue(nameof(Birthday), pdfBirthday);
            }
            this.AddAlternativePropertyValue(nameof(Lastname), this.Dokument.RezeptKopf.Name);
            this.AddAlternativePropertyValue(nameof(Firstname), this.Dokument.RezeptKopf.Vorname);
            this.AddAlternativePropertyValue(nameof(Birthday), this.Dokument.RezeptKopf.Geburtsdatum);
            #endregion zunächst alle alternativen Werte entfernen

            #region zunächst die Personenangaben des gefundenen Patienten zuweisen
            // Person data follows a fixed priority: the selected patient, else the 2D code, else
            // the form header. Sex is taken only from a patient, so without one it keeps its
            // previous value.
            if (this.Patient != null)
            {
                this.Lastname = this.Patient.Lastname;
                this.Firstname = this.Patient.Firstname;
                this.Birthday = this.Patient.Birthday;
                this.Sex = this.Patient.Sex;
            }
            else
            {
                // The name fields are taken from the 2D code even when it yields an empty string
                // for an unrecognised layout. Only the birthday falls back to the header.
                if (!String.IsNullOrEmpty(this.Dokument.PDF417))
                {
                    this.Lastname = GetValueFromPDF417(nameof(Lastname));
                    this.Firstname = GetValueFromPDF417(nameof(Firstname));
                    this.Birthday = DateTime.TryParseExact(GetValueFromPDF417(nameof(Birthday)), "yyyyMMdd", CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime pdfBirthday) ? pdfBirthday : this.Dokument.RezeptKopf.Geburtsdatum;
                }
                else
                {
                    this.Lastname = this.Dokument.RezeptKopf.Name;
                    this.Firstname = this.Dokument.RezeptKopf.Vorname;
                    this.Birthday = this.Dokument.RezeptKopf.Geburtsdatum;
                }
            }
            #endregion

            #region Adressdaten aus Quelle schreiben
            // The header address is offered and is written only into an empty field. The patient's
            // stored address is offered after it but never written, so an address already entered
            // survives a change of patient.
            this.ClearAlternativePropertyValues(nameof(Street));
            this.AddAlternativePropertyValue(nameof(Street), this.Dokument.RezeptKopf.Strasse);
            if (String.IsNullOrEmpty(this.Street))
            {
                this.Street = this.Dokument.RezeptKopf.Strasse;
            }
            if (this.Patient != null)
            {
                this.AddAlternativePropertyValue(nameof(Street), this.Patient.Street);
            }

            // Zip follows the same pattern as Street: the header value fills only an empty field,
            // and the patient's value is only offered.
            this.ClearAlternativePropertyValues(nameof(Zip));
            this.AddAlternativePropertyValue(nameof(Zip), this.Dokument.RezeptKopf.PLZ);
            if (String.IsNullOrEmpty(this.Zip))
            {
                this.Zip = this.Dokument.RezeptKopf.PLZ;
            }
            if (this.Patient != null)
            {
                this.AddAlternativePropertyValue(nameof(Zip), this.Patient.Zip);
            }

            // City follows the same pattern as Street and Zip.
            this.ClearAlternativePropertyValues(nameof(City));
            this.AddAlternativePropertyValue(nameof(City), this.Dokument.RezeptKopf.Ort);
            if (String.IsNullOrEmpty(this.City))
            {
                this.City = this.Dokument.RezeptKopf.Ort;
            }
            if (this.Patient != null)
            {
                this.AddAlternativePropertyValue(nameof(City), this.Patient.City);
            }
            #endregion Adressdaten aus Quelle schreiben

            #region Versichertennummer aus Quelle lesen
            // The number prefers the 2D code over the header, and each source fills the field only
            // while it is still empty. The patient's stored number is only offered. A number that
            // was already present stays, and the InsuranceNo rule may then reject it against the
            // patient's valid number.
            this.ClearAlternativePropertyValues(nameof(InsuranceNo));
            if (!String.IsNullOrEmpty(this.Dokument.PDF417))
            {
                this.AddAlternativePropertyValue(nameof(InsuranceNo), GetValueFromPDF417(nameof(InsuranceNo)));
                if (String.IsNullOrEmpty(this.InsuranceNo))
                {
                    this.InsuranceNo = GetValueFromPDF417(nameof(InsuranceNo));
                }
            }
            this.AddAlternativePropertyValue(nameof(InsuranceNo), this.Dokument.RezeptKopf.Versichertennummer);
            if (String.IsNullOrEmpty(this.InsuranceNo))
            {
                this.InsuranceNo = this.Dokument.RezeptKopf.Versichertennummer;
            }
            if (this.Patient != null)
            {
                this.AddAlternativePropertyValue(nameof(InsuranceNo), this.Patient.InsuranceNo);
            }
            #endregion
            #region Versichertenstatus aus Quelle lesen
            // The status follows the same source order as the number. The 2D-code status can be
            // three tokens joined by GetValueFromPDF417.
            this.ClearAlternativePropertyValues(nameof(InsuranceStatus));
            if (!String.IsNullOrEmpty(this.Dokument.PDF417))
            {
                this.AddAlternativePropertyValue(nameof(InsuranceStatus), GetValueFromPDF417(nameof(InsuranceStatus)));
                if (String.IsNullOrEmpty(this.InsuranceStatus))
                {
                    this.InsuranceStatus = GetValueFromPDF417(nameof(InsuranceStatus));
                }
            }
            this.AddAlternativePropertyValue(nameof(InsuranceStatus), this.Dokument.RezeptKopf.Status);
            if (String.IsNullOrEmpty(this.InsuranceStatus))
            {
                this.InsuranceStatus = this.Dokument.RezeptKopf.Status;
            }
            if (this.Patient != null)
            {
                this.AddAlternativePropertyValue(nameof(InsuranceStatus), this.Patient.InsuranceStatus);
            }
            #endregion

            #region Kostenträger aus Quelle lesen
            // Cost-carrier entries are looked up by IK in a KostentraegerInfo query. Entries found
            // from the 2D code or the form header are offered and assigned to Insurance, while the
            // entry for the patient's stored code is only offered.
            this.ClearAlternativePropertyValues(nameof(Insurance));
            String kostentraegerKennung = this.Dokument.RezeptKopf.Kostentraegerkennung;
            if (!String.IsNullOrEmpty(this.Dokument.PDF417))
            {
                kostentraegerKennung = GetValueFromPDF417(nameof(Insurance));
                using (XPUnitOfWork uow = this.GetDataLayer<TZalraviaDataLayer>().CreateInMemoryUnitOfWork())
                {
                    var insuranceType = uow.Query<KostentraegerInfo>()
                        .FirstOrDefault(ki => ki.IK == kostentraegerKennung);
                    this.AddAlternativePropertyValue(nameof(Insurance), insuranceType);
                    if (insuranceType != null)
                    {
                        this.Insurance = insuranceType;
                    }
                }
            }
            if (!String.IsNullOrEmpty(kostentraegerKennung))
            {
                kostentraegerKennung = this.Dokument.RezeptKopf.Kostentraegerkennung;
                using (XPUnitOfWork uow = this.GetDataLayer<TZalraviaDataLayer>().CreateInMemoryUnitOfWork())
                {
                    var insuranceType = uow.Query<KostentraegerInfo>()
                        .FirstOrDefault(ki => ki.IK == kostentraegerKennung);
                    this.AddAlternativePropertyValue(nameof(Insurance), insuranceType);
                    if (insuranceType != null)
                    {
                        this.Insurance = insuranceType;
                    }
                }
            }
            // The patient's stored code is offered only when an entry with that IK exists, and it
            // never replaces the current Insurance.
            if (this.Patient != null && !String.IsNullOrEmpty(this.Patient.Insurance))
            {
                String patientKostentraegerKennung = this.Patient.Insurance;
                using (XPUnitOfWork uow = this.GetDataLayer<TZalraviaDataLayer>().CreateInMemoryUnitOfWork())
                {
                    var insuranceType = uow.Query<KostentraegerInfo>()
                        .FirstOrDefault(ki => ki.IK == patientKostentraegerKennung);

                    if (insuranceType != null)
                    {
                        this.AddAlternativePropertyValue(nameof(Insurance), insuranceType);
                    }
                }
            }

            #endregion Kostenträger aus Quelle lesen

            // Choosing an existing patient clears the new-patient flag. Clearing the selection
            // leaves the flag unchanged.
            if (newValue != null) this.IsNewPatient = false;
            // The InsuranceNo rule compares against the selected patient's number, so a change
            // notice is raised for InsuranceNo even when its value did not change.
            this.RaisePropertyChanged(nameof(InsuranceNo));
            logger.Trace($"OnPatientChanged finished ...");
        }

        /// <summary>
        /// Aligns the doctor number and institution number with the selected doctor and offers the
        /// document's numbers as alternatives. Clearing a doctor that was set runs
        /// TakeMedicalDoctorFromDokument, which tries to reselect one from the document. A change
        /// between two nulls does nothing.
        /// </summary>
        private void OnMedicalDoctorChanged(MedicalDoctor oldValue, MedicalDoctor newValue)
        {
            logger.Trace($"OnMedicalDoctorChanged begin ...");
            if (oldValue != null && newValue == null)
            {
                this.TakeMedicalDoctorFromDokument();
            }
            else if (newValue != null)
            {
                // The doctor's own numbers overwrite both fields and become the first alternative.
                // The 2D-code and header numbers follow only when a document is loaded, and the
                // header numbers only when they are non-empty.
                this.ClearAlternativePropertyValues(nameof(MDInstitutionNo));
                this.ClearAlternativePropertyValues(nameof(MedicalDoctorNo));
                this.MDInstitutionNo = this.MedicalDoctor.MDInstitutionNo;
                this.AddAlternativePropertyValue(nameof(MDInstitutionNo), this.MDInstitutionNo);
                // The document's numbers are offered only when a document has been loaded.
                if (this.Dokument != null && !String.IsNullOrEmpty(this.Dokument.PDF417))
                {
                    this.AddAlternativePropertyValue(nameof(MDInstitutionNo), GetValueFromPDF417(nameof(MDInstitutionNo)));
                }
                if (this.Dokument != null && !String.IsNullOrEmpty(this.Dokument.RezeptKopf.Betriebsstaettennummer))
                {
                    this.AddAlternativePropertyValue(nameof(MDInstitutionNo), this.Dokument.RezeptKopf.Betriebsstaettennummer);
                }

                this.MedicalDoctorNo = this.MedicalDoctor.DoctorsNo;
                this.AddAlternativePropertyValue(nameof(MedicalDoctorNo), this.MedicalDoctorNo);
                if (this.Dokument != null && !String.IsNullOrEmpty(this.Dokument.PDF417))
                {
                    this.AddAlternativePropertyValue(nameof(MedicalDoctorNo), GetValueFromPDF417(nameof(MedicalDoctorNo)));
                }
                if (this.Dokument != null && !String.IsNullOrEmpty(this.Dokument.RezeptKopf.Arztnummer))
                {
                    this.AddAlternativePropertyValue(nameof(MedicalDoctorNo), this.Dokument.RezeptKopf.Arztnummer);
                }
            }
            logger.Trace($"OnMedicalDoctorChanged finished");
        }

        /// <summary>
        /// Both items re-run SelectPriceItemByCaption after the group-therapy flag changes, so both
        /// must already exist, as created in Default.
        /// </summary>
        private void OnIsGroupTherapyChanged()
        {
            this.FirstItem.SelectPriceItemByCaption();
            this.SecondaryItem.SelectPriceItemByCaption();
        }

        /// <summary>
        /// Reads one field from the space-separated PDF417 text by position, treating runs of
        /// spaces as one separator. Two layouts are recognised: 13 or more tokens, and exactly 11
        /// tokens. Any other count, a missing code or an unknown property name returns an empty
        /// string. Dokument must be set before this is called.
        /// </summary>
        private String GetValueFromPDF417(String propertyName)
        {
            String value = String.Empty;
            if (!String.IsNullOrEmpty(this.Dokument.PDF417))
            {
                String[] dataValues = this.Dokument.PDF417.Split(new String[] { " " }, StringSplitOptions.RemoveEmptyEntries);
                logger.Debug("PDF417 Length: '{0}', Values: '{1}'", dataValues.Length, this.Dokument.PDF417);
                // In the long layout, tokens 2 to 6 are last name, first name, birthday,
                // cost-carrier IK and insurance number, and tokens 10 to 12 are the institution
                // number, doctor number and creation date.
                if (dataValues.Length >= 13)
                {
                    if (propertyName == nameof(Lastname) && dataValues.Length >= 3)
                    {
                        value = dataValues[2];
                    }
                    else if (propertyName == nameof(Firstname) && dataValues.Length >= 4)
                    {
                        value = dataValues[3];
                    }
                    else if (propertyName == nameof(Birthday) && dataValues.Length >= 5)
                    {
                        value = dataValues[4];
                    }
                    else if (propertyName == nameof(Insurance) && dataValues.Length >= 6)
                    {
                        value = dataValues[5];
                    }
                    else if (propertyName == nameof(InsuranceNo) && dataValues.Length >= 7)
                    {
                        value = dataValues[6];
                    }
                    else if (propertyName == nameof(InsuranceStatus) && dataValues.Length >= 10)
                    {
                        // In the long layout the status spans tokens 7 to 9, concatenated without
                        // separators: tokens 'a', 'b' and 'c' give 'abc'.
                        value = $"{ dataValues[7] }{ dataValues[8] }{ dataValues[9] }";
                    }
                    else if (propertyName == nameof(MDInstitutionNo) && dataValues.Length >= 11)
                    {
                        value = dataValues[10];
                    }
                    else if (propertyName == nameof(MedicalDoctorNo) && dataValues.Length >= 12)
                    {
                        value = dataValues[11];
                    }
                    else if (propertyName == nameof(CreationDate) && dataValues.Length >= 13)
                    {
                        value = dataValues[12];
                    }
                }
                else if (dataValues.Length == 11)
                {
                    // The short layout of exactly 11 tokens keeps the same order up to the
                    // insurance number. It then has one status token at 7 and the institution
                    // number, doctor number and creation date at 8, 9 and 10.
                    if (propertyName == nameof(Lastname) && dataValues.Length >= 3)
                    {
                        value = dataValues[2];
                    }
                    else if (propertyName == nameof(Firstname) && dataValues.Length >= 4)
                    {
                        value = dataValues[3];
                    }
                    else if (propertyName == nameof(Birthday) && dataValues.Length >= 5)
                    {
                        value = dataValues[4];
                    }
                    else if (propertyName == nameof(Insurance) && dataValues.Length >= 6)
                    {
                        value = dataValues[5];
                    }
                    else if (propertyName == nameof(InsuranceNo) && dataValues.Length >= 7)
                    {
                        value = dataValues[6];
                    }
                    else if (propertyName == nameof(InsuranceStatus) && dataValues.Length >= 8)
                    {
                        value = dataValues[7];
                    }
                    else if (propertyName == nameof(MDInstitutionNo) && dataValues.Length >= 9)
                    {
                        value = dataValues[8];
                    }
                    else if (propertyName == nameof(MedicalDoctorNo) && dataValues.Length >= 10)
                    {
                        value = dataValues[9];
                    }
                    else if (propertyName == nameof(CreationDate) && dataValues.Length >= 11)
                    {
                        value = dataValues[10];
                    }
                }
            }
            // Callers receive String.Empty, never null, when the code is absent or the layout does
            // not match. The date callers then fall back to the form header.
            return value;
        }

        /// <summary>
        /// Picks an active patient for the document when none is selected yet. The insurance
        /// number, from the 2D code if present and otherwise from the header, is tried first if
        /// IsValidKVNR accepts it. When that gives zero or several patients, the normalized first
        /// and last names are matched instead. A single hit is offered and selected; otherwise
        /// OnPatientChanged(null, null) fills the fields from the document alone.
        /// </summary>
        private void SelectPatientFromDokument()
        {
            logger.Trace($"SelectPatientFromDokument begin ...");
            if (this.Patient == null && this.Dokument != null && this.Dokument.RezeptKopf != null)
            {
                var patienten = this.Session.Query<Patient>()
                    .Where(p => p.IsInactive == false);
                String versichertennummer = this.Dokument.RezeptKopf.Versichertennummer;
                if (!String.IsNullOrEmpty(this.Dokument.PDF417))
                {
                    versichertennummer = GetValueFromPDF417(nameof(InsuranceNo));
                }
                List<Patient> foundPatienten = new List<Patient>();
                if (!String.IsNullOrEmpty(versichertennummer) && versichertennummer.IsValidKVNR())
                {
                    foundPatienten = patienten.Where(p => p.InsuranceNo == versichertennummer).ToList();
                }
                String lastname = this.Dokument.RezeptKopf.Name;
                String firstname = this.Dokument.RezeptKopf.Vorname;
                if (!String.IsNullOrEmpty(this.Dokument.PDF417))
                {
                    lastname = GetValueFromPDF417(nameof(Lastname));
                    firstname = GetValueFromPDF417(nameof(Firstname));
                }
                // The name search replaces the number result. Example: two active patients share a
                // number and one of them has matching names, so that one is found; with no name
                // match, none is found. With an empty first or last name the number result stands.
                if (foundPatienten.Count() != 1 && !String.IsNullOrEmpty(firstname) && !String.IsNullOrEmpty(lastname))
                {
                    var normalizedFirstname = firstname.Normalize(StringComparison.OrdinalIgnoreCase);
                    var normalizedLastname = lastname.Normalize(StringComparison.OrdinalIgnoreCase);
                    foundPatienten = patienten.Where(p => p.NormalizedFirstname == normalizedFirstname && p.NormalizedLastname == normalizedLastname)
                        .ToList();
                }
                if (foundPatienten != null && foundPatienten.Count() == 1)
                {
                    var foundPatienten2 = foundPatienten.FirstOrDefault();
                    this.AddAlternativePropertyValue(nameof(Patient), foundPatienten2);
                    this.Patient = foundPatienten2;
                }
                else
                {
                    this.OnPatientChanged(null, null);
                }
            }
            logger.Trace($"SelectPatientFromDokument finished");
        }

        /// <summary>
        /// Selects an active doctor by doctor number when none is selected yet, offers the
        /// document's doctor numbers as alternatives and sets IsSigned from the document's
        /// signature result. Nothing happens when a doctor is already selected or there is no
        /// document header.
        /// </summary>
        private void TakeMedicalDoctorFromDokument()
        {
            logger.Trace($"TakeMedicalDoctorFromDokument begin ...");
            if (this.MedicalDoctor == null && this.Dokument != null && this.Dokument.RezeptKopf != null)
            {
                // anhand der Arztnummer den Arzt auswählen
                var aerzte = this.Session.Query<MedicalDoctor>()
                    .Where(d => d.IsInactive == false);
                String arztnummer = String.Empty;
                if (!String.IsNullOrEmpty(this.Dokument.PDF417))
                {
                    arztnummer = GetValueFromPDF417(nameof(MedicalDoctorNo));
                    this.AddAlternativePropertyValue(nameof(MedicalDoctorNo), arztnummer);
                }
                else
                {
                    arztnummer = this.Dokument.RezeptKopf.Arztnummer;
                }
                this.AddAlternativePropertyValue(nameof(MedicalDoctorNo), this.Dokument.RezeptKopf.Arztnummer);
                if (!String.IsNullOrEmpty(this.Dokument.RezeptKopf.Arztnummer))
                    this.MedicalDoctor = aerzte.Where(d => d.DoctorsNo == arztnummer).FirstOrDefault();
                // Anything other than Unterschrift.Gefunden counts as unsigned, which the IsSigned
                // rule then rejects.
                if (this.Dokument.Unterschrift == Unterschrift.Gefunden)
                    this.IsSigned = true;
                else
                    this.IsSigned = false;
            }
            logger.Trace($"TakeMedicalDoctorFromDokument finished");
        }

        /// <summary>
        /// Derives PayMaster from the IK of Insurance through Patient.GetPayMaster. Without an
        /// Insurance, PayMaster is cleared, and the PayMaster rule then reports it.
        /// </summary>
        private void OnInsuranceChanged()
        {
            logger.Trace($"OnInsuranceChanged begin ...");
            if (this.Insurance != null)
            {
                // The IK is copied into a local because GetPayMaster takes it by ref, so any
                // change the call makes lands in the local and not in Insurance. The caption and
                // patient flag it returns are not used.
                String payMasterKey = this.Insurance.IK;
                this.PayMaster = Patient.GetPayMaster(this.Session, ref payMasterKey, out String payMasterCaption, out Boolean isNotPayMasterPatient, true);
            }
            else
                this.PayMaster = null;
            logger.Trace($"OnInsuranceChanged finished");
        }
        #endregion persistent properties

        #region	events
        /// <summary>
        /// Sets start values: automatic HMK check on, no missing primary prescription, no parallel
        /// normal case, the default company, both remedy items and empty texts. The items are
        /// created only here, and later methods rely on both of them existing.
        /// </summary>
        protected override void Default()
        {
            base.Default();
            this.IsAutoCheckHMK = true;
            this.IsPrimaryPrescriptionMissing = false;
            this.IsParallelNormalCase = false;
            this.Company = Company.GetDefaultCompany(this.Session, true);
            this.FirstItem = new NewInvoiceCaseAssistantItem(this.Session, this);
            this.SecondaryItem = new NewInvoiceCaseAssistantItem(this.Session, this);
            this.Diagnosis = String.Empty;
            this.MedicalReasons = String.Empty;
            this.TherapyTargets = String.Empty;
        }
        #endregion	events

        #region	methods
        /// <summary>
        /// Loads the prescription XML into Dokument and fixes the document type and case type. It
        /// throws for a null argument, a missing file, a failed deserialization and any
        /// classification other than Muster_13. Dokument is assigned before the classification
        /// check, so after the not-supported exception it still holds the rejected document.
        /// </summary>
        public void LoadFromFile(System.IO.FileInfo xmlFileInfo)
        {
            ExceptionFactory.ThrowIfArgumentIsNull(xmlFileInfo, nameof(xmlFileInfo));
            ExceptionFactory.ThrowIf(!xmlFileInfo.Exists, "Die Datei '{0}' existiert nicht.", xmlFileInfo.FullName);
            this.Dokument = this.Session.DeserializeFromXml<Dokument>(xmlFileInfo.FullName);
            ExceptionFactory.ThrowIf(this.Dokument == null, "Der Import der Datei '{0}' konnte nicht durchgeführt werden.", xmlFileInfo.FullName);
            if (this.Dokument.Klassifikation == Klassifikation.Muster_13)
            {
                this.DocumentType = DocumentType.Muster13;
                this.CaseType = typeof(InsurancePrescription);
            }
            else
            {
                // ThrowNotSupportedIf is called with true, so reaching this branch always throws,
                // naming the classification's caption.
                ExceptionFactory.ThrowNotSupportedIf(true, "Das Dokument mit der Klassifikation '{0}' wird nicht unterstüzt.", this.Dokument.Klassifikation.GetEnumCaption());
            }
        }

        /// <summary>
        /// Fills the assistant from Dokument section by section: the header, the catalogue, the
        /// diagnosis and the remedy list. Sections that are null are skipped and leave the current
        /// values. It throws when Dokument is null, so LoadFromFile or another assignment of
        /// Dokument must come first.
        /// </summary>
        public void Import()
        {
            ExceptionFactory.ThrowIf(this.Dokument == null, "Das Dokument darf nicht leer sein.");

            logger.Trace($"Import begin ...");
            #region RezeptKopf
            // Muster 13 Data
            if (this.Dokument.RezeptKopf != null)
            {
                // The patient comes before the doctor. Both read the 2D code through
                // GetValueFromPDF417 and act only while their target is still unset.
                this.SelectPatientFromDokument();
                this.TakeMedicalDoctorFromDokument();

                if (!String.IsNullOrEmpty(this.Dokument.PDF417))
                {
                    // The 2D code date must be yyyyMMdd. Otherwise the form header date is used.
                    this.CreationDate = DateTime.TryParseExact(GetValueFromPDF417(nameof(CreationDate)), "yyyyMMdd", CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime pdfCreationDate) ? pdfCreationDate : this.Dokument.RezeptKopf.Datum;
                }
                else
                {
                    this.CreationDate = this.Dokument.RezeptKopf.Datum;
                }
            }
            #endregion RezeptKopf
            #region Verordnung
            // Each of the three known levels sets one flag true and the other two false, which
            // satisfies the three Required level rules. Any other level leaves the flags
            // unchanged.
            if (this.Dokument.Katalog != null)
            {
                if (this.Dokument.Katalog.Katalogstufe == Katalogstufe.Erstverordnung)
                {
                    this.IsPrimaryPrescription = true;
                    this.IsSequencePrescription = false;
                    this.IsOutOfNormalCase = false;
                }
                else if (this.Dokument.Katalog.Katalogstufe == Katalogstufe.Folgeverordnung)
                {
                    this.IsPrimaryPrescription = false;
                    this.IsSequencePrescription = true;
                    this.IsOutOfNormalCase = false;
                }
                else if (this.Dokument.Katalog.Katalogstufe == Katalogstufe.Verordnung_ausserhalb_des_Regegfalls)
                {
                    this.IsPrimaryPrescription = false;
                    this.IsSequencePrescription = false;
                    this.IsOutOfNormalCase = true;
                }
                // A therapy start of DateTime.MinValue is treated as absent and leaves
                // TherapyStart as it was.
                if (this.Dokument.Katalog.Behandlungsbeginn > DateTime.MinValue)
                {
                    this.TherapyStart = this.Dokument.Katalog.Behandlungsbeginn;
                }
                // Values other than Ja or Nein leave the flag unchanged, so a new assistant keeps
                // null and the Required rule asks for a value. The home-visit flag below works the
                // same way.
                if (this.Dokument.Katalog.Therapiebericht == Therapiebericht.Ja)
                {
                    this.IsMDReportNecessary = true;
                }
                else if (this.Dokument.Katalog.Therapiebericht == Therapiebericht.Nein)
                {
                    this.IsMDReportNecessary = false;
                }
                if (this.Dokument.Katalog.Hausbesuch == Hausbesuch.Ja)
                {
                    this.IsHomeVisit = true;
                }
                else if (this.Dokument.Katalog.Hausbesuch == Hausbesuch.Nein)
                {
                    this.IsHomeVisit = false;
                }
                this.IsGroupTherapy = this.Dokument.Katalog.Gruppentherapie;
            }
            #endregion Verordnung
            #region Diagnose
            if (this.Dokument.Diagnose != null)
            {
                // The indication key is upper-cased before the lookup by UserKey. No match sets
                // Indication to null, which the Indication rule reports.
                if (!String.IsNullOrEmpty(this.Dokument.Diagnose.Indikationsschluessel))
                {
                    var indicationUserKey = this.Dokument.Diagnose.Indikationsschluessel.ToUpper();
                    var indication = this.Session.Query<Indication>().Where(i => i.UserKey == indicationUserKey).FirstOrDefault();
                    this.Indication = indication;
                }
                if (!String.IsNullOrEmpty(this.Dokument.Diagnose.Diagnosetext))
                {
                    // Semicolons and equals signs in the diagnosis text are replaced by spaces.
                    this.Diagnosis = this.Dokument.Diagnose.Diagnosetext.ReplaceAll(new String[] { ";", "=" }, new string[] { " ", " " }, StringComparison.OrdinalIgnoreCase);
                }
                if (!String.IsNullOrEmpty(this.Dokument.Diagnose.Therapieziele))
                {
                    this.TherapyTargets = this.Dokument.Diagnose.Therapieziele;
                }
                if (!String.IsNullOrEmpty(this.Dokument.Diagnose.Begruendung))
                {
                    this.MedicalReasons = this.Dokument.Diagnose.Begruendung;
                }
                // A code whose fourth character is numeric gets a dot after its first three
                // characters, and the whole code is then upper-cased. Traced: 'm5412' has '1' at
                // index 3, so it becomes 'm54' + '.' + '12' and then 'M54.12'. A code of three
                // characters or fewer is only upper-cased.
                if (!String.IsNullOrEmpty(this.Dokument.Diagnose.ICD_10_Code))
                {
                    String icdCode = this.Dokument.Diagnose.ICD_10_Code;

                    if (icdCode.Length > 3 && icdCode.Substring(3, 1).IsNumeric())
                        icdCode = $"{ icdCode.Left(3) }.{ icdCode.Substring(3) }";

                    this.ICDCode = icdCode.ToUpper();
                }
                if (!String.IsNullOrEmpty(this.Dokument.Diagnose.ICD_10_Code_02))
                {
                    // The second code is formatted the same way as the first.
                    String icdCode = this.Dokument.Diagnose.ICD_10_Code_02;
                    if (icdCode.Length > 3 && icdCode.Substring(3, 1).IsNumeric())
                        icdCode = $"{ icdCode.Left(3) }.{ icdCode.Substring(3) }";

                    this.ICDCode2 = icdCode.ToUpper();
                }
            }
            #endregion Diagnose
            #region Heilmittelliste
            // Only rows numbered 1 and 2 are read, taking the first entry with that row number. A
            // missing quantity becomes 0, and a missing row leaves its item as it was.
            if (this.Dokument.Heilmittelliste != null)
            {
                if (this.Dokument.Klassifikation == Klassifikation.Muster_13 || this.Dokument.Klassifikation == Klassifikation.Muster_18)
                {
                    var heilmittel1 = this.Dokument.Heilmittelliste.Heilmittel.Where(h => h.Zeile == 1).FirstOrDefault();
                    if (heilmittel1 != null)
                    {
                        this.FirstItem.Quantity = heilmittel1.Menge.HasValue ? heilmittel1.Menge.Value : 0;
                        this.FirstItem.Caption = heilmittel1.Behandlung;

                        this.FirstItem.Frequency = heilmittel1.Frequenz;
                    }
                    var heilmittel2 = this.Dokument.Heilmittelliste.Heilmittel.Where(h => h.Zeile == 2).FirstOrDefault();
                    if (heilmittel2 != null)
                    {
                        this.SecondaryItem.Quantity = heilmittel2.Menge.HasValue ? heilmittel2.Menge.Value : 0;
                        this.SecondaryItem.Caption = heilmittel2.Behandlung;
                        this.SecondaryItem.Frequency = heilmittel2.Frequenz;
                    }
                }
            }
            #endregion Heilmittelliste
            logger.Trace($"Import finished");
        }

        /// <summary>
        /// Runs the assistant's own validation, then the first item's. The second item is validated
        /// only when it has a caption, so an empty second row is allowed.
        /// </summary>
        public override void ValidateLegacy()
        {
            base.ValidateLegacy();
            this.FirstItem.Validate();
            if (!String.IsNullOrEmpty(this.SecondaryItem.Caption))
                this.SecondaryItem.Validate();
        }

        /// <summary>
        /// Creates a doctor from the entered doctor and institution numbers, opens it through
        /// pfcDIObject.ShowEdit under the given window, and then selects it. The record is
        /// committed before the external object opens it by UOID. If the doctor comes back without
        /// a UserKey, the record is deleted and the lookup runs with an empty key.
        /// </summary>
        public void AddNewDoctor(IntPtr parentWindowHandle)
        {
            String uoid = String.Empty;
            using (UnitOfWork uow = new UnitOfWork(this.Session.DataLayer))
            {
                MedicalDoctor doctor = new MedicalDoctor(uow);
                doctor.UserKey = this.MedicalDoctorNo;
                doctor.DoctorsNo = this.MedicalDoctorNo;
                doctor.MDInstitutionNo = this.MDInstitutionNo;
                uow.CommitChanges();
                uoid = doctor.UOID;
            }

            using (pfcAMApplication am = new pfcAMApplication())
            {
                using (pfcDIObject obj = am.GetDIObject())
                {
                    // Open and ShowEdit return false on failure, and the DI object's ErrorMessage
                    // is thrown as a TZalraviaException.
                    if (!obj.Open(uoid))
                        throw new TZalraviaException(obj.ErrorMessage);
                    if (!obj.ShowEdit("pcdDIManagement", (Int32)parentWindowHandle))
                        throw new TZalraviaException(obj.ErrorMessage);
                }
            }
            // A fresh unit of work reloads the doctor as it stands after the dialog.
            using (UnitOfWork uow = new UnitOfWork(this.Session.DataLayer))
            {
                MedicalDoctor doctor = uow.GetObjectByKey<MedicalDoctor>(uoid);
                if (doctor != null && String.IsNullOrEmpty(doctor.UserKey))
                {
                    doctor.Delete();
                    uow.CommitChanges();
                    uoid = String.Empty;
                }
            }
            // Looking the doctor up through the assistant's own Session returns an object of that
            // session rather than of the disposed unit of work.
            var medicalDoctors = this.Session.Query<MedicalDoctor>().Where(d => d.UOID == uoid);
            this.MedicalDoctor = medicalDoctors.FirstOrDefault();
        }

        /// <summary>
        /// Creates the patient, or updates the selected one, and the invoice case, and commits
        /// them. The external case object then checks, calculates, saves and shows the case, and
        /// the image is attached. Any exception after the case was committed deletes the case again
        /// and rethrows.
        /// </summary>
        public void Execute()
        {
            _InvoiceCase invoiceCase = null;
            using (var uow = this.GetDataLayer<TZalraviaDataLayer>().CreateUnitOfWork())
            {
                try
                {
                    // Validation runs inside the try, so a failed validation throws before
                    // anything is created and the catch finds no case.
                    this.Validate();

                    Patient patient = null;
                    // A new patient is created only when none is selected and IsNewPatient is set.
                    // Otherwise the selected patient is reloaded in this unit of work by UOID.
                    if (this.Patient == null && this.IsNewPatient)
                    {
                        patient = new Patient(uow);
                    }
                    else
                    {
                        patient = uow.GetEntityByKey<Patient>(this.Patient?.UOID);
                    }

                    // The assistant's values overwrite the patient's master data, including the
                    // insurance number, the status and the cost-carrier IK.
                    patient.Lastname = this.Lastname;
                    patient.Firstname = this.Firstname;
                    patient.Street = this.Street;
                    patient.Zip = this.Zip;
                    patient.City = this.City;
                    patient.Birthday = this.Birthday;
                    patient.InsuranceNo = this.InsuranceNo;
                    patient.InsuranceStatus = this.InsuranceStatus;
                    // Insurance must be set here, which the Insurance rule requires.
                    patient.Insurance = this.Insurance.IK;
                    patient.Sex = this.Sex;

                    // AddCase creates a case of CaseType and DocumentType. A null result aborts
                    // with an exception naming the type.
                    invoiceCase = patient.AddCase(this.CaseType, this.DocumentType);
                    ExceptionFactory.ThrowIf(invoiceCase == null, "Es konnte kein Fall vom Typ '{0}' angelegt werden.", this.CaseType);

                    // Company and doctor are re-fetched in this unit of work by UOID, so the case
                    // references objects of its own session.
                    invoiceCase.Company = uow.GetEntityByKey<Company>(this.Company.UOID);
                    invoiceCase.CreationDate = this.CreationDate;
                    invoiceCase.MedicalDoctor = uow.GetEntityByKey<MedicalDoctor>(this.MedicalDoctor.UOID);
                    // A remedy row adds a service template only when its item resolved a price
                    // item. In that case Quantity.Value requires the quantity to be set.
                    if (this.FirstItem.PriceItem != null)
                    {
                        invoiceCase.AddLeistungsvorlage(uow.GetEntityByKey<sytevel.Core.bl.XPO.TZalravia.RS.Item>(this.FirstItem.PriceItem.UOID), this.FirstItem.Quantity.Value, this.FirstItem.Frequency);
                    }
                    if (this.SecondaryItem.PriceItem != null)
                    {
                        invoiceCase.AddLeistungsvorlage(uow.GetEntityByKey<sytevel.Core.bl.XPO.TZalravia.RS.Item>(this.SecondaryItem.PriceItem.UOID), this.SecondaryItem.Quantity.Value, this.SecondaryItem.Frequency);
                    }

                    // Verordnung Regelfall, Folgeverordnung
                    if (this.CaseType == typeof(InsurancePrescription))
                    {
                        // Maps the first true level flag, in the order primary, sequence,
                        // out-of-normal, to PrescriptionLevel. With all three false the level is
                        // not set.
                        InsurancePrescription prescription = (invoiceCase as InsurancePrescription);
                        if (this.IsPrimaryPrescription == true)
                            prescription.PrescriptionLevel = PrescriptionLevel.PrimaryPrecription;
                        else if (this.IsSequencePrescription == true)
                            prescription.PrescriptionLevel = PrescriptionLevel.SequencePrescription;
                        else if (this.IsOutOfNormalCase == true)
                            prescription.PrescriptionLevel = PrescriptionLevel.OutOfNormalCase;

                        // The price list is fetched with the current time for three date arguments
                        // and with the prescription's creation date, which the CreationDate rule
                        // ensures has a value.
                        var priceList = prescription.PriceGroup.GetPriceList(DateTime.Now, DateTime.Now, DateTime.Now, 
                            prescription.CreationDate.Value, prescription.Company, Currency.EUR, true);
                        
                        // A home visit adds the first home-visit item of the price list with the
                        // first row's quantity and frequency. If the list has no such item,
                        // nothing is added.
                        if (this.IsHomeVisit == true)
                        {
                            var homeVisitItem = priceList.Rates.Where(rate => rate.Item?.ItemType == ItemType.HomeVisit).Select(rate => rate.Item).FirstOrDefault();
                            if (homeVisitItem != null)
                                invoiceCase.AddLeistungsvorlage(homeVisitItem, this.FirstItem.Quantity.Value, this.FirstItem.Frequency);
                        }
                        // A required report adds one report item with an empty frequency, again
                        // only if the price list has one.
                        if (this.IsMDReportNecessary == true)
                        {
                            var reportItem = priceList.Rates.Where(rate => rate.Item?.ItemType == ItemType.Report).Select(rate => rate.Item).FirstOrDefault();
                            if(reportItem != null)
                            invoiceCase.AddLeistungsvorlage(reportItem, 1, String.Empty);
                        }

                        prescription.MedicalDoctorNo = this.MedicalDoctorNo;
                        prescription.MDInstitutionNo = this.MDInstitutionNo;
                        prescription.TherapyStart = this.TherapyStart;
                        prescription.IsAutoCheckHMK = true;
                        prescription.IsPrimaryPrescriptionMissing = this.IsPrimaryPrescriptionMissing;

                        // Regelfallnummer is 1 for a parallel normal case and 0 otherwise.
                        if (this.IsParallelNormalCase == true)
                            prescription.Regelfallnummer = 1;
                        else
                            prescription.Regelfallnummer = 0;
                        prescription.IsMDReportNecessary = this.IsMDReportNecessary;

                        // Indication is re-fetched in this unit of work. The combined ICD string
                        // and the diagnosis text are copied, and the diagnosis is also used as
                        // Description.
                        prescription.Indication = uow.GetEntityByKey<Indication>(this.Indication.UOID);
                        prescription.ICD = this.ICD;
                        prescription.Diagnosis = this.Diagnosis;

                        prescription.Description = this.Diagnosis;
                    }
                    // The case is saved and committed before the external steps, which open it by
                    // its UserKey. From here on, a failure triggers the delete in the catch.
                    invoiceCase.Save();
                    uow.CommitChanges();

                    #region Verordnung prüfen
                    // Each external step aborts with the case object's ErrorMessage: open by user
                    // key, the HMK check when IsAutoCheckHMK is true, calculate, save, add the
                    // diagnosis to the history, close.
                    using (pfcAMApplication am = new pfcAMApplication())
                    {
                        using (pfcICInvoiceCase icCase = am.GetCase())
                        {
                            if (!icCase.OpenWithUserkey(invoiceCase.UserKey))
                                throw new TZalraviaException(icCase.ErrorMessage);
                            if (this.IsAutoCheckHMK == true)
                            {
                                if (!icCase.CheckHMK())
                                    throw new TZalraviaException(icCase.ErrorMessage);
                            }
                            if (!icCase.Calculate())
                                throw new TZalraviaException(icCase.ErrorMessage);
                            if (!icCase.Save())
                                throw new TZalraviaException(icCase.ErrorMessage);
                            if (!icCase.AddDiagnosisToHistoryEntry(this.Diagnosis))
                                throw new TZalraviaException(icCase.ErrorMessage);
                            if (!icCase.Close())
                                throw new TZalraviaException(icCase.ErrorMessage);
                        }
                        logger.Trace($"add Image to InvoiceCase '{this.ImageFile}' ...");
                        // The image is attached in a separate unit of work on the session's data
                        // layer, which reloads the case by Identity and commits on its own.
                        using (var uow2 = new UnitOfWork(this.Session.DataLayer))
                        {
                            var invoiceCaseUow = uow2.GetObjectByKey<_InvoiceCase>(invoiceCase.Identity);
                            invoiceCaseUow.AddImage(this.ImageFile);
                            uow2.CommitChanges();
                        }
                        // The case is opened a second time only to display it.
                        using (pfcICInvoiceCase icCase = am.GetCase())
                        {
                            if (!icCase.OpenWithUserkey(invoiceCase.UserKey))
                                throw new TZalraviaException(icCase.ErrorMessage);
                            if (!icCase.Show())
                                throw new TZalraviaException(icCase.ErrorMessage);
                        }
                    }
                    #endregion
                }
                catch (Exception)
                {
                    // Only a case the unit of work no longer treats as new, that is one already
                    // committed, is deleted and committed. An uncommitted case is dropped along
                    // with the unit of work. The original exception is then rethrown.
                    if (invoiceCase != null && !uow.IsNewObject(invoiceCase))
                    {
                        invoiceCase.Delete();
                        uow.CommitChanges();
                    }
                    throw;
                }
            }
        }
        #endregion	methods

        /// <summary>
        /// The caption is 'Verordnung' followed by the document type's caption and, when a creation
        /// date exists, 'vom' with that date as day.month.four-digit year.
        /// </summary>
        protected override String GetCaption() => this.CreationDate.HasValue ? $"Verordnung { this.DocumentType.GetEnumCaption() } vom { this.CreationDate.Value.ToString("dd.MM.yyyy") }" : $"Verordnung { this.DocumentType.GetEnumCaption() }";

        #region logger
        /// <summary>
        /// One static NLog logger serves the class for its Trace and Debug messages.
        /// </summary>
        private static readonly Logger logger = LogManager.GetCurrentClassLogger();
        #endregion logger
    }
}
