/*
 * An abstract persistent XPO business object for prescription cases billed to a health insurer,
 * layered on _Prescription. It stores insurer, patient, doctor and copayment data in properties
 * whose setters go through SetPropertyValue, so every change reaches OnPropertyChanged. That
 * override keeps MedicalDoctorNo and MDInstitutionNo in step with MedicalDoctor. InitCase fills a
 * new case from its Patient, choosing the payer and the copayment code. OnBuildVerifyCaseRules
 * registers three checks on the gaps between service records (Einzelfallnachweise) and the case
 * dates. PruefeVerjaehrungsfrist enforces a billing deadline based on GetLetzterTermin, and the
 * static BerechneZuzahlung methods compute copayments using the age from GetAlter.
 */
namespace sytevel.Core.bl.XPO.TZalravia.IC {
    using DevExpress.Xpo;
    using NLog;
    using sytevel.Common;
    using sytevel.Common.Core.Xpo;
    using sytevel.Common.Core.Xpo.Attributes;
    using sytevel.Common.Core.Xpo.Converters;
    using sytevel.Common.Data.Abstractions;
    using sytevel.Common.Data.Enumerations;
    using sytevel.Common.Extensions;
    using sytevel.Core.bl.XPO.TZalravia.Attributes;
    using DBObjectTypeAttribute = sytevel.Core.bl.XPO.TZalravia.Attributes.DBObjectTypeAttribute;
    using sytevel.Core.bl.XPO.TZalravia.DI;
    using sytevel.Core.bl.XPO.TZalravia.Database;
    using sytevel.Core.bl.XPO.TZalravia.IC.Enumerations;
    using sytevel.Core.bl.XPO.TZalravia.IN;
    using sytevel.Core.bl.XPO.TZalravia.PF;
    using sytevel.Core.bl.XPO.TZalravia.RS;
    using sytevel.Core.bl.XPO.TZalravia.RS.Enumerations;
    using sytevel.Service.SYREVAN.Abstractions;
    using sytevel.Service.SYREVAN.Extensions;
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Globalization;
    using System.Linq;

    /// <summary>
    /// With OwnTable mapping, XPO keeps the members declared here in a table of their own, separate
    /// from the inherited members.
    /// </summary>
    [MapInheritance(MapInheritanceType.OwnTable)]
    [DBObjectType(ClassID = "5111")]
    public abstract class _InsuranceInvoiceCase : _Prescription, ISupportICD {
        /// <summary>
        /// Base rules are built first. The three rules below are added only for flow state 1, and
        /// only when 1 is not the last state (FlowMaxState). All three are registered under the
        /// same key, "Einzelfallnachweise". Each lambda returns an empty string to pass or a
        /// message to fail.
        /// </summary>
        protected override void OnBuildVerifyCaseRules(int flowState) {
            base.OnBuildVerifyCaseRules(flowState);
            if (flowState == 1 && flowState != FlowMaxState) {
                // The window bounds are parsed with the invariant culture so the result does not
                // depend on the thread's culture. Only the first rule captures them, and the
                // window is inclusive at both ends.
                DateTime sonderRegelBeginn = DateTime.ParseExact("09.03.2020", "dd.MM.yyyy", CultureInfo.InvariantCulture);
                DateTime sonderRegelEnde = DateTime.ParseExact("01.03.2022", "dd.MM.yyyy", CultureInfo.InvariantCulture);

                // This rule applies only to discharge-management cases. A missing creation date
                // fails it before the records are looked at, so such a case fails even with no
                // records.
                this.AddValidationRule("Einzelfallnachweise", () => {
                    // Prüfung nur bei Entlassmanagement
                    if (this.CareSpecifics != CareSpecifics.DischargeManagement)
                        return string.Empty;

                    if (this.CreationDate == null)
                        return "Bitte geben Sie ein Ausstellungsdatum ein.";

                    if (!this.Einzelfallnachweise.Any())
                        return string.Empty;

                    // The list is known to be non-empty here, so both picks are found. With a
                    // single record, the earliest and the latest are the same record.
                    var ersterENF = this.Einzelfallnachweise.OrderBy(e => e.Datum).FirstOrDefault();
                    var letzterENF = this.Einzelfallnachweise.OrderByDescending(e => e.Datum).FirstOrDefault();

                    // Sonderregelung vom 09.03.2020 bis 01.03.2022 beachten
                    if (this.CreationDate >= sonderRegelBeginn && this.CreationDate <= sonderRegelEnde) {
                        // The gap to the earliest record is counted by its price list's
                        // DayCalculator for this Company. It falls back to 0 when that record has
                        // no price list, which lets the check pass. Inside the special window the
                        // limit is 14; outside it the limit is 7.
                        if ((ersterENF.Preisliste?.DayCalculator.Calculate(this.Company, (DateTime)this.CreationDate, (DateTime)ersterENF.Datum) ?? 0) > 14)
                            return $"Der Abstand zwischen Ausstellungsdatum '{this.CreationDate?.ToShortDateString()}' und dem ersten Einzelfallnachweis '{ersterENF.DisplayCaption}' ist größer als '{14}' Tage.";

                        // The latest record is limited by plain calendar days and a strict
                        // comparison. With creation day D inside the window, a record on D+21
                        // passes and one on D+22 fails.
                        if (letzterENF.Datum > this.CreationDate.Value.AddDays(21))
                            return $"Der Abstand zwischen Ausstellungsdatum '{this.CreationDate?.ToShortDateString()}' und dem ersten Einzelfallnachweis '{letzterENF.DisplayCaption}' ist größer als '{21}' Tage.";
                    } else {
                        if ((ersterENF.Preisliste?.DayCalculator.Calculate(this.Company, (DateTime)this.CreationDate, (DateTime)ersterENF.Datum) ?? 0) > 7)
                            return $"Der Abstand zwischen Ausstellungsdatum '{this.CreationDate?.ToShortDateString()}' und dem ersten Einzelfallnachweis '{ersterENF.DisplayCaption}' ist größer als '{7}' Tage.";

                        // Outside the special window the same calendar check uses 12 days. For
                        // example, a latest record on D+13 fails.
                        if (letzterENF.Datum > this.CreationDate.Value.AddDays(12))
                            return $"Der Abstand zwischen Ausstellungsdatum '{this.CreationDate?.ToShortDateString()}' und dem ersten Einzelfallnachweis '{letzterENF.DisplayCaption}' ist größer als '{12}' Tage.";
                    }

                    return string.Empty;
                });

                // This rule covers non-discharge cases. It is skipped when there are no records or
                // when IsTeilabrechnung is true, and it requires a creation date.
                this.AddValidationRule("Einzelfallnachweise", () => {
                    if (!Einzelfallnachweise.Any())
                        return string.Empty;

                    // Keine Prüfung bei Teilabrechnung
                    if (this.IsTeilabrechnung())
                        return string.Empty;

                    // Keine Prüfung bei Entlassmanagement
                    if (this.CareSpecifics == CareSpecifics.DischargeManagement)
                        return string.Empty;

                    if (this.CreationDate == null)
                        return "Bitte geben Sie ein Ausstellungsdatum ein.";

                    // The start date (beginn) defaults to the creation date. It is only replaced
                    // in the branch without a TherapyStart.
                    var ersterEnf = this.Einzelfallnachweise.OrderBy(e => e.Datum).FirstOrDefault();
                    DateTime beginn = this.CreationDate.Value;

                    // Wenn der Behandlungsbeginn spätestens am gefüllt ist, so muss der 1. ENF damit übereinstimmen
                    if (this.TherapyStart != null) {
                        if (TherapyStart != ersterEnf.Datum)
                            return $"Der erste Einzelfalnachweis '{ersterEnf.DisplayCaption}' passt nicht mit dem Wert Behandlungsbeginn spätestens am '{TherapyStart?.ToShortDateString()}' zusammen.";
                    } else {
                        // This applies only to _InsurancePrescription instances. A long-term
                        // permission dated before the creation date keeps the creation date as the
                        // start. Any other permission date becomes the start, even one later than
                        // the creation date. Example: a normal permission dated five days after
                        // creation moves the start forward by those five days.
                        if (this is _InsurancePrescription) {
                            if (((_InsurancePrescription)this).InsurancePermissionType == InsurancePermissionType.LongTermPermission
                                && this.InsurancePermissionDate != null
                                && this.InsurancePermissionDate < this.CreationDate
                                ) {
                                beginn = this.CreationDate.Value;
                            } else if (this.InsurancePermissionDate != null) {
                                beginn = this.InsurancePermissionDate.Value;
                            }
                        }

                        // The check runs only when the earliest record's price list sets a
                        // positive MaxDaysAfterTherapyStart. A missing price list makes the
                        // comparison false, so the check is skipped.
                        if (ersterEnf.Preisliste?.MaxDaysAfterTherapyStart > 0) {
                            if ((ersterEnf.Preisliste?.DayCalculator.Calculate(this.Company, beginn, (DateTime)ersterEnf.Datum) ?? 0) > ersterEnf.Preisliste.MaxDaysAfterTherapyStart) {
                                return $"Der Abstand zwischen Ausstellungsdatum '{beginn.ToShortDateString()}' und dem ersten Einzelfallnachweis '{ersterEnf.DisplayCaption}' ist größer als '{ersterEnf.Preisliste.MaxDaysAfterTherapyStart}' Tage.";
                            }
                        }
                    }

                    return string.Empty;
                });

                // This rule walks the distinct service days in ascending order and compares each
                // day with the previous one. Failures are collected across all consecutive pairs
                // rather than stopping at the first.
                this.AddValidationRule("Einzelfallnachweise", () => {
                    if (!Einzelfallnachweise.Any()) return string.Empty;

                    // Null dates sort first in ascending order. As the previous day they cause the
                    // next comparison to be skipped, so the first real date is compared with
                    // nothing.
                    var leistungsTage = Einzelfallnachweise.Select(e => e.Datum).Distinct().OrderBy(d => d);
                    var enfs = Einzelfallnachweise.ToList();

                    var errors = new List<string>();
                    DateTime? letzterLeistungstag = null;
                    foreach (var leistungstag in leistungsTage) {
                        if (letzterLeistungstag != null && leistungstag != null) {
                            var sameDayENFs = enfs.Where(e => e.Datum == letzterLeistungstag).ToList();
                            // The limit used below comes from the first record on the current day
                            // that has a price list. Each record's own price list only decides
                            // whether that record is checked at all.
                            var preisliste = enfs.FirstOrDefault(e => e.Datum == leistungstag && e.Preisliste != null)?.Preisliste;

                            // A record on the current day is out of window when its own price list
                            // sets a positive MaxDaysBetweenTherapy and the DayCalculator count
                            // from the previous day exceeds the chosen limit. A non-empty
                            // Begruendung exempts it. Example: days D and D+10, a count of 10 and
                            // a limit of 7 give an error unless a reason is entered.
                            var outOfWindowENFs = Einzelfallnachweise.Where(e => {
                                return e.Datum == leistungstag
                                    && e.Preisliste?.MaxDaysBetweenTherapy > 0
                                    && (e.Preisliste?.DayCalculator.Calculate(Company, (DateTime)letzterLeistungstag, (DateTime)e.Datum) ?? 0) > preisliste.MaxDaysBetweenTherapy
                                    && string.IsNullOrEmpty(e.Begruendung);
                            });

                            if (outOfWindowENFs.Any()) {
                                errors.Add($"Der Abstand zwischen den Einzelfallnachweisen '{string.Join(", ", sameDayENFs.Select(e => e.DisplayCaption))}' und den Einzelfallnachweisen '{string.Join(", ", outOfWindowENFs.Select(e => e.DisplayCaption))}' ist größer als '{preisliste.MaxDaysBetweenTherapy}' Tage. Begründung erforderlich.");
                            }
                        }

                        // The previous day is advanced on every pass, including passes where the
                        // comparison was skipped.
                        letzterLeistungstag = leistungstag;
                    }

                    if (errors.Any())
                        return string.Join($"{Environment.NewLine}{Environment.NewLine}", errors);

                    return string.Empty;
                });
            }
        }

        /// <summary>
        /// Splits the comma-separated ICD field and drops empty entries: "A,,B" gives A and B.
        /// Spaces are not trimmed, so "A, B" yields " B".
        /// </summary>
        public IEnumerable<string> GetICDCodes() {
            return ICD.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
        }

        /// <summary>
        /// The explicit interface member forwards to the inherited GetDataLayer.
        /// </summary>
        TZalraviaDataLayer ISupportICD.GetDataLayer() {
            return GetDataLayer();
        }

        public string GetDiagnoseByICD() {
            return this.GetDiagnoseByICD10();
        }

        public _InsuranceInvoiceCase(Session session) : base(session) { }

        #region ICD-10-Code;AccidentIndicator;BVG-Kennung;InsuranceNo;InsuranceStatus;MedicalDoctorNo;ClassificationICDCode
        #region AccidentIndicator
        /// <summary>
        /// The enum value is stored through EnumStringValueConverter in a one-character column.
        /// </summary>
        [ValueConverter(typeof(EnumStringValueConverter<AccidentIndicator>))]
        //accidentindicator
        [Persistent("AccidentIndicator")]
        [Size(1)]
        public AccidentIndicator AccidentIndicator {
            get { return accidentIndicator; }
            // SetPropertyValue stores the value and raises the change notification that reaches
            // OnPropertyChanged. The name string must match the property name.
            set { SetPropertyValue("AccidentIndicator", ref accidentIndicator, value); }
        }

        #endregion
        #region BVG-Kennung
        //BVG-Kennung
        [Persistent("BVGIndicator")]
        public bool? IsBVGIndicator {
            get { return isBVGIndicator; }
            set { SetPropertyValue("IsBVGIndicator", ref isBVGIndicator, value); }
        }
        #endregion
        #region InsuranceNo
        //insuranceno
        [Persistent("InsuranceNo")]
        [Size(20)]
        public string InsuranceNo {
            get { return insuranceNo; }
            set { SetPropertyValue("InsuranceNo", ref insuranceNo, value); }
        }
        #endregion
        #region InsuranceStatus
        //insurancestatus
        [Persistent("InsuranceStatus")]
        [Size(5)]
        public string InsuranceStatus {
            get { return insuranceStatus; }
            set { SetPropertyValue("InsuranceStatus", ref insuranceStatus, value); }
        }
        #endregion
        #region MedicalDoctorNo
        //kvnumber des verordneten Arztes
        [Persistent("MedicalDoctorNo")]
        [Size(9)]
        public string MedicalDoctorNo {
            get { return _medicalDoctorNo; }
            set { SetPropertyValue("MedicalDoctorNo", ref _medicalDoctorNo, value); }
        }
        /// <summary>
        /// Re-resolves MedicalDoctor from the newly set number through UpdateMedicalDoctor.
        /// </summary>
        private void OnChangedMedicalDoctorNo() {
            UpdateMedicalDoctor();
        }
        #endregion
        #region ICD-10-Code
        /// <summary>
        /// Carries a DSGVOExport label. GetICDCodes reads this field as a comma-separated list
        /// within 100 characters.
        /// </summary>
        [DSGVOExport("ICD-10-Code")]
        [Persistent("ICD")]
        [Size(100)]
        public string ICD {
            get { return icd; }
            set { SetPropertyValue("ICD", ref icd, value); }
        }
        #endregion
        #region InsurancePermissionNo
        //Az der KV des Patienten an den verordneten Arzt vergeben
        [Persistent("InsurancePermissionNo")]
        [Size(12)]
        public string InsurancePermissionNo {
            get { return insurancePermissionNo; }
            set { SetPropertyValue("InsurancePermissionNo", ref insurancePermissionNo, value); }
        }
        #endregion
        #region CareSpecifics
        [ValueConverter(typeof(EnumStringValueConverter<CareSpecifics>))]
        //CareSpecifics
        [Persistent("CareSpecifics")]
        [Size(1)]
        public CareSpecifics CareSpecifics {
            get { return careSpecifics; }
            set { SetPropertyValue("CareSpecifics", ref careSpecifics, value); }
        }
        #endregion CareSpecifics
        #region PrescriptionLevel
        [ValueConverter(typeof(EnumStringValueConverter<PrescriptionLevel>))]
        [Persistent("PrescriptionLevel")]
        [Size(2)]
        public PrescriptionLevel PrescriptionLevel {
            get { return prescriptionLevel; }
            set { SetPropertyValue("PrescriptionLevel", ref prescriptionLevel, value); }
        }
        #endregion PrescriptionLevel
        #region TherapyStart
        /// <summary>
        /// Stored as a date column. The second Einzelfallnachweise rule requires the earliest
        /// record to fall exactly on this day when it is set.
        /// </summary>
        [Persistent("TherapyStart")]
        [DbType("date")]
        public DateTime? TherapyStart {
            get { return therapyStart; }
            set { SetPropertyValue("TherapyStart", ref therapyStart, value); }
        }
        #endregion TherapyStart
        #region Insurance
        //Kosten Ätr
        [Persistent("Insurance")]
        [Size(9)]
        public string Insurance {
            get { return insurance; }
            set { SetPropertyValue("Insurance", ref insurance, value); }
        }
        #endregion
        #region InsurancePermissionDate
        //Genehmigungsdatum
        [Persistent("InsurancePermissionDate")]
        [DbType("date")]
        public DateTime? InsurancePermissionDate {
            // In the second rule this date can replace the creation date as the start for the
            // day-count limit.
            get { return insurancePermissionDate; }
            set { SetPropertyValue("InsurancePermissionDate", ref insurancePermissionDate, value); }
        }
        #endregion InsurancePermissionDate
        #region Zuzahlung
        //Zuzahlung
        [ValueConverter(typeof(EnumStringValueConverter<CoPaymentCode>))]
        [Persistent("CoPaymentCode")]
        [Size(1)]
        public CoPaymentCode CoPaymentCode {
            // InitCase sets this from the patient's age.
            get { return coPaymentCode; }
            set { SetPropertyValue("CoPaymentCode", ref coPaymentCode, value); }
        }
        [Persistent("DateOfBirth")]
        [DbType("date")]
        public DateTime? DateOfBirth {
            get { return dateOfBirth; }
            set { SetPropertyValue("DateOfBirth", ref dateOfBirth, value); }
        }
        [Persistent("SuppressCoPaymentBase")]
        public bool? IsSuppressCoPaymentBase {
            get { return isSuppressCoPaymentBase; }
            set { SetPropertyValue("IsSuppressCoPaymentBase", ref isSuppressCoPaymentBase, value); }
        }
        /// <summary>
        /// InitCase copies this and CoPaymentFreeThrough from the patient.
        /// </summary>
        [Persistent("CoPaymentFreeSince")]
        [DbType("date")]
        public DateTime? CoPaymentFreeSince {
            get { return coPaymentFreeSince; }
            set { SetPropertyValue("CoPaymentFreeSince", ref coPaymentFreeSince, value); }
        }
        [Persistent("CoPaymentFreeThrough")]
        [DbType("date")]
        public DateTime? CoPaymentFreeThrough {
            get { return coPaymentFreeThrough; }
            set { SetPropertyValue("CoPaymentFreeThrough", ref coPaymentFreeThrough, value); }
        }
        [Persistent("SocialHome")]
        public bool? IsSocialHome {
            get { return isSocialHome; }
            set { SetPropertyValue("IsSocialHome", ref isSocialHome, value); }
        }
        #endregion Zuzahlung
        [Persistent("MDInstitutionNo")]
        [Size(9)]
        public string MDInstitutionNo {
            get { return mdInstitutionNo; }
            set { SetPropertyValue("MDInstitutionNo", ref mdInstitutionNo, value); }
        }
        [Persistent("IsZuzahlungsfrei")]
        public Boolean? IsZuzahlungsfrei {
            get { return _isZuzahlungsfrei; }
            set { SetPropertyValue("IsZuzahlungsfrei", ref _isZuzahlungsfrei, value); }
        }
        [Association]
        public CompanyPreferences CompanyPrefs {
            get { return companyPrefs; }
            set { SetPropertyValue("CompanyPrefs", ref companyPrefs, value); }
        }
        [Association]
        public ClassificationICD ICDCode {
            get { return icdCode; }
            set { SetPropertyValue("ICDCode", ref icdCode, value); }
        }
        /// <summary>
        /// The origin document. GetLetzterTermin consults it for Nachforderung cases.
        /// </summary>
        [Association]
        public _InvoiceCase Ursprungsbeleg {
            get { return ursprungsbeleg; }
            set { SetPropertyValue("Ursprungsbeleg", ref ursprungsbeleg, value); }
        }
        #endregion

        #region DefaultMethod
        /// <summary>
        /// After the base defaults, the nullable flags start as false rather than null, and a new
        /// case is marked Regelabrechnung.
        /// </summary>
        protected override void Default() {
            base.Default();
            IsBVGIndicator = false;
            IsCoPaymentOverDue = false;
            IsSuppressCoPaymentBase = false;
            IsSocialHome = false;
            Verarbeitungskennzeichen = Enumerations.Verarbeitungskennzeichen.Regelabrechnung;
            IsZuzahlungsfrei = false;
        }
        #endregion

        private static readonly Logger _logger = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Whenever MedicalDoctor changes to a non-null doctor, the doctor's number and institution
        /// number are copied. Clearing the doctor leaves the old numbers in place.
        /// </summary>
        protected override void OnPropertyChanged(string propertyName, object oldValue, object newValue) {
            base.OnPropertyChanged(propertyName, oldValue, newValue);
            if (propertyName == "MedicalDoctor" && MedicalDoctor != null) {
                this.MDInstitutionNo = MedicalDoctor.MDInstitutionNo;
                this.MedicalDoctorNo = MedicalDoctor.DoctorsNo;
            }
        }

        #region Fallanlage
        /// <summary>
        /// The base initialisation runs first so that MedicalDoctor and Patient are available. Then
        /// come the doctor numbers, the payer choice, the patient data copy and the copayment code.
        /// </summary>
        public override void InitCase(DocumentType documentType) {
            base.InitCase(documentType);
            if (MedicalDoctor != null) {
                this.MedicalDoctorNo = this.MedicalDoctor?.DoctorsNo;
                this.MDInstitutionNo = this.MedicalDoctor?.MDInstitutionNo;
            }

            // Wenn eine importierter Kostenträger mit Sammelrechnung gepflegt ist, diesen nehmen,
            // da im _InsuranceInvoiceCase immer der Kostenträger (nicht die Sammelrechnung) gesetzt werden muss
            if (Patient.PayMaster != null && Patient.PayMaster.IsInstanceOf(typeof(ImportedInsurance))) {
                var pm = Patient.PayMaster as ImportedInsurance;

                // Beindet sich der Datensatz in der AD? -> dann AlternativePayMaster nutzen
                if (this.IsCaseOfAbrechnungsdienst() && pm.AlternativePayMaster != null) {
                    this.PayMaster = pm.AlternativePayMaster;
                    this.PriceGroup = pm.AlternativePayMaster.PriceGroup;
                    this.Insurance = pm.InstitutionNo;
                }
                else if (pm.SuppressCollectiveInvoice == true) {
                    this.Insurance = pm.InstitutionNo;
                }
                else {
                    this.Insurance = this.Patient.Insurance;
                }
            }
            else {
                this.Insurance = this.Patient.Insurance;
            }
            InsuranceStatus = this.Patient.InsuranceStatus;
            InsuranceNo = this.Patient.InsuranceNo;
            DocumentType = documentType;
            DateOfBirth = Patient.Birthday;
            CoPaymentFreeSince = Patient.CoPaymentFreeSince;
            CoPaymentFreeThrough = Patient.CoPaymentFreeThrough;
            // CheckInDate is the day the case is initialised, not a date taken from the patient.
            CheckInDate = DateTime.Today;
            // Age decides the copayment code at creation. A patient aged 17 gets Unnecessary, and
            // one aged 18 gets Obligatory.
            if (Patient.Age < 18) {
                CoPaymentCode = CoPaymentCode.Unnecessary;
            } else {
                CoPaymentCode = CoPaymentCode.Obligatory;
            }
            Verarbeitungskennzeichen = Enumerations.Verarbeitungskennzeichen.Regelabrechnung;
        }

        /// <summary>
        /// Looks up the first MedicalDoctor with a matching DoctorsNo in this Session. It yields
        /// null when none matches, and also when the number is empty. If several doctors share a
        /// number, which one is found depends on the query order.
        /// </summary>
        private void UpdateMedicalDoctor() {
            if (!string.IsNullOrEmpty(_medicalDoctorNo)) {
                MedicalDoctor = new XPQuery<MedicalDoctor>(Session).FirstOrDefault(d => d.DoctorsNo == _medicalDoctorNo);
            } else {
                MedicalDoctor = null;
            }
        }


        /// <summary>
        /// The deadline is the month end of the last appointment, moved twelve months ahead and set
        /// to month end again. The second EndOfMonth matters because AddMonths can land before the
        /// month's end, for example from a February end in a non-leap year into a leap year. A set
        /// ClearingDate is compared against the deadline, otherwise today is. The deadline day
        /// itself still passes.
        /// </summary>
        public override void PruefeVerjaehrungsfrist() {
            var lastDate = GetLetzterTermin();
            DateTime verarbeitungsNurBisDatum;
            DateTime vorbeugungsGrenze = lastDate.EndOfMonth();
            verarbeitungsNurBisDatum = vorbeugungsGrenze.AddMonths(12).EndOfMonth();
            _logger.Debug("PruefeVerjaehrungsfrist - Fallnummer: '{0}', Vergleichsdatum: '{1}', Letzter Termin: '{2}'", UserKey, verarbeitungsNurBisDatum, lastDate);
            if (ClearingDate != null) {
                if (ClearingDate > verarbeitungsNurBisDatum) {
                    throw new InvalidOperationException("Die Verordnung muss vor der Verjährungsfrist '" + verarbeitungsNurBisDatum.ToString("dd.MM.yyyy") + "' abgerechnet werden." +
                        Environment.NewLine + Environment.NewLine + "Betroffene Vo: " + DisplayCaption + ".");
                }
            } else {
                if (DateTime.Today > verarbeitungsNurBisDatum) {
                    throw new InvalidOperationException("Die Verordnung muss vor der Verjährungsfrist '" + verarbeitungsNurBisDatum.ToString("dd.MM.yyyy") + "' abgerechnet werden." +
                            Environment.NewLine + Environment.NewLine + "Betroffene Vo: " + DisplayCaption + ".");
                }
            }
        }

        /// <summary>
        /// For Nachforderung cases, the later of this case's and the origin document's last
        /// appointment is used. Without an origin document the comparison is false and the own date
        /// stays.
        /// </summary>
        public override DateTime GetLetzterTermin() {
            var letzterTermin = base.GetLetzterTermin();
            if (this.Verarbeitungskennzeichen == Verarbeitungskennzeichen.Nachforderung && this.Ursprungsbeleg
                    ?.GetLetzterTermin() > letzterTermin) {
                letzterTermin = this.Ursprungsbeleg.GetLetzterTermin();
            }

            return letzterTermin;
        }

        protected override TaxCalculationMethod GetTaxCalculationMethod() {
            return TaxCalculationMethod.Insurance;
        }

        /// <summary>
        /// Subclasses return true to skip the second Einzelfallnachweise rule.
        /// </summary>
        protected virtual bool IsTeilabrechnung() {
            return false;
        }
        #endregion Fallanlage

        protected override void OnBuildValidationRules() {
            base.OnBuildValidationRules();
        }

        /// <summary>
        /// Returns the birth date copied into the case by InitCase, not the patient's current
        /// value.
        /// </summary>
        public override DateTime? GetGeburtsdatum() {
            return DateOfBirth;
        }

        /// <summary>
        /// Gibt zurueck, ob die Einzelfallnachweisregel gueltig ist.
        /// Die Regel ist nur gueltig, wenn kein DPSC Fall vorhanden ist.
        /// </summary>
        public override bool IsEinzelfallnachweiseErforderlich() {
            // Records are required only when IsDPSCCase equals false.
            return IsDPSCCase == false;
        }

        #region UseLegalChange0420
        /// <summary>
        /// Eigenanteils-Position holen oder erzeugen und berechnen.
        /// </summary>
        public void CreateEigenanteilsTransitItem(string beschreibung) {
            //item holen oder erzeugen
            var item = TransitItemSet.FirstOrDefault();
            // The first transit item is reused whatever its mode. A new Eigenanteil_ambulant item
            // with SigningFactor -1 is created only when none exists, and the item is recalculated
            // on every call.
            if (item == null) {
                item = AddTransitItem(TransitItemCalculationMode.Eigenanteil_ambulant, beschreibung);
                item.SigningFactor = -1;
            }
            item.Calculate();
        }

        /// <summary>
        /// Errechnet die 10%-ige Zuzahlung oder auch nicht, abhängig vom Leistungstag
        /// und möglichen Befreiungen
        /// </summary>
        /// <param name="einzelpreis"></param>
        /// <param name="leistungstag"></param>
        /// <param name="isZuzahlungspflichtig"></param>
        /// <param name="itemType"></param>
        /// <param name="geburtsDatum"></param>
        /// <returns></returns>
        public static decimal BerechneZuzahlung(
            decimal? einzelpreis, DateTime? leistungstag, bool isZuzahlungspflichtig,
            ItemType itemType, DateTime? geburtsDatum, DateTime? befreitAb, DateTime? befreitBis,
            bool useSozialeEinrichtung, bool isSchwangerschaft) {
            // Service days up to and including this threshold use a 15% rate. A null service day
            // fails the comparison and takes the 10% path, where GetAlter measures age as of
            // today.
            var refDateLower = DateTime.ParseExact("2003-12-31", "yyyy-MM-dd", CultureInfo.InvariantCulture);

            // Für Leistungstage bis zum 31.12.2003 gilt eine Zuzahlung von 15%.
            if (leistungstag <= refDateLower) {
                // On this path both exemption bounds must be set. When either is null, both
                // comparisons are false and nothing is charged. Example: a price of 20.00 for an
                // adult who is not exempt gives 3.00.
                if (einzelpreis != null
                    && (leistungstag > befreitBis || leistungstag < befreitAb)
                    && GetAlter(geburtsDatum, leistungstag) >= 18 && !isSchwangerschaft
                    && isZuzahlungspflichtig) {
                    return Math.Round(((decimal)einzelpreis * 0.15m), 2, MidpointRounding.AwayFromZero);
                }
                // Rückgabe 0 bedeutet keine Zuzahlung
                return 0.0m;
            }

            _logger.Debug(
                "GetZuzahlung -> Einzelpreis: '{0}', Leistungstag: '{1}', Zuzahlungspflichtig: '{2}', ItemType: '{3}', Geburtsdatum: '{4}', Befreit Ab: '{5}', Befreit Bis: '{6}', Soziale Einrichtung: '{7}', Schwangerschaft: '{8}', Alter: '{9}'",
                einzelpreis,
                leistungstag,
                isZuzahlungspflichtig,
                itemType,
                geburtsDatum,
                befreitAb,
                befreitBis,
                useSozialeEinrichtung,
                isSchwangerschaft,
                GetAlter(geburtsDatum, leistungstag));

            // A charge needs a price, no exemption covering the service day (a missing bound
            // counts as not exempt), age 18 or over on that day, no pregnancy, and liability to
            // pay.
            if (einzelpreis != null
                && ((befreitAb == null || befreitBis == null) || (leistungstag > befreitBis || leistungstag < befreitAb))
                && GetAlter(geburtsDatum, leistungstag) >= 18 && !isSchwangerschaft
                && isZuzahlungspflichtig) {
                //Report immer ohne Zuzahlung
                if (itemType == ItemType.Report || itemType == ItemType.Hygienepauschale) {
                    _logger.Debug("GetZuzahlung -> '{0}'", Decimal.Zero);
                    return Decimal.Zero;
                }

                // For social facilities, home visits, kilometre allowances and toll charges are
                // free of copayment.
                if (!(useSozialeEinrichtung
                        && (itemType == ItemType.HomeVisit || itemType == ItemType.Kilometre_Allowance || itemType == ItemType.TurnpikeTollCharge)
                    )
                ) {
                    // Rounded to cents away from zero: 12.35 × 0.1 = 1.235 becomes 1.24.
                    var ret = Math.Round(((decimal)einzelpreis * 0.1m), 2, MidpointRounding.AwayFromZero);
                    _logger.Debug("GetZuzahlung -> '{0}'", ret);
                    return ret;
                }
            }
            _logger.Debug("GetZuzahlung -> '{0}'", 0);
            // Rückgabe 0 bedeutet keine Zuzahlung
            return 0.0m;
        }
        #endregion
        /// <summary>
        /// Errechnet die Verordnungsgebuehr des Rezeptes, abhängig vom Leistungstag
        /// und möglichen Befreiungen
        /// </summary>
        /// <param name="leistungstag"></param>
        /// <param name="isZuzahlungspflichtig"></param>
        /// <param name="geburtsDatum"></param>
        /// <returns></returns>
        public static decimal BerechneZuzahlungVerordnungsgebuehr(
            DateTime? leistungstag, bool isZuzahlungspflichtig, DateTime? geburtsDatum,
            DateTime? befreitAb, DateTime? befreitBis, bool useSozialeEinrichtung, bool isSchwangerschaft, decimal? zuzahlungsBetrag, decimal? gesamtBetrag) {
            var refDateLower = DateTime.ParseExact("2003-12-31", "yyyy-MM-dd", CultureInfo.InvariantCulture);

            // Für Leistungstage bis zum 31.12.2003 entfällt die Verordnungsgebühr.
            if (leistungstag <= refDateLower) {
                return 0.0m;
            }

            _logger.Debug("GetZuzahlungVerordnungsgebuehr -> Leistungstag: '{0}', Zuzahlungspflichtig: '{1}', Geburtsdatum: '{2}', Befreit Ab: '{3}', Befreit Bis: '{4}', Soziale Einrichtung: '{5}', Schwangerschaft: '{6}', Prozentuale Zuzahlung: '{7}', Gesamtbetrag: '{8}', Alter: '{9}'",
                leistungstag,
                isZuzahlungspflichtig,
                geburtsDatum,
                befreitAb,
                befreitBis,
                useSozialeEinrichtung,
                isSchwangerschaft,
                zuzahlungsBetrag,
                gesamtBetrag,
                GetAlter(geburtsDatum, leistungstag));

            // The same exemption, age, pregnancy and liability conditions as the 10% copayment
            // apply. useSozialeEinrichtung is only logged.
            if (((befreitAb == null || befreitBis == null) || (leistungstag > befreitBis || leistungstag < befreitAb))
                && GetAlter(geburtsDatum, leistungstag) >= 18 && !isSchwangerschaft
                && isZuzahlungspflichtig) {

                // The fee is capped at 10 and otherwise takes what is left of the total after the
                // percentage copayment. A total of 80 with 8 copayment gives 10; a total of 15
                // with 8 copayment gives 7.
                var ret = Math.Min(10, ((decimal)gesamtBetrag - (decimal)zuzahlungsBetrag));
                _logger.Debug("GetZuzahlungVerordnungsgebuehr -> '{0}'", ret);
                return ret;
            }
            _logger.Debug("GetZuzahlungVerordnungsgebuehr -> '{0}'", 0);
            // Rückgabe 0 bedeutet keine Zuzahlung
            return 0.0m;
        }

        /// <summary>
        /// Age in whole years on the comparison day, which defaults to today. A missing birth date,
        /// or a comparison day before the birth, gives 0.
        /// </summary>
        public static int GetAlter(DateTime? geburtsDatum, DateTime? vergleichsDatum = null) {
            if (vergleichsDatum == null) {
                vergleichsDatum = DateTime.Today;
            }

            if (geburtsDatum == null) {
                return 0;
            }

            if (vergleichsDatum < geburtsDatum) {
                return 0;
            }

            var alter = vergleichsDatum.Value.Year - geburtsDatum.Value.Year;
            // One year is subtracted when the birthday has not yet come round in the comparison
            // year. Someone born mid-year, compared three months before their birthday 40 years
            // later, is 39.
            if (geburtsDatum.Value
                    .Date > vergleichsDatum.Value.AddYears(-alter).Date) {
                alter--;
            }

            return alter;
        }

        #region Properties
        /// <summary>
        /// Backing fields for the persistent properties. They are written only through
        /// SetPropertyValue, and UpdateMedicalDoctor reads _medicalDoctorNo directly.
        /// </summary>
        private AccidentIndicator accidentIndicator;
        private bool? isBVGIndicator;
        private string insuranceNo;
        private string insuranceStatus;
        private string _medicalDoctorNo;
        private string icd;
        private string insurancePermissionNo;
        private CareSpecifics careSpecifics;
        private PrescriptionLevel prescriptionLevel;
        private DateTime? therapyStart;
        private string insurance;
        private DateTime? insurancePermissionDate;
        private CoPaymentCode coPaymentCode;
        private DateTime? dateOfBirth;
        private bool? isSuppressCoPaymentBase;
        private DateTime? coPaymentFreeSince;
        private DateTime? coPaymentFreeThrough;
        private bool? isSocialHome;
        private string mdInstitutionNo;
        private Boolean? _isZuzahlungsfrei;
        private CompanyPreferences companyPrefs;
        private ClassificationICD icdCode;
        private _InvoiceCase ursprungsbeleg;
        #endregion
    }
}
