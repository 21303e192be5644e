/*
 * Collects the data of one new remedy prescription (Muster 13 under the 2020 rules) in an unsaved
 * form object and turns it into a stored invoice case. Data comes from three places: a
 * prescription XML file that LoadFromFile reads and Import spreads over the fields, a parameter
 * object given to Create, and the user. The change hooks keep derived fields, offered alternative
 * values and the four remedy items in step. BuildMetadata declares the rules that Execute checks
 * before it writes patient and case in one unit of work and hands the case to the external case
 * editor.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using DevExpress.Xpo;
using sytevel.Common.Core.Exceptions;
using sytevel.Common.Core.Extensions;
using sytevel.Common.Core.Validation;
using sytevel.Common.Core.Xpo;
using sytevel.Common.Core.Xpo.Attributes;
using sytevel.Common.Core.Xpo.DataAnnotations;
using sytevel.Common.Core.Xpo.DataAnnotations.MetadataBuilders;
using sytevel.Common.Core.Xpo.Extensions;
using sytevel.Common.Daten.Abrechnungsfaelle.Import;
using sytevel.Common.Daten.Abrechnungsfaelle.Import.Enumerations;
using sytevel.Common.Extensions;
using sytevel.Common.SYREVAN.Contexts;
using sytevel.Core.bl.Interop.TZalravia;
using sytevel.Core.bl.XPO.TZalravia.Database;
using sytevel.Core.bl.XPO.TZalravia.DB;
using sytevel.Core.bl.XPO.TZalravia.DI;
using sytevel.Core.bl.XPO.TZalravia.DI.Enumerations;
using sytevel.Core.bl.XPO.TZalravia.HM;
using sytevel.Core.bl.XPO.TZalravia.IC;
using sytevel.Core.bl.XPO.TZalravia.IC.Enumerations;
using sytevel.Core.bl.XPO.TZalravia.RS;
using sytevel.Core.bl.XPO.TZalravia.RS.Enumerations;
using sytevel.Core.bl.XPO.TZalravia.Scheduler.Model;
using sytevel.HMR2020.GraphQL.Client;
using sytevel.HMR2020.GraphQL.Client.Abstractions;
using sytevel.Model.Data.Abstractions.HMR;
using sytevel.Model.Data.Abstractions.HMR.Enumerations;
using sytevel.Model.Data.Abstractions.Kartei.Enumerations;
using sytevel.Service.SYREVAN.Abrechnungsfaelle;
using sytevel.Service.SYREVAN.Abstractions;
using sytevel.Service.SYREVAN.Extensions;
using DocumentType = sytevel.Core.bl.XPO.TZalravia.IC.Enumerations.DocumentType;
using Group = sytevel.Core.bl.XPO.TZalravia.RS.Group;

namespace sytevel.Common.Daten.Abrechnungsfaelle
{
    /// <summary>
    /// Implementing IHeilmittelverordnung and ISupportICD lets the remedy-rule and ICD helpers run
    /// on the unsaved form, reading the explicit interface members near the end of the class.
    /// </summary>
    [NonPersistent]
    public class NewInvoiceCaseAssistant2020 : NonPersistentEntity, IHeilmittelverordnung, ISupportICD, IEntity
    {

        private static readonly NLog.Logger _logger = NLog.LogManager.GetCurrentClassLogger();

        #region Metadata

        /// <summary>
        /// Registers the validation rules. Each 'when' predicate below returns false exactly in the
        /// case its message describes and true otherwise. Several predicates read other properties,
        /// so a rule's result can change without its own property changing; the ValidationGroup
        /// attributes on the properties name those related fields.
        /// </summary>
        public static void BuildMetadata(XPMetadataBuilder<NewInvoiceCaseAssistant2020> builder)
        {
            builder.Property(x => x.Lastname)
                .Required(message: (p, x) => "Bitte geben Sie einen Nachnamen an.");

            builder.Property(x => x.Firstname)
                .Required(message: (p, x) => "Bitte geben Sie einen Vornamen an.");

            builder.Property(x => x.Birthday)
                .Required(message: (p, x) => "Bitte geben Sie ein Geburtsdatum an.");

            builder.Property(x => x.Insurance)
                .Required(message: (p, x) => "Bitte geben Sie eine Kostenträgerkennung an.");

            builder.Property(x => x.InsuranceNo)
                .Required(
                    message: (p, x) => "Bitte geben Sie eine Versichertennummer oder die Daten für das Ersatzverfahren an.",
                    when: (p, x) => {

                        // Returns true when a number is entered, or when it is empty but every
                        // field of the substitute procedure (both names, street, zip, city and
                        // birthday) is filled. An empty number with an empty city returns false.
                        if (string.IsNullOrEmpty(x.InsuranceNo) && !string.IsNullOrEmpty(x.Lastname) && !string.IsNullOrEmpty(x.Firstname) && !string.IsNullOrEmpty(x.Street) && !string.IsNullOrEmpty(x.Zip) && !string.IsNullOrEmpty(x.City) && x.Birthday.HasValue)
                        {
                            return true;
                        }

                        if (!string.IsNullOrEmpty(x.InsuranceNo))
                        {
                            return true;
                        }

                        return false;
                    });

            builder.Property(x => x.IsHomeVisit)
                .Required(message: (p, x) => "Bitte geben Sie an ob ein Hausbesuch erforderlich ist.");

            builder.Property(x => x.IsMDReportNecessary)
                .Required(message: (p, x) => "Bitte geben Sie an ob ein Therapiebericht erforderlich ist.");

            builder.Property(x => x.MedicalDoctorNo)
                .Required(
                    message: (p, x) => "Bitte geben Sie eine Arztnummer an.");

            builder.Property(x => x.MDInstitutionNo)
                .Required(
                    message: (p, x) => "Bitte geben Sie eine Betriebsstättennummer an.");

            builder.Property(x => x.Heilmittel1)
                .Required(message: (p, x) => "Bitte geben Sie mindestens ein Heilmittel an.");

            builder.Property(x => x.MedicalDoctor)
                .Required(message: (p, x) => "Bitte wählen Sie einen Arzt aus.");

            builder.Property(x => x.PayMaster)
                .Required(message: (p, x) => "Bitte wählen Sie einen Kostenträger aus.");

            builder.Property(x => x.DiagnosegruppeEntity)
                .Required(message: (p, x) => "Bitte wählen Sie eine Diagnosegruppe aus.");

            builder.Property(x => x.IsDringlicherBehandlungsbedarf)
                .Required(message: (p, x) => "Bitte geben Sie an ob ein Dringlicher Behandlungsbedarf erforderlich ist.");

            builder.Property(x => x.ICDCode)
                .Required(message: (p, x) => "Bitte geben Sie einen ICD-10 Code an.");

            builder.Property(x => x.CreationDate)
                .Required(message: (p, x) => "Bitte geben Sie das Aussstellungsdatum an.");

            builder.Property(x => x.Therapiefrequenz)
                .Required(message: (p, x) => "Bitte geben Sie eine Therapiefrequenz an.");

            builder.Property(x => x.HasLeitsymptomatikFlagA)
                .Required(
                    message: (p, x) => "Bitte wählen Sie mindestens eine Leitsymptomatik aus.",
                    when: (p, x) =>
                    {
                        // The same any-of-four check is repeated on each flag, so whichever flag
                        // is inspected reports the missing choice; all four fail together while
                        // every flag is null or false.
                        if (x.HasLeitsymptomatikFlagA == true || x.HasLeitsymptomatikFlagB == true || x.HasLeitsymptomatikFlagC == true || x.HasLeitsymptomatikFlagX == true)
                        {
                            return true;
                        }

                        return false;
                    });

            builder.Property(x => x.HasLeitsymptomatikFlagB)
                .Required(
                    message: (p, x) => "Bitte wählen Sie mindestens eine Leitsymptomatik aus.",
                when: (p, x) =>
                {
                    if (x.HasLeitsymptomatikFlagA == true || x.HasLeitsymptomatikFlagB == true || x.HasLeitsymptomatikFlagC == true || x.HasLeitsymptomatikFlagX == true)
                    {
                        return true;
                    }

                    return false;
                });

            builder.Property(x => x.HasLeitsymptomatikFlagC)
                .Required(
                    message: (p, x) => "Bitte wählen Sie mindestens eine Leitsymptomatik aus.",
                when: (p, x) =>
                {
                    if (x.HasLeitsymptomatikFlagA == true || x.HasLeitsymptomatikFlagB == true || x.HasLeitsymptomatikFlagC == true || x.HasLeitsymptomatikFlagX == true)
                    {
                        return true;
                    }

                    return false;
                });

            builder.Property(x => x.HasLeitsymptomatikFlagX)
                .Required(
                    message: (p, x) => "Bitte wählen Sie mindestens eine Leitsymptomatik aus.",
                when: (p, x) =>
                {
                    if (x.HasLeitsymptomatikFlagA == true || x.HasLeitsymptomatikFlagB == true || x.HasLeitsymptomatikFlagC == true || x.HasLeitsymptomatikFlagX == true)
                    {
                        return true;
                    }

                    return false;
                });

            builder.Property(x => x.PatientenIndividuelleLeitsymptomatik)
                .Required(
                    message: (p, x) => "Bitte geben Sie die patientenindividuelle Leitsymptomatik an.",
                    when: (p, x) =>
                    {
                        // Fails only when flag X is set and the free text is empty; without flag X
                        // the text may stay empty.
                        if (x.HasLeitsymptomatikFlagX == true && string.IsNullOrEmpty(x.PatientenIndividuelleLeitsymptomatik))
                        {
                            return false;
                        }

                        return true;
                    });

            builder.Property(x => x.IsSigned)
                .MatchesInstanceRule(
                    message: (p, x) => "Die Unterschrift auf der Verordnung wurde nicht gefunden.",
                    rule: (p, x) => {
                        // Only true passes, so both false and null fail.
                        // TakeMedicalDoctorFromDokument sets this from the scan, so an unsigned
                        // scan blocks Execute until the user sets it.
                        if (p == true)
                        {
                            return true;
                        }

                        return false;
                    });

            builder.Property(x => x.Patient)
                .Required(
                    message: (p, x) => "Bitte wählen Sie einen Patienten aus oder klicken Sie auf die Neuanlage Schaltfläche (+).",
                    when: (p, x) =>
                    {
                        // A patient must be chosen unless IsNewPatient is set, in which case
                        // Execute creates one.
                        if (x.Patient == null && !x.IsNewPatient) {
                            return false;
                        }

                        return true;
                    });

            builder.Property(x => x.InsuranceNo)
                .MatchesInstanceRule(
                    message: (p, x) => $"Für den Patienten '{x.Patient.DisplayCaption}' existiert bereits eine gültige Versichertennummer in den Stammdaten.",
                    rule: (p, x) =>
                    {
                        // The entered number must equal the stored one, ignoring case, only when
                        // the chosen patient already holds a valid KVNR. No patient, an empty
                        // entry or an invalid stored number all pass.
                        if (x.Patient != null && !string.IsNullOrEmpty(p) && !string.IsNullOrEmpty(x.Patient.InsuranceNo) && x.Patient.InsuranceNo.IsValidKVNR())
                        {
                            return p.Equals(x.Patient.InsuranceNo, StringComparison.OrdinalIgnoreCase);
                        }

                        return true;
                    });

            builder.Property(x => x.InsuranceStatus)
                .Required(
                    message: (p, x) => "Bitte geben Sie einen Status an.",
                    when: (p, x) =>
                    {
                        // A status becomes mandatory only once a valid KVNR is entered; with an
                        // empty or invalid number the status may stay empty.
                        if (!string.IsNullOrEmpty(x.InsuranceNo) && x.InsuranceNo.IsValidKVNR() && string.IsNullOrEmpty(x.InsuranceStatus))
                        {
                            return false;
                        }

                        return true;
                    })
                .MatchesInstanceRule(
                    message: (p, x) =>
                    {
                        // The message comes from running the check in its throwing form and
                        // returning the exception text; if it does not throw, the message is
                        // empty.
                        try
                        {
                            p.IsValidVersichertenstatus(true, true);
                        }
                        catch (Exception ex)
                        {
                            return ex.Message;
                        }

                        return string.Empty;
                    },
                    rule: (p, x) => p.IsValidVersichertenstatus(checkInsuranceStatusExistence: true));

            builder.Property(x => x.Company)
                .Required(message: (p, x) => "Bitte wählen Sie den Leistungserbringer aus.");

            // A code such as M54.5 matches as a letter, two digits, a dot and further digits, with
            // optional one-character suffixes after them; a lone dash also matches. Import inserts
            // the dot, so M545 from a file reaches this rule as M54.5.
            builder.Property(x => x.ICDCode)
                .MatchesRegularExpression(
                    message: (p, x) => $"Der ICD-10-Code '{p}' ist ungültig.",
                    regex: @"([-]{1}|[A-Z]{1}\d{2}([.]{1}\d{1,3}[(R|L|B)]{0,1}[(G|V|A|Z)]{0,1}|[(R|L|B)]{0,1}[(G|V|A|Z)]{0,1}))",
                    options: RegexOptions.IgnoreCase);

            builder.Property(x => x.ICDCode2)
                .MatchesRegularExpression(
                    message: (p, x) => $"Der ICD-10-Code '{p}' ist ungültig.",
                    regex: @"([-]{1}|[A-Z]{1}\d{2}([.]{1}\d{1,3}[(R|L|B)]{0,1}[(G|V|A|Z)]{0,1}|[(R|L|B)]{0,1}[(G|V|A|Z)]{0,1}))",
                    options: RegexOptions.IgnoreCase);

            // Two letters followed by up to two letters or digits, e.g. AB or AB12.
            // OnDiagnosegruppeEntityChanged writes this value from the chosen entity.
            builder.Property(x => x.Diagnosegruppe)
                .MatchesRegularExpression(
                    message: (p, x) => $"Die Diagnosegruppe '{p}' ist ungültig.",
                    regex: @"[A-Z][A-Z][A-Z0-9]?[A-Z0-9]?",
                    options: RegexOptions.IgnoreCase);

            // A digit, a dash and a digit, e.g. 1-3; with Size(3) on the property that is also the
            // longest value.
            builder.Property(x => x.Therapiefrequenz)
                .MatchesRegularExpression(
                    message: (p, x) => $"Die Therapiefrequenz '{p}' ist ungültig.",
                    regex: @"[0-9]?-[0-9]?",
                    options: RegexOptions.IgnoreCase);

            builder.Property(x => x.CreationDate)
                .MatchesInstanceRule(
                    message: (p, x) => $"Eine Heilmittelverordnung Muster 13 (2020) kann nicht vor dem '{HMR2020Client.GueltigAb.ToShortDateString()}' ausgestellt sein.",
                    rule: (p, x) =>
                    {
                        // A null CreationDate compares false here and passes this rule, leaving it
                        // to the Required rule above; only dates before HMR2020Client.GueltigAb
                        // fail.
                        if (x.CreationDate < HMR2020Client.GueltigAb)
                        {
                            return false;
                        }

                        return true;
                    });
        }

        #endregion

        /// <summary>
        /// The parameter object exists from the start, so Execute can read its fields even when
        /// Create(NewInvoiceCaseParameter) was never called.
        /// </summary>
        public NewInvoiceCaseAssistant2020(Session session) : base(session)
        {
            Sex = Sex.None;

            NewInvoiceCaseParameter = new NewInvoiceCaseParameter();
        }

        [NonPersistent]
        [Size(10)]
        public string UserKey
        {
            get { return _userKey; }
            set { SetPropertyValue(nameof(UserKey), ref _userKey, value); }
        }

        /// <summary>
        /// Nachname
        /// </summary>
        [ValidationGroup("InsuranceNo")]
        [NonPersistent()]
        [Size(35)]
        public string Lastname
        {
            // Read by the InsuranceNo rule for the substitute procedure; OnPatientChanged fills it
            // from the patient, the barcode or the form header.
            get { return _lastname; }
            set => SetPropertyValue(nameof(Lastname), ref _lastname, value);
        }

        /// <summary>
        /// Vorname
        /// </summary>
        [ValidationGroup("InsuranceNo")]
        [NonPersistent()]
        [Size(35)]
        public string Firstname
        {
            get { return _firstname; }
            set => SetPropertyValue(nameof(Firstname), ref _firstname, value);
        }

        /// <summary>
        /// Geburtstag
        /// </summary>
        [ValidationGroup("InsuranceNo")]
        [NonPersistent()]
        public DateTime? Birthday
        {
            get { return _birthday; }
            set { SetPropertyValue(nameof(Birthday), ref _birthday, value); }
        }

        /// <summary>
        /// Straße
        /// </summary>
        [ValidationGroup("InsuranceNo")]
        [NonPersistent()]
        [Size(35)]
        public string Street
        {
            get { return _street; }
            set => SetPropertyValue(nameof(Street), ref _street, value);
        }

        /// <summary>
        /// PLZ
        /// </summary>
        [ValidationGroup("InsuranceNo")]
        [NonPersistent()]
        [Size(8)]
        public string Zip
        {
            get { return _zip; }
            set { SetPropertyValue(nameof(Zip), ref _zip, value); }
        }

        /// <summary>
        /// Ort
        /// </summary>
        [ValidationGroup("InsuranceNo")]
        [NonPersistent()]
        [Size(35)]
        public string City
        {
            get { return _city; }
            set { SetPropertyValue(nameof(City), ref _city, value); }
        }

        /// <summary>
        /// Kostenträger
        /// </summary>
        [NonPersistent()]
        [EntityContext(typeof(KostentraegerInfoContext))]
        public KostentraegerInfo Insurance
        {
            // Insurer entry from the in-memory KostentraegerInfo table, looked up by IK in
            // OnPatientChanged; OnInsuranceChanged derives PayMaster from it, and Execute stores
            // its IK on the patient, so it must be set then.
            get { return _insurance; }
            set => SetForeignEntityPropertyValue(nameof(Insurance), ref _insurance, value);
        }

        /// <summary>
        /// Versicherten Nr.
        /// </summary>
        [ValidationGroup("InsuranceStatus")]
        [NonPersistent()]
        [Size(20)]
        public string InsuranceNo
        {
            get { return _insuranceNo; }
            set => SetPropertyValue(nameof(InsuranceNo), ref _insuranceNo, value);
        }

        /// <summary>
        /// Versicherten Status
        /// </summary>
        [NonPersistent()]
        [Size(5)]
        public string InsuranceStatus
        {
            get { return _insuranceStatus; }
            set => SetPropertyValue(nameof(InsuranceStatus), ref _insuranceStatus, value);
        }

        /// <summary>
        /// Ist DPSC-Fall
        /// </summary>
        [NonPersistent()]
        public bool? IsDPSCCase
        {
            get { return _isDPSCCase; }
            set { SetPropertyValue(nameof(IsDPSCCase), ref _isDPSCCase, value); }
        }

        /// <summary>
        /// Type of case that Execute asks the patient to add. Default and LoadFromFile set
        /// InsurancePrescription2020, and only for that type does Execute copy the prescription
        /// fields.
        /// </summary>
        [NonPersistent()]
        public Type CaseType
        {
            get { return _caseType; }
            set { SetPropertyValue(nameof(CaseType), ref _caseType, value); }
        }

        /// <summary>
        /// Passed to AddCase together with CaseType and shown in GetCaption.
        /// </summary>
        [NonPersistent()]
        public DocumentType DocumentType
        {
            get { return _documentType; }
            set { SetPropertyValue(nameof(DocumentType), ref _documentType, value); }
        }


        /// <summary>
        /// Issue date. Import takes it from the barcode or the form header, and Execute stores it
        /// on the case and uses it to choose the price list.
        /// </summary>
        [NonPersistent()]
        public DateTime? CreationDate
        {
            get { return _creationDate; }
            set => SetPropertyValue(nameof(CreationDate), ref _creationDate, value);
        }

        /// <summary>
        /// Stays null until answered; Import sets it only for Ja or Nein, and Execute adds a
        /// home-visit service only when it is true.
        /// </summary>
        [NonPersistent()]
        public bool? IsHomeVisit
        {
            get { return _isHomeVisit; }
            set { SetPropertyValue(nameof(IsHomeVisit), ref _isHomeVisit, value); }
        }

        /// <summary>
        /// Default starts it at false; Import overrides it when the file says Ja or Nein, and
        /// Execute adds a report service only when it is true.
        /// </summary>
        [NonPersistent()]
        public bool? IsMDReportNecessary
        {
            get { return _isMDReportNecessary; }
            set { SetPropertyValue(nameof(IsMDReportNecessary), ref _isMDReportNecessary, value); }
        }

        /// <summary>
        /// Free diagnosis text. ICDLookup fills it only while empty, Import replaces ';' and '='
        /// with spaces, and Execute writes it to the case description and to the editor's history
        /// entry.
        /// </summary>
        [NonPersistent()]
        [Size(SizeAttribute.Unlimited)]
        public string Diagnosis
        {
            get { return _diagnosis; }
            set { SetPropertyValue(nameof(Diagnosis), ref _diagnosis, value); }
        }

        /// <summary>
        /// OnMedicalDoctorChanged fills it from the chosen doctor, and AddNewDoctor uses it as both
        /// UserKey and DoctorsNo of a new doctor record.
        /// </summary>
        [NonPersistent()]
        [Size(9)]
        public string MedicalDoctorNo
        {
            get { return _medicalDoctorNo; }
            set { SetPropertyValue(nameof(MedicalDoctorNo), ref _medicalDoctorNo, value); }
        }

        [NonPersistent()]
        [Size(9)]
        public string MDInstitutionNo
        {
            get { return _mdInstitutionNo; }
            set { SetPropertyValue(nameof(MDInstitutionNo), ref _mdInstitutionNo, value); }
        }

        [NonPersistent()]
        public bool? IsAutoCheckHMK
        {
            get { return _isAutoCheckHMK; }
            set { SetPropertyValue(nameof(IsAutoCheckHMK), ref _isAutoCheckHMK, value); }
        }


        [NonPersistent()]
        [Size(12)]
        public string ICDCode
        {
            get { return _icdCode; }
            set => SetPropertyValue(nameof(ICDCode), ref _icdCode, value);
        }

        /// <summary>
        /// Zweiter ICD-10 Code
        /// </summary>
        [NonPersistent()]
        [Size(12)]
        public string ICDCode2
        {
            get { return _icdCode2; }
            set => SetPropertyValue(nameof(ICDCode2), ref _icdCode2, value);
        }

        /// <summary>
        /// Joins both codes with a comma: "M54.5" and "G43.1" give "M54.5,G43.1"; with only the
        /// second code set the result is ",G43.1", which GetICDCodes still splits into one code.
        /// </summary>
        [NonPersistent()]
        public string ICD
        {
            get
            {
                string icd = string.Empty;

                if (!string.IsNullOrEmpty(ICDCode))
                {
                    icd += $"{ICDCode}";
                }

                if (!string.IsNullOrEmpty(ICDCode2))
                {
                    icd += $",{ICDCode2}";
                }

                return icd;
            }
        }

        [NonPersistent()]
        [Size(SizeAttribute.Unlimited)]
        public string TherapyTargets
        {
            get { return _therapyTargets; }
            set { SetPropertyValue(nameof(TherapyTargets), ref _therapyTargets, value); }
        }

        /// <summary>
        /// Written by TakeMedicalDoctorFromDokument from the scan's signature result; the rule in
        /// BuildMetadata fails unless it is true.
        /// </summary>
        [NonPersistent()]
        public bool? IsSigned
        {
            get { return _isSigned; }
            set { SetPropertyValue(nameof(IsSigned), ref _isSigned, value); }
        }

        /// <summary>
        /// Lets Execute create a new patient when none is chosen; OnPatientChanged resets it to
        /// false as soon as a patient is picked.
        /// </summary>
        [ValidationGroup("Patient")]
        [NonPersistent()]
        public bool IsNewPatient
        {
            get { return _isNewPatient; }
            set { SetPropertyValue(nameof(IsNewPatient), ref _isNewPatient, value); }
        }

        /// <summary>
        /// Path of a scan image; Execute attaches it to the stored case after the editor's first
        /// save, and only when it is not empty.
        /// </summary>
        [NonPersistent()]
        public string ImageFile
        {
            get { return _imageFile; }
            set { SetPropertyValue(nameof(ImageFile), ref _imageFile, value); }
        }

        /// <summary>
        /// The constructor starts it at Sex.None; OnPatientChanged copies the chosen patient's
        /// value and Execute writes it back to the patient.
        /// </summary>
        [NonPersistent()]
        public Sex Sex
        {
            get { return _sex; }
            set { SetPropertyValue(nameof(Sex), ref _sex, value); }
        }

        /// <summary>
        /// Passed as the frequency with every service template that Execute adds, except the
        /// report.
        /// </summary>
        [NonPersistent()]
        [Size(3)]
        public string Therapiefrequenz
        {
            get { return _therapiefrequenz; }
            set { SetPropertyValue(nameof(Therapiefrequenz), ref _therapiefrequenz, value); }
        }

        /// <summary>
        /// Each flag names the other three as its group, matching the any-of-four rules in
        /// BuildMetadata.
        /// </summary>
        [ValidationGroup(nameof(HasLeitsymptomatikFlagB), nameof(HasLeitsymptomatikFlagC), nameof(HasLeitsymptomatikFlagX))]
        [NonPersistent()]
        public bool? HasLeitsymptomatikFlagA
        {
            get { return _hasLeitsymptomatikFlagA; }
            set { SetPropertyValue(nameof(HasLeitsymptomatikFlagA), ref _hasLeitsymptomatikFlagA, value); }
        }

        private void OnHasLeitsymptomatikFlagAChanged()
        {
            // All four flag hooks defer to UpdateLeitsymptomatikFlags, so the flags are always
            // adjusted together.
            UpdateLeitsymptomatikFlags();
        }

        [ValidationGroup(nameof(HasLeitsymptomatikFlagA), nameof(HasLeitsymptomatikFlagC), nameof(HasLeitsymptomatikFlagX))]
        [NonPersistent()]
        public bool? HasLeitsymptomatikFlagB
        {
            get { return _hasLeitsymptomatikFlagB; }
            set { SetPropertyValue(nameof(HasLeitsymptomatikFlagB), ref _hasLeitsymptomatikFlagB, value); }
        }

        private void OnHasLeitsymptomatikFlagBChanged()
        {
            UpdateLeitsymptomatikFlags();
        }

        [ValidationGroup(nameof(HasLeitsymptomatikFlagA), nameof(HasLeitsymptomatikFlagB), nameof(HasLeitsymptomatikFlagX))]
        [NonPersistent()]
        public bool? HasLeitsymptomatikFlagC
        {
            get { return _hasLeitsymptomatikFlagC; }
            set { SetPropertyValue(nameof(HasLeitsymptomatikFlagC), ref _hasLeitsymptomatikFlagC, value); }
        }

        private void OnHasLeitsymptomatikFlagCChanged()
        {
            UpdateLeitsymptomatikFlags();
        }

        [ValidationGroup(nameof(HasLeitsymptomatikFlagA), nameof(HasLeitsymptomatikFlagB), nameof(HasLeitsymptomatikFlagC), nameof(PatientenIndividuelleLeitsymptomatik))]
        [NonPersistent()]
        public bool? HasLeitsymptomatikFlagX
        {
            get { return _hasLeitsymptomatikFlagX; }
            set { SetPropertyValue(nameof(HasLeitsymptomatikFlagX), ref _hasLeitsymptomatikFlagX, value); }
        }

        private void OnHasLeitsymptomatikFlagXChanged()
        {
            UpdateLeitsymptomatikFlags();
        }

        /// <summary>
        /// Keeps the flags in one of two states: all null while nothing is chosen, or each true or
        /// false once at least one is chosen. Example: A set to true while B, C and X are null
        /// turns B, C and X into false; clearing A again leaves no true flag, so all four go back
        /// to null.
        /// </summary>
        private void UpdateLeitsymptomatikFlags()
        {
            if (!((IHeilmittelverordnung)this).GetLeitsymptomatiken().Any())
            {
                HasLeitsymptomatikFlagA = null;
                HasLeitsymptomatikFlagB = null;
                HasLeitsymptomatikFlagC = null;
                HasLeitsymptomatikFlagX = null;

                return;
            }

            if (HasLeitsymptomatikFlagA != true)
            {
                HasLeitsymptomatikFlagA = false;
            }

            if (HasLeitsymptomatikFlagB != true)
            {
                HasLeitsymptomatikFlagB = false;
            }

            if (HasLeitsymptomatikFlagC != true)
            {
                HasLeitsymptomatikFlagC = false;
            }

            if (HasLeitsymptomatikFlagX != true)
            {
                HasLeitsymptomatikFlagX = false;
            }
        }

        /// <summary>
        /// Required as text only while flag X is set; Execute copies it to the prescription.
        /// </summary>
        [NonPersistent()]
        public string PatientenIndividuelleLeitsymptomatik
        {
            get { return _patientenIndividuelleLeitsymptomatik; }
            set { SetPropertyValue(nameof(PatientenIndividuelleLeitsymptomatik), ref _patientenIndividuelleLeitsymptomatik, value); }
        }

        [NonPersistent()]
        public bool IsDringlicherBehandlungsbedarf
        {
            get { return _isDringlicherBehandlungsbedarf; }
            set { SetPropertyValue(nameof(IsDringlicherBehandlungsbedarf), ref _isDringlicherBehandlungsbedarf, value); }
        }

        /// <summary>
        /// Default starts it at Erstverordnung; Execute copies it to the prescription.
        /// </summary>
        [NonPersistent()]
        public Verordnungsart Verordnungsart
        {
            get { return _verordnungsart; }
            set { SetPropertyValue(nameof(Verordnungsart), ref _verordnungsart, value); }
        }

        /// <summary>
        /// Derived from the company in OnCompanyChanged; Execute copies it to the prescription.
        /// </summary>
        [NonPersistent()]
        public Heilmittelbereich HeilmittelBereich
        {
            get { return _heilmittelBereich; }
            set { SetPropertyValue(nameof(HeilmittelBereich), ref _heilmittelBereich, value); }
        }

        private void OnHeilmittelBereichChanged()
        {
            // Raising change events for the dependent properties makes listeners re-read the
            // diagnosis group and the four remedy items after the area changes.
            RaisePropertyChangedEvent(nameof(DiagnosegruppeEntity));
            RaisePropertyChangedEvent(nameof(Heilmittel1));
            RaisePropertyChangedEvent(nameof(Heilmittel2));
            RaisePropertyChangedEvent(nameof(Heilmittel3));
            RaisePropertyChangedEvent(nameof(ErgaenzendesHeilmittel));
        }

        [NonPersistent()]
        [EntityContext(typeof(DiagnosegruppeContext))]
        public Diagnosegruppe DiagnosegruppeEntity
        {
            get { return _diagnosegruppeEntity; }
            set => SetForeignEntityPropertyValue(nameof(DiagnosegruppeEntity), ref _diagnosegruppeEntity, value);
        }

        private void OnDiagnosegruppeEntityChanged()
        {
            // Keeps the code string equal to the entity's Kennung, and null when the entity is
            // cleared.
            Diagnosegruppe = DiagnosegruppeEntity?.Kennung;
        }

        [NonPersistent()]
        [Size(4)]
        public string Diagnosegruppe
        {
            get { return _diagnosegruppe; }
            set { SetPropertyValue(nameof(Diagnosegruppe), ref _diagnosegruppe, value); }
        }

        /// <summary>
        /// Parsed prescription file set by LoadFromFile. OnPatientChanged, the doctor lookup and
        /// Import read its header, barcode text and sections, and GetValueFromPDF417 needs it set.
        /// </summary>
        [NonPersistent()]
        public Dokument Dokument
        {
            get { return _dokument; }
            set { SetPropertyValue(nameof(Dokument), ref _dokument, value); }
        }

        /// <summary>
        /// Groups the patient with every field that OnPatientChanged rewrites and with InsuranceNo,
        /// whose rule compares against this patient.
        /// </summary>
        [ValidationGroup(nameof(Firstname), nameof(Lastname), nameof(Birthday), nameof(Street), nameof(Zip), nameof(City), nameof(Insurance), nameof(InsuranceNo), nameof(InsuranceStatus))]
        [NonPersistent()]
        [EntityContext(typeof(PatientContext))]
        public Patient Patient
        {
            get { return _patient; }
            set => SetPropertyValue(nameof(Patient), ref _patient, value);
        }

        [NonPersistent()]
        [EntityContext(typeof(CompanyContext))]
        public Company Company
        {
            get { return _company; }
            set => SetPropertyValue(nameof(Company), ref _company, value);
        }

        private void OnCompanyChanged()
        {
            // The area follows the company's supplier key; with no company or no DI preferences it
            // falls back to the default area. The remedy items are then announced as changed.
            HeilmittelBereich = Company?.GetDICompanyPreferences()?.SupplierKey.GetHeilmittelBereich() ?? default(Heilmittelbereich);

            RaisePropertyChangedEvent(nameof(Heilmittel1));
            RaisePropertyChangedEvent(nameof(Heilmittel2));
            RaisePropertyChangedEvent(nameof(Heilmittel3));
            RaisePropertyChangedEvent(nameof(ErgaenzendesHeilmittel));
        }

        [NonPersistent()]
        [EntityContext(typeof(IndicationContext))]
        public Indication Indication
        {
            get { return _indication; }
            set => SetPropertyValue(nameof(Indication), ref _indication, value);
        }

        [NonPersistent()]
        [EntityContext(typeof(MedicalDoctorContext))]
        public MedicalDoctor MedicalDoctor
        {
            get { return _medicalDoctor; }
            set => SetPropertyValue(nameof(MedicalDoctor), ref _medicalDoctor, value);
        }

        /// <summary>
        /// Derived by OnInsuranceChanged; its price group is what IHeilmittelverordnung.Preisgruppe
        /// reports to the rule checks.
        /// </summary>
        [NonPersistent()]
        [EntityContext(typeof(InsuranceContext))]
        public _NoName PayMaster
        {
            get { return _paymaster; }
            set => SetPropertyValue(nameof(PayMaster), ref _paymaster, value);
        }

        [NonPersistent()]
        public NewInvoiceCaseAssistantItem2020 Heilmittel1
        {
            // Default creates the items with this form as owner; the setters are private, so
            // Create and Import fill the existing items instead of replacing them.
            get { return _heilmittel1; }
            private set { SetPropertyValue(nameof(Heilmittel1), ref _heilmittel1, value); }
        }

        [NonPersistent()]
        public NewInvoiceCaseAssistantItem2020 Heilmittel2
        {
            get { return _heilmittel2; }
            private set { SetPropertyValue(nameof(Heilmittel2), ref _heilmittel2, value); }
        }

        [NonPersistent()]
        public NewInvoiceCaseAssistantItem2020 Heilmittel3
        {
            get { return _heilmittel3; }
            private set { SetPropertyValue(nameof(Heilmittel3), ref _heilmittel3, value); }
        }

        [NonPersistent()]
        public NewInvoiceCaseAssistantItemErgaenzend2020 ErgaenzendesHeilmittel
        {
            get { return _ergaenzendesHeilmittel; }
            private set { SetPropertyValue(nameof(ErgaenzendesHeilmittel), ref _ergaenzendesHeilmittel, value); }
        }

        [NonPersistent()]
        public NewInvoiceCaseParameter NewInvoiceCaseParameter
        {
            // Replaced by Create(NewInvoiceCaseParameter); Execute reads the planning case,
            // location, DPSC flag and window handle from it.
            get { return _newInvoiceCaseParameter; }
            private set { SetPropertyValue(nameof(NewInvoiceCaseParameter), ref _newInvoiceCaseParameter, value); }
        }

        private void OnBirthdayChanged()
        {
            // DateTime.MinValue is turned into null, so such a date counts as no birthday.
            if (Birthday.HasValue && Birthday == DateTime.MinValue)
            {
                Birthday = null;
            }
        }

        private void OnCreationDateChanged()
        {
            // DateTime.MinValue is turned into null, so such a date counts as no issue date and
            // the Required rule reports it.
            if (CreationDate == DateTime.MinValue)
            {
                CreationDate = null;
            }
        }

        private void OnPatientChanged(Patient oldValue, Patient newValue)
        {
            // Rebuilds every patient-related field and the alternative values offered beside each
            // one. Alternatives are offered in the order patient record, barcode, form header,
            // while the field value itself comes from the patient when one is chosen and otherwise
            // from the barcode or the header. SelectPatientFromDokument also calls this with null
            // for both arguments to fill the fields from the document alone.
            _logger.Trace("OnPatientChanged begin ...");

            // Clearing first keeps alternatives from an earlier patient or document from piling
            // up.
            ClearAlternativePropertyValues(nameof(Lastname));
            ClearAlternativePropertyValues(nameof(Firstname));
            ClearAlternativePropertyValues(nameof(Birthday));

            if (Patient != null)
            {
                AddAlternativePropertyValue(nameof(Lastname), Patient.Lastname);
                AddAlternativePropertyValue(nameof(Firstname), Patient.Firstname);
                AddAlternativePropertyValue(nameof(Birthday), Patient.Birthday);
            }

            if (Dokument != null)
            {
                if (!string.IsNullOrEmpty(Dokument.PDF417))
                {
                    AddAlternativePropertyValue(nameof(Lastname), GetValueFromPDF417(nameof(Lastname)));
                    AddAlternativePropertyValue(nameof(Firstname), GetValueFromPDF417(nameof(Firstname)));
                    // A barcode without a yyyyMMdd birthday (an unknown layout returns an empty
                    // string) offers none; the form header birthday follows below.
                    if (DateTime.TryParseExact(GetValueFromPDF417(nameof(Birthday)), "yyyyMMdd", CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime pdfBirthday))
                        AddAlternativePropertyValue(nameof(Birthday), pdfBirthday);
                }

                AddAlternativePropertyValue(nameof(Lastname), Dokument.RezeptKopf.Name);
                AddAlternativePropertyValue(nameof(Firstname), Dokument.RezeptKopf.Vorname);
                AddAlternativePropertyValue(nameof(Birthday), Dokument.RezeptKopf.Geburtsdatum);
            }

            if (Patient != null)
            {
                // With a patient chosen, names, birthday and sex always come from the patient
                // record, even when a document is loaded.
                Lastname = Patient.Lastname;
                Firstname = Patient.Firstname;
                Birthday = Patient.Birthday;
                Sex = Patient.Sex;

                if (Dokument == null)
                {
                    // Insurance, number, status, doctor and address are copied from the patient
                    // only when no document is loaded; with a document these fields are filled
                    // from it below and the patient's values are only offered.
                    if (!string.IsNullOrEmpty(Patient.Insurance))
                    {
                        using(XPUnitOfWork uow = this.GetDataLayer<TZalraviaDataLayer>().CreateInMemoryUnitOfWork())
                        {
                            Insurance = uow.Query<KostentraegerInfo>().FirstOrDefault(ki => ki.IK == Patient.Insurance);
                        }
                    }

                    InsuranceNo = Patient.InsuranceNo;
                    InsuranceStatus = Patient.InsuranceStatus;
                    MedicalDoctor = Patient.Doctor;
                    Street = Patient.Street;
                    Zip = Patient.Zip;
                    City = Patient.City;
                }
            }
            else if (!string.IsNullOrEmpty(Dokument?.PDF417))
            {
                // No patient but a barcode: names come from the barcode, and the birthday from the
                // barcode if it parses as yyyyMMdd, otherwise from the header.
                Lastname = GetValueFromPDF417(nameof(Lastname));
                Firstname = GetValueFromPDF417(nameof(Firstname));
                Birthday = DateTime.TryParseExact(GetValueFromPDF417(nameof(Birthday)), "yyyyMMdd", CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime pdfBirthday) ? pdfBirthday : Dokument.RezeptKopf.Geburtsdatum;
            }
            else
            {
                // Neither patient nor barcode: values come from the header, or become null when no
                // document is loaded.
                Lastname = Dokument?.RezeptKopf.Name;
                Firstname = Dokument?.RezeptKopf.Vorname;
                Birthday = Dokument?.RezeptKopf.Geburtsdatum;
            }

            // Street, zip and city follow one pattern: offer the header value, take it only if the
            // field is still empty, then offer the patient's value. Example: patient chosen,
            // document loaded, Street empty gives the header street, with the patient street as an
            // alternative.
            ClearAlternativePropertyValues(nameof(Street));
            if (Dokument != null)
            {
                AddAlternativePropertyValue(nameof(Street), Dokument.RezeptKopf.Strasse);
            }
            if (Dokument != null)
            {
                if (string.IsNullOrEmpty(Street))
                {
                    Street = Dokument.RezeptKopf.Strasse;
                }
            }
            if (Patient != null)
            {
                AddAlternativePropertyValue(nameof(Street), Patient.Street);
            }

            ClearAlternativePropertyValues(nameof(Zip));
            if (Dokument != null)
            {
                AddAlternativePropertyValue(nameof(Zip), Dokument.RezeptKopf.PLZ);
            }
            if (Dokument != null)
            {
                if (string.IsNullOrEmpty(Zip))
                {
                    Zip = Dokument.RezeptKopf.PLZ;
                }
            }
            if (Patient != null)
            {
                AddAlternativePropertyValue(nameof(Zip), Patient.Zip);
            }

            ClearAlternativePropertyValues(nameof(City));
            if (Dokument != null)
            {
                AddAlternativePropertyValue(nameof(City), Dokument.RezeptKopf.Ort);
            }
            if (Dokument != null)
            {
                if (string.IsNullOrEmpty(City))
                {
                    City = Dokument.RezeptKopf.Ort;
                }
            }
            if (Patient != null)
            {
                AddAlternativePropertyValue(nameof(City), Patient.City);
            }

            // For the insurance number the barcode value wins over the header: it is offered and
            // used first, and the header value fills the field only if it is still empty
            // afterwards.
            ClearAlternativePropertyValues(nameof(InsuranceNo));
            if (Dokument != null && !string.IsNullOrEmpty(Dokument.PDF417))
            {
                AddAlternativePropertyValue(nameof(InsuranceNo), GetValueFromPDF417(nameof(InsuranceNo)));
                if (string.IsNullOrEmpty(InsuranceNo))
                {
                    InsuranceNo = GetValueFromPDF417(nameof(InsuranceNo));
                }
            }
            if (Dokument != null)
            {
                AddAlternativePropertyValue(nameof(InsuranceNo), Dokument.RezeptKopf.Versichertennummer);
            }
            if (Dokument != null)
            {
                if (string.IsNullOrEmpty(InsuranceNo))
                {
                    InsuranceNo = Dokument.RezeptKopf.Versichertennummer;
                }
            }
            if (Patient != null)
            {
                AddAlternativePropertyValue(nameof(InsuranceNo), Patient.InsuranceNo);
            }

            // Same order as for the insurance number; on the 13-token barcode layout the status is
            // three tokens joined together.
            ClearAlternativePropertyValues(nameof(InsuranceStatus));
            if (Dokument != null && !string.IsNullOrEmpty(Dokument.PDF417))
            {
                AddAlternativePropertyValue(nameof(InsuranceStatus), GetValueFromPDF417(nameof(InsuranceStatus)));
                if (string.IsNullOrEmpty(InsuranceStatus))
                {
                    InsuranceStatus = GetValueFromPDF417(nameof(InsuranceStatus));
                }
            }
            if (Dokument != null)
            {
                AddAlternativePropertyValue(nameof(InsuranceStatus), Dokument.RezeptKopf.Status);
            }
            if (Dokument != null)
            {
                if (string.IsNullOrEmpty(InsuranceStatus))
                {
                    InsuranceStatus = Dokument.RezeptKopf.Status;
                }
            }
            if (Patient != null)
            {
                AddAlternativePropertyValue(nameof(InsuranceStatus), Patient.InsuranceStatus);
            }

            ClearAlternativePropertyValues(nameof(Insurance));
            // The insurer key starts as the header key and is replaced by the barcode key when a
            // barcode exists. Each found entry is both offered and set, so with both sources
            // present the header match, looked up second, ends up in Insurance.
            string kostentraegerKennung = Dokument?.RezeptKopf.Kostentraegerkennung;
            if (Dokument != null && !string.IsNullOrEmpty(Dokument.PDF417))
            {
                kostentraegerKennung = GetValueFromPDF417(nameof(Insurance));
                // KostentraegerInfo is read through a short-lived in-memory unit of work, disposed
                // right after the lookup.
                using (XPUnitOfWork uow = this.GetDataLayer<TZalraviaDataLayer>().CreateInMemoryUnitOfWork())
                {
                    var kostentraegerInfo = uow.Query<KostentraegerInfo>().FirstOrDefault(ki => ki.IK == kostentraegerKennung);
                    AddAlternativePropertyValue(nameof(Insurance), kostentraegerInfo);
                    if (kostentraegerInfo != null)
                    {
                        Insurance = kostentraegerInfo;
                    }
                }
            }
            if (Dokument != null && !string.IsNullOrEmpty(kostentraegerKennung))
            {
                kostentraegerKennung = Dokument.RezeptKopf.Kostentraegerkennung;
                using (XPUnitOfWork uow = this.GetDataLayer<TZalraviaDataLayer>().CreateInMemoryUnitOfWork())
                {
                    var kostentraegerInfo = uow.Query<KostentraegerInfo>().FirstOrDefault(ki => ki.IK == kostentraegerKennung);
                    AddAlternativePropertyValue(nameof(Insurance), kostentraegerInfo);
                    if (kostentraegerInfo != null)
                    {
                        Insurance = kostentraegerInfo;
                    }
                }
            }

            if (Patient != null)
            {
                // The patient's own insurer is only offered as an alternative here; the field was
                // already set from it above when no document is loaded.
                if (!string.IsNullOrEmpty(Patient.Insurance))
                {
                    using (XPUnitOfWork uow = this.GetDataLayer<TZalraviaDataLayer>().CreateInMemoryUnitOfWork())
                    {
                        var kostentraegerInfo = uow.Query<KostentraegerInfo>().FirstOrDefault(ki => ki.IK == Patient.Insurance);
                        if (kostentraegerInfo != null)
                        {
                            AddAlternativePropertyValue(nameof(Insurance), kostentraegerInfo);
                        }
                    }
                }
            }

            if (newValue != null)
            {
                // Picking a patient ends the new-patient mode; clearing the patient leaves the
                // flag as it was.
                IsNewPatient = false;
            }

            // Listeners re-read InsuranceNo, whose rule depends on the patient that just changed.
            RaisePropertyChanged(nameof(InsuranceNo));

            _logger.Trace("OnPatientChanged finished ...");
        }

        private void OnMedicalDoctorChanged(MedicalDoctor oldValue, MedicalDoctor newValue)
        {
            _logger.Trace("OnMedicalDoctorChanged begin ...");

            // Clearing a chosen doctor falls back to the doctor named in the document; choosing a
            // doctor takes his numbers and offers the barcode and header numbers as alternatives.
            if (oldValue != null && newValue == null)
            {
                TakeMedicalDoctorFromDokument();
            }
            else if (newValue != null)
            {
                ClearAlternativePropertyValues(nameof(MDInstitutionNo));
                ClearAlternativePropertyValues(nameof(MedicalDoctorNo));

                // The doctor record's own numbers always replace the field values and are offered
                // first.
                MDInstitutionNo = MedicalDoctor.MDInstitutionNo;
                AddAlternativePropertyValue(nameof(MDInstitutionNo), MDInstitutionNo);
                if (Dokument != null && !string.IsNullOrEmpty(Dokument.PDF417))
                {
                    AddAlternativePropertyValue(nameof(MDInstitutionNo), GetValueFromPDF417(nameof(MDInstitutionNo)));
                }
                if (Dokument != null && !string.IsNullOrEmpty(Dokument.RezeptKopf.Betriebsstaettennummer))
                {
                    AddAlternativePropertyValue(nameof(MDInstitutionNo), Dokument.RezeptKopf.Betriebsstaettennummer);
                }

                MedicalDoctorNo = MedicalDoctor.DoctorsNo;
                AddAlternativePropertyValue(nameof(MedicalDoctorNo), MedicalDoctorNo);
                if (Dokument != null && !string.IsNullOrEmpty(Dokument.PDF417))
                {
                    AddAlternativePropertyValue(nameof(MedicalDoctorNo), GetValueFromPDF417(nameof(MedicalDoctorNo)));
                }
                if (Dokument != null && !string.IsNullOrEmpty(Dokument.RezeptKopf.Arztnummer))
                {
                    AddAlternativePropertyValue(nameof(MedicalDoctorNo), Dokument.RezeptKopf.Arztnummer);
                }
            }

            _logger.Trace("OnMedicalDoctorChanged finished");
        }

        /// <summary>
        /// Returns the token for a field from the space-separated barcode text, or an empty string.
        /// Dokument must be set. Two layouts are known: with 13 or more tokens, token 2 is the last
        /// name, 3 the first name, 4 the birthday, 5 the insurer key, 6 the number, 7 to 9 the
        /// status, 10 the institution number, 11 the doctor number and 12 the date; with exactly 11
        /// tokens the status is token 7 alone and the rest shift down by two.
        /// </summary>
        private string GetValueFromPDF417(string propertyName)
        {
            string value = string.Empty;

            if (!string.IsNullOrEmpty(Dokument.PDF417))
            {
                // RemoveEmptyEntries lets runs of several spaces count as one separator.
                var elements = Dokument.PDF417.Split(new[] { " " }, StringSplitOptions.RemoveEmptyEntries);

                _logger.Debug("PDF417 Length: '{0}', Values: '{1}'", elements.Length, Dokument.PDF417);

                if (elements.Length >= 13)
                {
                    if (propertyName == nameof(Lastname) && elements.Length >= 3)
                    {
                        value = elements[2];
                    }
                    else if (propertyName == nameof(Firstname) && elements.Length >= 4)
                    {
                        value = elements[3];
                    }
                    else if (propertyName == nameof(Birthday) && elements.Length >= 5)
                    {
                        value = elements[4];
                    }
                    else if (propertyName == nameof(Insurance) && elements.Length >= 6)
                    {
                        value = elements[5];
                    }
                    else if (propertyName == nameof(InsuranceNo) && elements.Length >= 7)
                    {
                        value = elements[6];
                    }
                    else if (propertyName == nameof(InsuranceStatus) && elements.Length >= 10)
                    {
                        // The three status tokens are joined without separator, e.g. "1", "0" and
                        // "1" give "101".
                        value = $"{elements[7]}{elements[8]}{elements[9]}";
                    }
                    else if (propertyName == nameof(MDInstitutionNo) && elements.Length >= 11)
                    {
                        value = elements[10];
                    }
                    else if (propertyName == nameof(MedicalDoctorNo) && elements.Length >= 12)
                    {
                        value = elements[11];
                    }
                    else if (propertyName == nameof(CreationDate) && elements.Length >= 13)
                    {
                        value = elements[12];
                    }
                }
                else if (elements.Length == 11)
                {
                    // Eleven-token layout: a single status token, so the institution number,
                    // doctor number and date sit at 8, 9 and 10.
                    if (propertyName == nameof(Lastname) && elements.Length >= 3)
                    {
                        value = elements[2];
                    }
                    else if (propertyName == nameof(Firstname) && elements.Length >= 4)
                    {
                        value = elements[3];
                    }
                    else if (propertyName == nameof(Birthday) && elements.Length >= 5)
                    {
                        value = elements[4];
                    }
                    else if (propertyName == nameof(Insurance) && elements.Length >= 6)
                    {
                        value = elements[5];
                    }
                    else if (propertyName == nameof(InsuranceNo) && elements.Length >= 7)
                    {
                        value = elements[6];
                    }
                    else if (propertyName == nameof(InsuranceStatus) && elements.Length >= 8)
                    {
                        value = elements[7];
                    }
                    else if (propertyName == nameof(MDInstitutionNo) && elements.Length >= 9)
                    {
                        value = elements[8];
                    }
                    else if (propertyName == nameof(MedicalDoctorNo) && elements.Length >= 10)
                    {
                        value = elements[9];
                    }
                    else if (propertyName == nameof(CreationDate) && elements.Length >= 11)
                    {
                        value = elements[10];
                    }
                }
            }

            // Any other token count, such as 12, and any unknown property name give an empty
            // string.
            return value;
        }

        private void SelectPatientFromDokument()
        {
            // Tries to pick an existing patient for the loaded document; runs only while no
            // patient is chosen and a header exists.
            if (Dokument == null) return;

            _logger.Trace("SelectPatientFromDokument begin ...");

            if (Patient == null && Dokument != null && Dokument.RezeptKopf != null)
            {
                // Only active patients are candidates.
                var query = new XPQuery<Patient>(Session).Where(p => p.IsInactive == false);
                string insuranceNo = Dokument.RezeptKopf.Versichertennummer;
                // The barcode number replaces the header number whenever a barcode exists, even
                // when the barcode yields an empty string.
                if (!string.IsNullOrEmpty(Dokument.PDF417))
                {
                    insuranceNo = GetValueFromPDF417(nameof(InsuranceNo));
                }

                var patients = new List<Patient>();
                // Searching by number only with a valid KVNR keeps malformed numbers from matching
                // stray records.
                if (!string.IsNullOrEmpty(insuranceNo) && insuranceNo.IsValidKVNR())
                {
                    patients = query.Where(p => p.InsuranceNo == insuranceNo).ToList();
                }

                string lastname = Dokument.RezeptKopf.Name;
                string firstname = Dokument.RezeptKopf.Vorname;
                if (!string.IsNullOrEmpty(Dokument.PDF417))
                {
                    lastname = GetValueFromPDF417(nameof(Lastname));
                    firstname = GetValueFromPDF417(nameof(Firstname));
                }

                // A number search with zero or several hits falls back to the normalized first and
                // last name, replacing the earlier result. Example: no number hit, one name hit
                // selects that patient.
                if (patients.Count() != 1 && !string.IsNullOrEmpty(firstname) && !string.IsNullOrEmpty(lastname))
                {
                    var normalizedFirstname = firstname.Normalize(StringComparison.OrdinalIgnoreCase);
                    var normalizedLastname = lastname.Normalize(StringComparison.OrdinalIgnoreCase);
                    patients = query.Where(p => p.NormalizedFirstname == normalizedFirstname && p.NormalizedLastname == normalizedLastname).ToList();
                }

                // Only a single unambiguous match is selected; two or more hits leave the choice
                // to the user.
                if (patients != null && patients.Count() == 1)
                {
                    var patient = patients.FirstOrDefault();
                    AddAlternativePropertyValue(nameof(Patient), patient);
                    Patient = patient;
                }
                else
                {
                    // Without a match the fields are filled from the document alone.
                    OnPatientChanged(null, null);
                }
            }

            _logger.Trace("SelectPatientFromDokument finished");
        }

        private void TakeMedicalDoctorFromDokument()
        {
            // Looks up the prescribing doctor and the signature flag from the document; runs only
            // while no doctor is chosen and a header exists.
            if (Dokument == null) return;

            _logger.Trace("TakeMedicalDoctorFromDokument begin ...");

            if (MedicalDoctor == null && Dokument != null && Dokument.RezeptKopf != null)
            {
                var query = new XPQuery<MedicalDoctor>(Session).Where(d => d.IsInactive == false);
                string arztnummer = string.Empty;
                // The barcode doctor number, when present, is used for the search and offered;
                // otherwise the header number is used.
                if (Dokument != null && !string.IsNullOrEmpty(Dokument.PDF417))
                {
                    arztnummer = GetValueFromPDF417(nameof(MedicalDoctorNo));
                    AddAlternativePropertyValue(nameof(MedicalDoctorNo), arztnummer);
                }
                else
                {
                    arztnummer = Dokument.RezeptKopf.Arztnummer;
                }


                if (Dokument != null)
                {
                    AddAlternativePropertyValue(nameof(MedicalDoctorNo), Dokument.RezeptKopf.Arztnummer);
                }
                // The search runs only when the header carries a doctor number, though it searches
                // with the barcode number when one exists; only active doctors match.
                if (Dokument != null && !string.IsNullOrEmpty(Dokument.RezeptKopf.Arztnummer))
                {
                    MedicalDoctor = query.Where(d => d.DoctorsNo == arztnummer).FirstOrDefault();
                }

                // Any result other than Unterschrift.Gefunden counts as unsigned.
                if (Dokument.Unterschrift == Unterschrift.Gefunden)
                {
                    IsSigned = true;
                }
                else
                {
                    IsSigned = false;
                }

            }

            _logger.Trace("TakeMedicalDoctorFromDokument finished");
        }

        private void OnInsuranceChanged()
        {
            _logger.Trace("OnInsuranceChanged begin ...");

            // The pay master is resolved from the insurer's IK; only the returned pay master is
            // kept. Clearing the insurer clears the pay master.
            if (Insurance != null)
            {
                string insuranceKey = Insurance.IK;
                PayMaster = Patient.GetPayMaster(Session, ref insuranceKey, out string insuranceText, out bool newKeyForLegacy, keepKeyForLegacy: true);
            }
            else
            {
                PayMaster = null;
            }

            _logger.Trace("OnInsuranceChanged finished");
        }

        private void OnPayMasterChanged()
        {
            // The price group behind the remedy items comes from the pay master, so the items are
            // announced as changed.
            RaisePropertyChangedEvent(nameof(Heilmittel1));
            RaisePropertyChangedEvent(nameof(Heilmittel2));
            RaisePropertyChangedEvent(nameof(Heilmittel3));
            RaisePropertyChangedEvent(nameof(ErgaenzendesHeilmittel));
        }

        protected override void Default()
        {
            // Start values of a new form: a 2020 insurance prescription, a first prescription,
            // automatic HMK check on, no report.
            base.Default();

            CaseType = typeof(InsurancePrescription2020);
            DocumentType = DocumentType.Muster13_2020;

            HeilmittelBereich = default(Heilmittelbereich);
            Verordnungsart = Verordnungsart.Erstverordnung;
            IsAutoCheckHMK = true;

            // The default company also sets HeilmittelBereich through OnCompanyChanged, so the
            // area assigned just above is only a fallback.
            Company = Company.GetDefaultCompany(Session, true);
            Heilmittel1 = new NewInvoiceCaseAssistantItem2020(Session, this);
            Heilmittel2 = new NewInvoiceCaseAssistantItem2020(Session, this);
            Heilmittel3 = new NewInvoiceCaseAssistantItem2020(Session, this);
            ErgaenzendesHeilmittel = new NewInvoiceCaseAssistantItemErgaenzend2020(Session, this);

            IsMDReportNecessary = false;
            Diagnosis = string.Empty;
            TherapyTargets = string.Empty;
        }

        public void LoadFromFile(FileInfo xmlFileInfo)
        {
            // Reads the prescription XML into Dokument; Import spreads its content over the fields
            // afterwards. Throws for a missing file or an empty result.
            ExceptionFactory.ThrowIfArgumentIsNull(xmlFileInfo, nameof(xmlFileInfo));
            ExceptionFactory.ThrowIf(!xmlFileInfo.Exists, $"Die Datei '{xmlFileInfo.FullName}' existiert nicht.");

            Dokument = Session.DeserializeFromXml<Dokument>(xmlFileInfo.FullName);

            ExceptionFactory.ThrowIf(Dokument == null, $"Der Import der Datei '{xmlFileInfo.FullName}' konnte nicht durchgeführt werden.");

            // Only Muster 13 is accepted; any other classification throws, leaving the parsed
            // document in Dokument.
            if (Dokument.Klassifikation == Klassifikation.Muster_13)
            {
                DocumentType = DocumentType.Muster13_2020;
                CaseType = typeof(InsurancePrescription2020);
            }
            else
            {
                ExceptionFactory.ThrowNotSupportedIf(true, $"Das Dokument mit der Klassifikation '{Dokument.Klassifikation.GetEnumCaption()}' wird nicht unterstüzt.");
            }
        }

        public void Create(string uoid)
        {
            // Sets the patient only for a string in UOID form; anything else leaves the form
            // unchanged.
            if (!string.IsNullOrEmpty(uoid) && uoid.IsUOID())
            {
                Patient = Session.GetEntityByKey<Patient>(uoid);
            }
        }

        public void Create(NewInvoiceCaseParameter newInvoiceCaseParameter)
        {
            // Empty ids leave patient and company at their current values.
            if (!string.IsNullOrEmpty(newInvoiceCaseParameter.PatientId))
            {
                Patient = Session.GetEntityByKey<Patient>(newInvoiceCaseParameter.PatientId);
            }

            if (!string.IsNullOrEmpty(newInvoiceCaseParameter.CompanyId))
            {
                Company = Session.GetEntityByKey<Company>(newInvoiceCaseParameter.CompanyId);
            }

            _logger.Trace("Patient: '{0}', Company: '{1}'", Patient, Company);

            NewInvoiceCaseParameter = newInvoiceCaseParameter;
            
            // Planning positions can only be taken over when a patient is set, because the
            // planning case is searched among that patient's free cases; a missing case throws.
            if (newInvoiceCaseParameter.UsePlanungspositionen && !string.IsNullOrEmpty(newInvoiceCaseParameter.PlanungsfallId))
            {
                _logger.Trace("UsePlanungspositionen: '{0}', PlanungsfallId: '{1}'", newInvoiceCaseParameter.UsePlanungspositionen, newInvoiceCaseParameter.PlanungsfallId);

                var planungsfall = Patient.FreeSchedulingCases.Where(e => e.Identity == newInvoiceCaseParameter.PlanungsfallId).FirstOrDefault();
                ExceptionFactory.ThrowIfEntityIsNull<SchedulingCase>(planungsfall, $"Der Planungfall mit der Identität '{newInvoiceCaseParameter.PlanungsfallId}' existiert nicht.");

                // Every position of the same patient code counts except those with filter D, read
                // through the planning case's own session.
                var planungspositionen = ((XPBaseObject)planungsfall).Session.Query<Scheduling>().Where(i => i.PatientCode == planungsfall.PatientCode && i.Filter != "D").ToList();
                foreach (var planungsposition in planungspositionen)
                {
                    int quantity = 0;
                    int anzahlGeplant = 0;

                    if (planungsposition.Quantity.HasValue)
                    {
                        quantity = planungsposition.Quantity.Value;
                    }

                    if (planungsposition.AnzahlGeplant.HasValue)
                    {
                        anzahlGeplant = planungsposition.AnzahlGeplant.Value;
                    }

                    // The larger of ordered and planned quantity is used, with null counted as 0.
                    // Example: Quantity 6 and AnzahlGeplant 10 give 10; both null gives 0 and the
                    // position is skipped.
                    quantity = Math.Max(quantity, anzahlGeplant);

                    _logger.Trace("Planungsposition: '{0}', Anzahl: '{1}'", planungsposition.ServiceUserKey, quantity);

                    if (quantity > 0)
                    {
                        string leistungUserKey = planungsposition.ServiceUserKey;
                        var leistung = Session.Query<Item>().FirstOrDefault(i => i.UserKey == leistungUserKey);
                        if (leistung != null)
                        {
                            // Prior items fill the first empty slot of Heilmittel1 to Heilmittel3,
                            // and an Additional item fills ErgaenzendesHeilmittel if it is free. A
                            // fourth prior item or a second additional item is dropped, as is an
                            // unknown service key.
                            if (Heilmittel1.PriceItem == null && leistung.ItemType == ItemType.Prior)
                            {
                                Heilmittel1.PriceItem = leistung;
                                Heilmittel1.Quantity = quantity;

                                _logger.Trace("Heilmittel 1 von Planungsposition: '{0}', Anzahl: '{1}', Leistung: '{2}'", planungsposition.ServiceUserKey, quantity, Heilmittel1.PriceItem?.UserKey);
                            }
                            else if (Heilmittel2.PriceItem == null && leistung.ItemType == ItemType.Prior)
                            {
                                Heilmittel2.PriceItem = leistung;
                                Heilmittel2.Quantity = quantity;

                                _logger.Trace("Heilmittel 2 von Planungsposition: '{0}', Anzahl: '{1}', Leistung: '{2}'", planungsposition.ServiceUserKey, quantity, Heilmittel2.PriceItem?.UserKey);
                            }
                            else if (Heilmittel3.PriceItem == null && leistung.ItemType == ItemType.Prior)
                            {
                                Heilmittel3.PriceItem = leistung;
                                Heilmittel3.Quantity = quantity;

                                _logger.Trace("Heilmittel 2 von Planungsposition: '{0}', Anzahl: '{1}', Leistung: '{2}'", planungsposition.ServiceUserKey, quantity, Heilmittel3.PriceItem?.UserKey);
                            }
                            else if (ErgaenzendesHeilmittel.PriceItem == null && leistung.ItemType == ItemType.Additional)
                            {
                                ErgaenzendesHeilmittel.PriceItem = leistung;
                                ErgaenzendesHeilmittel.Quantity = quantity;

                                _logger.Trace("Ergänzendes Heilmittel von Planungsposition: '{0}', Anzahl: '{1}', Leistung: '{2}'", planungsposition.ServiceUserKey, quantity, ErgaenzendesHeilmittel.PriceItem?.UserKey);
                            }
                        }
                    }
                }
            }
        }

        public void Import()
        {
            // Spreads the loaded document over the form; Dokument must be set, normally by
            // LoadFromFile.
            ExceptionFactory.ThrowIf(Dokument == null, $"Das Dokument darf nicht leer sein.");

            _logger.Trace("Import begin ...");

            if (Dokument.RezeptKopf != null)
            {
                // Patient first, then doctor: the patient lookup and the doctor lookup both read
                // the same header and barcode.
                SelectPatientFromDokument();

                TakeMedicalDoctorFromDokument();

                if (!string.IsNullOrEmpty(Dokument.PDF417))
                {
                    // Without a parseable yyyyMMdd date at the expected position the form header
                    // date is used.
                    CreationDate = DateTime.TryParseExact(GetValueFromPDF417(nameof(CreationDate)), "yyyyMMdd", CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime pdfCreationDate) ? pdfCreationDate : Dokument.RezeptKopf.Datum;
                }
                else
                {
                    CreationDate = Dokument.RezeptKopf.Datum;
                }
            }

            if (Dokument.Katalog != null)
            {
                // Values other than Ja or Nein leave the current setting untouched.
                if (Dokument.Katalog.Therapiebericht == Therapiebericht.Ja)
                {
                    IsMDReportNecessary = true;
                }
                else if (Dokument.Katalog.Therapiebericht == Therapiebericht.Nein)
                {
                    IsMDReportNecessary = false;
                }

                if (Dokument.Katalog.Hausbesuch == Hausbesuch.Ja)
                {
                    IsHomeVisit = true;
                }
                else if (Dokument.Katalog.Hausbesuch == Hausbesuch.Nein)
                {
                    IsHomeVisit = false;
                }
            }

            if (Dokument.Diagnose != null)
            {
                if (!string.IsNullOrEmpty(Dokument.Diagnose.Indikationsschluessel))
                {
                    // The indication key is matched upper-cased against the user keys.
                    string indicationUserKey = Dokument.Diagnose.Indikationsschluessel.ToUpper();
                    var indication = new XPQuery<Indication>(Session).FirstOrDefault(i => i.UserKey == indicationUserKey);
                    Indication = indication;
                }
                if (!string.IsNullOrEmpty(Dokument.Diagnose.Diagnosetext))
                {
                    Diagnosis = Dokument.Diagnose.Diagnosetext.ReplaceAll(new string[] { ";", "=" }, new string[] { " ", " " }, StringComparison.OrdinalIgnoreCase);
                }

                if (!string.IsNullOrEmpty(Dokument.Diagnose.Therapieziele))
                {
                    TherapyTargets = Dokument.Diagnose.Therapieziele;
                }

                if (!string.IsNullOrEmpty(Dokument.Diagnose.ICD_10_Code))
                {
                    string icd = Dokument.Diagnose.ICD_10_Code;
                    // A dot is put after the third character when the fourth is a digit: "M545"
                    // becomes "M54.5". "M54.5" keeps its form since its fourth character is the
                    // dot, and a three-character code is left as is.
                    if (icd.Length > 3 && icd.Substring(3,1).IsNumeric())
                    {
                        icd = $"{icd.Left(3)}.{icd.Substring(3)}";
                    }
                    ICDCode = icd.ToUpper();
                }

                if (!string.IsNullOrEmpty(Dokument.Diagnose.ICD_10_Code_02))
                {
                    string icd = Dokument.Diagnose.ICD_10_Code_02;
                    if (icd.Length > 3 && icd.Substring(3, 1).IsNumeric())
                    {
                        icd = $"{icd.Left(3)}.{icd.Substring(3)}";
                    }
                    ICDCode2 = icd.ToUpper();
                }
            }

            if (Dokument.Heilmittelliste != null)
            {
                // Only rows 1 and 2 are taken, into Heilmittel1 and Heilmittel2 as caption and
                // quantity, with a missing amount counted as 0; Heilmittel3 and the supplementary
                // item are not filled from the file.
                if (Dokument.Klassifikation == Klassifikation.Muster_13 || Dokument.Klassifikation == Klassifikation.Muster_18)
                {
                    var heilmittel = Dokument.Heilmittelliste.Heilmittel.Where(h => h.Zeile == 1).FirstOrDefault();
                    if (heilmittel != null)
                    {
                        Heilmittel1.Quantity = heilmittel.Menge.HasValue ? heilmittel.Menge.Value : 0;
                        Heilmittel1.Caption = heilmittel.Behandlung;
                    }

                    heilmittel = Dokument.Heilmittelliste.Heilmittel.Where(h => h.Zeile == 2).FirstOrDefault();
                    if (heilmittel != null)
                    {
                        Heilmittel2.Quantity = heilmittel.Menge.HasValue ? heilmittel.Menge.Value : 0;
                        Heilmittel2.Caption = heilmittel.Behandlung;
                    }
                }
            }

            _logger.Trace("Import finished");
        }

        public override void ValidateLegacy()
        {
            base.ValidateLegacy();

            // The first item is always checked; the second only when it has a caption.
            Heilmittel1.Validate();
            if (!string.IsNullOrEmpty(Heilmittel2.Caption))
            {
                Heilmittel2.Validate();
            }
        }

        /// <summary>
        /// Creates a doctor record from the entered numbers, lets the user edit it in the external
        /// editor and then selects it. The record is committed in its own unit of work first, so
        /// the editor can open it by UOID.
        /// </summary>
        public void AddNewDoctor(IntPtr parentWindowHandle)
        {
            string uoid = string.Empty;

            using (UnitOfWork uow = new UnitOfWork(Session.DataLayer))
            {
                var medicalDoctor = new MedicalDoctor(uow);
                medicalDoctor.UserKey = MedicalDoctorNo;
                medicalDoctor.DoctorsNo = MedicalDoctorNo;
                medicalDoctor.MDInstitutionNo = MDInstitutionNo;

                uow.CommitChanges();

                uoid = medicalDoctor.UOID;
            }

            using (var app = new pfcAMApplication())
            {
                using (var pfcDI = app.GetDIObject())
                {
                    // Failures of the external editor are raised as TZalraviaException with its
                    // error text.
                    if (!pfcDI.Open(uoid))
                        throw new TZalraviaException(pfcDI.ErrorMessage);

                    if (!pfcDI.ShowEdit("pcdDIManagement", (int)parentWindowHandle))
                        throw new TZalraviaException(pfcDI.ErrorMessage);
                }
            }

            using (UnitOfWork uow = new UnitOfWork(Session.DataLayer))
            {
                var medicalDoctor = uow.GetObjectByKey<MedicalDoctor>(uoid);
                // A record whose UserKey is empty after editing is deleted again and the key is
                // cleared, so the final lookup runs with an empty key.
                if (medicalDoctor != null && string.IsNullOrEmpty(medicalDoctor.UserKey))
                {
                    medicalDoctor.Delete();
                    uow.CommitChanges();

                    uoid = string.Empty;
                }
            }

            // The result is read again through the form's session so MedicalDoctor belongs to it.
            var query = new XPQuery<MedicalDoctor>(Session).Where(d => d.UOID == uoid);
            MedicalDoctor = query.FirstOrDefault();
        }

        public void ICDLookup()
        {
            // Fills the diagnosis text from the ICD codes only while it is empty, so a typed text
            // is never overwritten.
            if (string.IsNullOrEmpty(Diagnosis))
            {
                string diagnoseName = this.GetDiagnoseByICD10();
                Diagnosis = diagnoseName;
            }
        }

        public void Execute()
        {
            // Writes patient and case in one unit of work, then runs the external editor to
            // calculate and save the case, attaches the image and shows the case. The case
            // reference sits outside the try so the catch can remove a case that was already
            // committed.
            _InvoiceCase invoiceCase = null;
            using (var uow = this.GetDataLayer<TZalraviaDataLayer>().CreateUnitOfWork())
            {
                try
                {
                    // Validation comes first; a failing rule aborts before anything is written.
                    Validate();

                    // Patient
                    Patient patient = null;
                    // A new patient is created only when none is chosen and IsNewPatient is set;
                    // otherwise the chosen patient is reloaded into this unit of work.
                    if (Patient == null && IsNewPatient)
                    {
                        patient = new Patient(uow);
                    }
                    else
                    {
                        patient = uow.GetEntityByKey<Patient>(Patient?.UOID);
                    }

                    // Update Patient
                    patient.Lastname = Lastname;
                    // The form values overwrite the patient's master data, including empty ones.
                    patient.Firstname = Firstname;
                    patient.Street = Street;
                    patient.Zip = Zip;
                    patient.City = City;
                    patient.Birthday = Birthday;
                    patient.InsuranceNo = InsuranceNo;
                    patient.InsuranceStatus = InsuranceStatus;
                    patient.Insurance = Insurance.IK;
                    patient.Sex = Sex;

                    // AddCase must return a case of CaseType; a null result throws.
                    invoiceCase = patient.AddCase(CaseType, DocumentType);
                    ExceptionFactory.ThrowIf(invoiceCase == null, $"Es konnte kein Fall vom Typ '{CaseType}' angelegt werden.");

                    if (NewInvoiceCaseParameter?.IsDPSCCase ?? false)
                    {
                        invoiceCase.IsDPSCCase = true;
                    }

                    // Company and doctor are reloaded by UOID into this unit of work before being
                    // assigned; both must be set.
                    invoiceCase.Company = uow.GetEntityByKey<Company>(Company.UOID);
                    invoiceCase.CreationDate = CreationDate;
                    invoiceCase.MedicalDoctor = uow.GetEntityByKey<MedicalDoctor>(MedicalDoctor.UOID);

                    if (!string.IsNullOrEmpty(NewInvoiceCaseParameter.PlanungsfallId))
                    {
                        invoiceCase.FreeAppointment = NewInvoiceCaseParameter.PlanungsfallId;
                    }

                    if (!string.IsNullOrEmpty(NewInvoiceCaseParameter.StandordId))
                    {
                        invoiceCase.Location = uow.GetEntityByKey<Location>(NewInvoiceCaseParameter.StandordId);
                    }

                    // Save Services
                    if (Heilmittel1.PriceItem != null)
                    {
                        // Every item with a price item needs a quantity, since Quantity.Value is
                        // read; each becomes a service template with the form's frequency.
                        invoiceCase.AddLeistungsvorlage(uow.GetEntityByKey<Item>(Heilmittel1.PriceItem.UOID), Heilmittel1.Quantity.Value, this.Therapiefrequenz, 1, 1, 0);
                    }

                    if (Heilmittel2.PriceItem != null)
                    {
                        invoiceCase.AddLeistungsvorlage(uow.GetEntityByKey<Item>(Heilmittel2.PriceItem.UOID), Heilmittel2.Quantity.Value, this.Therapiefrequenz, 1, 1, 0);
                    }

                    if (Heilmittel3.PriceItem != null)
                    {
                        invoiceCase.AddLeistungsvorlage(uow.GetEntityByKey<Item>(Heilmittel3.PriceItem.UOID), Heilmittel3.Quantity.Value, this.Therapiefrequenz, 1, 1, 0);
                    }

                    if (ErgaenzendesHeilmittel.PriceItem != null)
                    {
                        invoiceCase.AddLeistungsvorlage(uow.GetEntityByKey<Item>(ErgaenzendesHeilmittel.PriceItem.UOID), ErgaenzendesHeilmittel.Quantity.Value, this.Therapiefrequenz, 1, 1, 0);
                    }

                    if (CaseType == typeof(InsurancePrescription2020))
                    {
                        var prescription = invoiceCase as InsurancePrescription2020;

                        // Home visit, Report
                        var priceGroup = prescription.PriceGroup;
                        // The price list is chosen for the case's pay group, company and issue
                        // date in euros, with the current time for the other dates.
                        var priceList = priceGroup.GetPriceList(DateTime.Now, DateTime.Now, DateTime.Now, prescription.CreationDate.Value, prescription.Company, Currency.EUR);

                        if (this.IsHomeVisit == true)
                        {
                            var homeVisit = priceList.Rates.Where(rate => rate.Item?.ItemType == ItemType.HomeVisit).Select(rate => rate.Item).FirstOrDefault();
                            if (homeVisit != null)
                            {
                                // The home visit is billed as often as the first remedy.
                                invoiceCase.AddLeistungsvorlage(homeVisit, this.Heilmittel1.Quantity.Value, this.Therapiefrequenz, 1, 1, 0);
                            }
                        }

                        if (this.IsMDReportNecessary == true)
                        {
                            var report = priceList.Rates.Where(rate => rate.Item?.ItemType == ItemType.Report).Select(rate => rate.Item).FirstOrDefault();
                            if (report != null)
                            {
                                // The report is added once and without frequency.
                                invoiceCase.AddLeistungsvorlage(report, 1, string.Empty, 1, 1, 0);
                            }
                        }

                        prescription.MedicalDoctorNo = this.MedicalDoctorNo;
                        prescription.MDInstitutionNo = this.MDInstitutionNo;
                        prescription.IsAutoCheckHMK = true;

                        prescription.IsMDReportNecessary = IsMDReportNecessary;
                        prescription.Diagnosegruppe = Diagnosegruppe;
                        prescription.ICD = ICD;
                        prescription.Diagnosis = Diagnosis;
                        prescription.Description = prescription.Diagnosis;
                        prescription.PatientenIndividuelleLeitsymptomatik = PatientenIndividuelleLeitsymptomatik;
                        prescription.HasLeitsymptomatikFlagA = HasLeitsymptomatikFlagA.GetValueOrDefault();
                        prescription.HasLeitsymptomatikFlagB = HasLeitsymptomatikFlagB.GetValueOrDefault();
                        prescription.HasLeitsymptomatikFlagC = HasLeitsymptomatikFlagC.GetValueOrDefault();
                        prescription.HasLeitsymptomatikFlagX = HasLeitsymptomatikFlagX.GetValueOrDefault();
                        prescription.Therapiefrequenz = Therapiefrequenz;
                        prescription.HeilmittelBereich = HeilmittelBereich;
                        prescription.Verordnungsart = Verordnungsart;
                        prescription.IsDringlicherBehandlungsbedarf = IsDringlicherBehandlungsbedarf;
                    }

                    // The commit must happen before the editor opens the case by its user key.
                    uow.CommitChanges();

                    // Start MedicTool
                    using (var app = new pfcAMApplication())
                    {
                        using (var editCase = app.GetCase())
                        {
                            // Each editor step must succeed; the first failure throws with the
                            // editor's message.
                            if (!editCase.OpenWithUserkey(invoiceCase.UserKey))
                            {
                                throw new TZalraviaException(editCase.ErrorMessage);
                            }

                            if (!editCase.Calculate())
                            {
                                throw new TZalraviaException(editCase.ErrorMessage);
                            }

                            if (!editCase.Save())
                            {
                                throw new TZalraviaException(editCase.ErrorMessage);
                            }

                            if (!editCase.AddDiagnosisToHistoryEntry(Diagnosis))
                            {
                                throw new TZalraviaException(editCase.ErrorMessage);
                            }

                            if (!editCase.Close())
                            {
                                throw new TZalraviaException(editCase.ErrorMessage);
                            }
                        }

                        // Add Image
                        if (!string.IsNullOrEmpty(ImageFile))
                        {
                            _logger.Trace("add Image to InvoiceCase '{0}' ...", ImageFile);

                            // The image is attached in a separate unit of work after the editor
                            // has saved the case.
                            using (UnitOfWork savingImageUow = new UnitOfWork(Session.DataLayer))
                            {
                                savingImageUow.GetObjectByKey<_InvoiceCase>(invoiceCase.Identity).AddImage(ImageFile);
                                savingImageUow.CommitChanges();
                            }
                        }

                        // The case is opened again and shown under the window handle from the
                        // parameter.
                        using (var editCase = app.GetCase())
                        {
                            if (!editCase.OpenWithUserkey(invoiceCase.UserKey))
                            {
                                throw new TZalraviaException(editCase.ErrorMessage);
                            }

                            if (!editCase.ShowWithHandle(this.NewInvoiceCaseParameter.WindowHandle))
                            {
                                throw new TZalraviaException(editCase.ErrorMessage);
                            }
                        }
                    }
                }
                catch (Exception)
                {
                    // Before the commit the case is still new and disappears with the unit of
                    // work; after the commit a failing editor step deletes it again. Changes to
                    // the patient stay committed in both cases.
                    if (invoiceCase != null && !uow.IsNewObject(invoiceCase))
                    {
                        invoiceCase.Delete();
                        uow.CommitChanges();
                    }

                    throw;
                }
            }
        }

        protected override string GetCaption()
        {
            if (this.CreationDate.HasValue)
            {
                return $"Verordnung {DocumentType.GetEnumCaption()} vom {this.CreationDate.Value.ToString("dd.MM.yyyy")}";
            }
            else
            {
                return $"Verordnung {DocumentType.GetEnumCaption()}";
            }
        }

        #region IInsurancePrescription Members

        /// <summary>
        /// The price group for the rule checks follows the pay master, null while none is set.
        /// </summary>
        Group IHeilmittelverordnung.Preisgruppe => PayMaster?.PriceGroup;

        Company IHeilmittelverordnung.Betrieb => Company;

        /// <summary>
        /// Fields the form does not record are reported as empty, null, none or zero.
        /// </summary>
        string IHeilmittelverordnung.Belegnummer => string.Empty;

        string IHeilmittelverordnung.Fallnummer => string.Empty;

        string IHeilmittelverordnung.PatientId => Patient?.UOID;

        DateTime? IHeilmittelverordnung.Datum => CreationDate;

        DateTime? IHeilmittelverordnung.Geburtsdatum => Birthday;

        string IHeilmittelverordnung.Arztnnummer => MedicalDoctorNo;

        string IHeilmittelverordnung.Genehmigungsnummer => string.Empty;

        DateTime? IHeilmittelverordnung.Genehmigungsdatum => null;

        InsurancePermissionType IHeilmittelverordnung.Genehmigungsart => InsurancePermissionType.None;

        CareSpecifics IHeilmittelverordnung.Verordnungsbesonderheit => CareSpecifics.None;

        int IHeilmittelverordnung.Regelfallnummer => 0;

        string IHeilmittelverordnung.Therapiefrequenz => this.Therapiefrequenz;

        TZalraviaDataLayer ISupportICD.GetDataLayer()
        {
            // Always the default data layer of the current database.
            return CurrentDatabase.GetDefaultDataLayer<TZalraviaDataLayer>();
        }

        IEnumerable<IHeilmittelverordnungPosition> IHeilmittelverordnung.GetHeilmittelverordnungPositionen()
        {
            // Only items with a price item are listed, in the order Heilmittel1, 2, 3,
            // supplementary.
            List<IHeilmittelverordnungPosition> positionen = new List<IHeilmittelverordnungPosition>();

            if (this.Heilmittel1.PriceItem != null)
            {
                positionen.Add(this.Heilmittel1);
            }

            if (this.Heilmittel2.PriceItem != null)
            {
                positionen.Add(this.Heilmittel2);
            }

            if (this.Heilmittel3.PriceItem != null)
            {
                positionen.Add(this.Heilmittel3);
            }

            if (this.ErgaenzendesHeilmittel.PriceItem != null)
            {
                positionen.Add(this.ErgaenzendesHeilmittel);
            }

            return positionen;

        }

        #region ISupportICD Members

        public IEnumerable<string> GetICDCodes()
        {
            // RemoveEmptyEntries drops the empty part of ",G43.1" when only the second code is
            // set.
            return ICD.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
        }

        #endregion

        IEnumerable<Leitsymptomatik> IHeilmittelverordnung.GetLeitsymptomatiken()
        {
            // Only flags that are true are listed, in the order a, b, c, x; an empty list makes
            // UpdateLeitsymptomatikFlags reset all flags to null.
            List<Leitsymptomatik> leitsymptomatiken = new List<Leitsymptomatik>();
            if (HasLeitsymptomatikFlagA == true)
            {
                leitsymptomatiken.Add(Leitsymptomatik.a);
            }

            if (HasLeitsymptomatikFlagB == true)
            {
                leitsymptomatiken.Add(Leitsymptomatik.b);
            }

            if (HasLeitsymptomatikFlagC == true)
            {
                leitsymptomatiken.Add(Leitsymptomatik.c);
            }

            if (HasLeitsymptomatikFlagX == true)
            {
                leitsymptomatiken.Add(Leitsymptomatik.x);
            }

            return leitsymptomatiken;
        }

        /// <summary>
        /// Sends the prescription to the remedy-rule service. Messages of level Fehler, the
        /// warnings and the protocol are cached for the Get methods. The cache is null before the
        /// first call.
        /// </summary>
        public async Task<bool> CheckHMR2020Async()
        {
            _logger.Debug("CheckHMR2020: use GraphQL Service");

            IPruefergebnis pruefErgebnis = await this.PruefeVerordnungByHMR2020ClientAsync();
            // Error texts and warning texts each become one string with one message per line;
            // messages of other levels appear in neither.
            this._meldungen = string.Join(Environment.NewLine, pruefErgebnis.Meldungen.Where(m => m.Meldungsstufe == Common.Enumerations.Meldungsstufe.Fehler).Select(m => m.Text));
            this._warnungen = string.Join(Environment.NewLine, pruefErgebnis.Meldungen.Where(m => m.Meldungsstufe == Common.Enumerations.Meldungsstufe.Warnung).Select(m => m.Text));
            this._protokoll = string.Join(Environment.NewLine, pruefErgebnis.Protokoll);

            // The result is the service's validity flag, whatever messages it returned.
            if (pruefErgebnis.IsGueltig)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        public async Task<bool> IsLangfristigerHeilmittelbedarfAsync()
        {
            // Delegates to the remedy-rule client extension for this form.
            return await this.IsLangfristigerHeilmittelbedarfByHMR2020ClientAsync();
        }

        /// <summary>
        /// Written only by CheckHMR2020Async and read by the three Get methods.
        /// </summary>
        private string _meldungen;
        private string _warnungen;
        private string _protokoll;

        public string GetMeldungen()
        {
            return _meldungen;
        }

        public string GetWarnungen()
        {
            return _warnungen;
        }

        public string GetProtokoll()
        {
            return _protokoll;
        }

        #endregion

        /// <summary>
        /// IEntity.Identity is passed through to the base class.
        /// </summary>
        string IEntity.Identity => base.Identity;

        /// <summary>
        /// Backing fields of the properties above, always written through SetPropertyValue or
        /// SetForeignEntityPropertyValue.
        /// </summary>
        private string _userKey;
        private string _lastname;
        private string _firstname;
        private DateTime? _birthday;
        private string _street;
        private string _zip;
        private string _city;
        private KostentraegerInfo _insurance;
        private string _insuranceNo;
        private string _insuranceStatus;
        private bool? _isDPSCCase;
        private Type _caseType;
        private DocumentType _documentType;
        private DateTime? _creationDate;
        private bool? _isHomeVisit;
        private bool? _isMDReportNecessary;
        private string _diagnosis;
        private string _medicalDoctorNo;
        private string _mdInstitutionNo;
        private bool? _isAutoCheckHMK;
        private string _icdCode;
        private string _icdCode2;
        private string _therapyTargets;        
        private bool? _isSigned;
        private bool _isNewPatient;
        private string _imageFile;
        private Sex _sex;
        private string _therapiefrequenz;
        private bool? _hasLeitsymptomatikFlagA;
        private bool? _hasLeitsymptomatikFlagB;
        private bool? _hasLeitsymptomatikFlagC;
        private bool? _hasLeitsymptomatikFlagX;
        private string _patientenIndividuelleLeitsymptomatik;
        private bool _isDringlicherBehandlungsbedarf;
        private Verordnungsart _verordnungsart;
        private Heilmittelbereich _heilmittelBereich;
        private Diagnosegruppe _diagnosegruppeEntity;
        private string _diagnosegruppe;
        private Dokument _dokument;
        private Patient _patient;
        private Company _company;
        private Indication _indication;
        private MedicalDoctor _medicalDoctor;
        private _NoName _paymaster;
        private NewInvoiceCaseAssistantItem2020 _heilmittel1;
        private NewInvoiceCaseAssistantItem2020 _heilmittel2;
        private NewInvoiceCaseAssistantItem2020 _heilmittel3;
        private NewInvoiceCaseAssistantItemErgaenzend2020 _ergaenzendesHeilmittel;
        private NewInvoiceCaseParameter _newInvoiceCaseParameter;
    }
}
