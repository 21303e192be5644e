using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using DevExpress.Data.Filtering;
using DevExpress.Xpo;
using sytevel.Common;
using sytevel.Common.Data.Abstractions;
using sytevel.Common.Data.Enumerations;
using sytevel.Common.Extensions;
using sytevel.Core.bl.XPO.TZalravia.Attributes;
using DBObjectTypeAttribute = sytevel.Core.bl.XPO.TZalravia.Attributes.DBObjectTypeAttribute;
using sytevel.Core.bl.XPO.TZalravia.IC.Enumerations;
using sytevel.Core.bl.XPO.TZalravia.RS.Enumerations;
using sytevel.HMR2020.GraphQL.Client.Abstractions;
using sytevel.Model.Data.Abstractions.Kartei.Enumerations;
using sytevel.Model.Data.Abstractions.HMR.Enumerations;
using sytevel.Service.SYREVAN.Abstractions;
using sytevel.Common.Core.Xpo.Attributes;
using sytevel.Common.Core.Xpo.Converters;
using sytevel.Common.Feiertage;
using sytevel.Common.SYREVAN.Contexts;
using sytevel.Common.SYREVAN.Daten;
using sytevel.Service.SYREVAN.Extensions;

namespace sytevel.Core.bl.XPO.TZalravia.IC
{
    [MapInheritance(MapInheritanceType.ParentTable)]
    [DBObjectType(ClassID = "511113")]
    public class InsurancePrescription2020 : _InsurancePrescription,
        IHeilmittelverordnung
    {
        private string _meldungen;
        private string _protokoll;
        private string _warnungen;
        private string therapiefrequenz;
        private bool hasLeitsymptomatikFlagA;
        private bool hasLeitsymptomatikFlagB;
        private bool hasLeitsymptomatikFlagC;
        private bool hasLeitsymptomatikFlagX; 
        private string patientenIndividuelleLeitsymptomatik;
        private bool isDringlicherBehandlungsbedarf; 
        private Verordnungsart verordnungsart; 
        private Heilmittelbereich heilmittelBereich;
        private string diagnosegruppe;

        RS.Group IHeilmittelverordnung.Preisgruppe => PriceGroup;

        DI.Company IHeilmittelverordnung.Betrieb => Company;

        string IHeilmittelverordnung.Belegnummer => RecordNo;

        string IHeilmittelverordnung.Fallnummer => UserKey;

        string IHeilmittelverordnung.PatientId => Patient?.UOID;

        DateTime? IHeilmittelverordnung.Datum => CreationDate;

        DateTime? IHeilmittelverordnung.Geburtsdatum => DateOfBirth;

        string IHeilmittelverordnung.Arztnnummer => MedicalDoctorNo;

        string IHeilmittelverordnung.Genehmigungsnummer => InsurancePermissionNo;

        DateTime? IHeilmittelverordnung.Genehmigungsdatum => InsurancePermissionDate;

        Enumerations.InsurancePermissionType IHeilmittelverordnung.
            Genehmigungsart => InsurancePermissionType;


        Model.Data.Abstractions.Kartei.Enumerations.Heilmittelbereich IHeilmittelverordnung.HeilmittelBereich
            => HeilmittelBereich;

        Model.Data.Abstractions.Kartei.Enumerations.Verordnungsart IHeilmittelverordnung.Verordnungsart => Verordnungsart;

        Enumerations.CareSpecifics IHeilmittelverordnung.Verordnungsbesonderheit => CareSpecifics;

        /// <summary>
        /// The interface has no null, so a missing standard case number is reported as 0.
        /// </summary>
        int IHeilmittelverordnung.Regelfallnummer => Regelfallnummer ?? 0;

        string IHeilmittelverordnung.Therapiefrequenz => Therapiefrequenz;
 
        private static readonly NLog.Logger logger = NLog.LogManager.GetCurrentClassLogger();

        public InsurancePrescription2020(Session session) : base(session)
        {
        }

        /// <summary>
        /// Checks the whole prescription with the external rules service and stores its errors,
        /// warnings and log in this object. Returns whether the service judged the prescription
        /// valid.
        /// </summary>
        public async Task<bool> CheckHMR2020Async()
        {
            logger.Debug("CheckHMR2020: use GraphQL Service");

            var pruefergebnis = await this.PruefeVerordnungByHMR2020ClientAsync();
            // Each check overwrites all three result fields, so GetMeldungen, GetWarnungen and
            // GetProtokoll always show the last check that ran, whether it was the prescription
            // check or the appointment check. The fields are not persisted and are null until a
            // check has run.
            _meldungen = string.Join(Environment.NewLine, pruefergebnis.Meldungen.Where(m => m.Meldungsstufe == Common.Enumerations.Meldungsstufe.Fehler).Select(m => m.Text));
            _warnungen = string.Join(Environment.NewLine, pruefergebnis.Meldungen.Where(m => m.Meldungsstufe == Common.Enumerations.Meldungsstufe.Warnung).Select(m => m.Text));
            _protokoll = string.Join(Environment.NewLine, pruefergebnis.Protokoll);

            if (pruefergebnis.IsGueltig)
                return true;
            return false;
        }

        /// <summary>
        /// Without a diagnosis group the service is not asked, and the result is false.
        /// </summary>
        public async Task<bool> IsLangfristigerHeilmittelbedarfAsync()
        { 
            if (string.IsNullOrEmpty(Diagnosegruppe))
                return false;
            return await this.IsLangfristigerHeilmittelbedarfByHMR2020ClientAsync();
        }
        public override string GetMeldungen()
        {
            return _meldungen;
        }

        public override string GetWarnungen()
        {
            return _warnungen;
        }

        public override string GetProtokoll()
        {
            return _protokoll;
        }
        /// <summary>
        /// True only when the account belongs to the coding data centre and this case is not
        /// handled by a billing service.
        /// </summary>
        public bool UseCodierbelegRechenzentrum()
        {
            if (GetDataLayer().AccountInfo.IsMemberOfCodierbelegRechenzentrum
                && !IsCaseOfAbrechnungsdienst())
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// The order of the list follows the flag order A, B, C, X, regardless of how the flags
        /// were set.
        /// </summary>
        IEnumerable<Leitsymptomatik> IHeilmittelverordnung.GetLeitsymptomatiken()
        {
            var leitsymptomatiken = new List<Leitsymptomatik>();
            if (HasLeitsymptomatikFlagA)
                leitsymptomatiken.Add(Leitsymptomatik.a);
            if (HasLeitsymptomatikFlagB)
                leitsymptomatiken.Add(Leitsymptomatik.b);
            if (HasLeitsymptomatikFlagC)
                leitsymptomatiken.Add(Leitsymptomatik.c);
            if (HasLeitsymptomatikFlagX)
                leitsymptomatiken.Add(Leitsymptomatik.x);
            return leitsymptomatiken;
        }

        IEnumerable<IHeilmittelverordnungPosition> IHeilmittelverordnung.GetHeilmittelverordnungPositionen()
        {
            // Positions with a remedy type of 0 are left out, so empty service templates are not
            // passed on as remedy positions.
            return ((IEnumerable)Leistungsvorlagen).Cast<IHeilmittelverordnungPosition>()
                .Where(i => i.Heilmittelart != 0);
        }

        private async Task<bool> PruefeBehandlungstermineAsync()
        {
            logger.Debug("PruefeBehandlungstermine: use GraphQL Service");

            // Without any prior or additional service item there is nothing to check, and the
            // fields keep the results of the previous check.
            if (!Leistungsvorlagen.Any(i => i.Leistung?.ItemType == RS.Enumerations.ItemType.Prior ||
                                            i.Leistung?.ItemType == RS.Enumerations.ItemType.Additional))
            {
                logger.Debug("ohne Heilmittel wird die Prüfung übersprungen");
                return true;
            }

            var pruefergebnis = await this.PruefeBehandlungstermineByHMR2020ClientAsync();
            _meldungen = string.Join(Environment.NewLine, pruefergebnis.Meldungen.Where(m => m.Meldungsstufe == Common.Enumerations.Meldungsstufe.Fehler).Select(m => m.Text));
            _warnungen = string.Join(Environment.NewLine, pruefergebnis.Meldungen.Where(m => m.Meldungsstufe == Common.Enumerations.Meldungsstufe.Warnung).Select(m => m.Text));
            _protokoll = string.Join(Environment.NewLine, pruefergebnis.Protokoll);

            if (pruefergebnis.IsGueltig)
                return true;
            return false;
        }

        protected override void OnBuildVerifyCaseRules(int flowState)
        {
            base.OnBuildVerifyCaseRules(flowState);
            // The appointment check is added only at flow state 1, and only when 1 is not also the
            // last flow state.
            if (flowState == 1 && flowState != FlowMaxState)
            {
                this.AddValidationRule(string.Empty, () =>
                {
                    // The validation rule is synchronous, so the async check is blocked on here.
                    // Running this rule on a thread with a synchronization context that the
                    // awaited call needs to resume on would deadlock.
                    var isValid = PruefeBehandlungstermineAsync().GetAwaiter().GetResult();
                    // On failure the rule returns only the error text; warnings and the log are
                    // kept in the fields and are read through GetWarnungen and GetProtokoll.
                    if (!isValid)
                        return _meldungen;
                    return string.Empty;
                }, ExecutionContext.Default);
            }
        }

    /// <summary>
    /// Bei einer Neubehandlung neue Therapiefrequenz eingebbar. 
    /// er Wert in der Datenbank ist ein 3-stelliger Wert. Der Wert wird in der Arbeitsliste angezeigt.
    /// </summary>
    /// <value>Die Therapiefrequenz.</value>
    [Persistent("TherapieFrequenz")]
        [Size(3)]
        public string Therapiefrequenz
        {
            get => therapiefrequenz;
            set => SetPropertyValue(nameof(Therapiefrequenz), ref therapiefrequenz, value);
        }

        /// <summary>
        /// Statuswert indem mitgeteilt wird, ob für die gesamte Verordnung die Leitsymptomatik A gilt. 
        /// Sobald hier ein Häkchen gesetzt wird, ist der Wert in der Verodnung aktiv. 
        /// (Anmerkung: Die Anzeige in der Arbeitsliste ist dabei aber vorher nicht	
        /// gegeben, da die Anzeige der LS nur über den Button für die Leistungsvorlagen 
        /// vollzogen wird): Die nachfolgende Behandlungsliste ist bei LS A für die Anzahl 
        /// der weiteren Termine/Tage zu laden.
        /// </summary>
        /// <value><c>true</c> wenn hat Leitsymptomatik Flag a; andernfalls, <c>false</c>.</value>
        [Persistent("HasLeitsymptomatikFlagA")]
        public bool HasLeitsymptomatikFlagA
        {
            get => hasLeitsymptomatikFlagA;
            set => SetPropertyValue(nameof(HasLeitsymptomatikFlagA), ref hasLeitsymptomatikFlagA, value);
        }

        /// <summary>
        /// Statuswert indem mitgeteilt wird, ob für die gesamte Verordnung die Leitsymptomatik B gilt. 
        /// Sobald hier ein Häkchen gesetzt wird, ist der Wert in der Verodnung aktiv. 
        /// (Anmerkung: Die Anzeige in der Arbeitsliste ist dabei aber vorher nicht	
        /// gegeben, da die Anzeige der LS nur über den Button für die Leistungsvorlagen 
        /// vollzogen wird): Die nachfolgende Behandlungsliste ist bei LS B für die Anzahl 
        /// der weiteren Termine/Tage zu laden.
        /// </summary>
        /// <value><c>true</c> wenn hat Leitsymptomatik Flag b; andernfalls, <c>false</c>.</value>
        [Persistent("HasLeitsymptomatikFlagB")]
        public bool HasLeitsymptomatikFlagB
        {
            get => hasLeitsymptomatikFlagB;
            set => SetPropertyValue(nameof(HasLeitsymptomatikFlagB), ref hasLeitsymptomatikFlagB, value);
        }

        /// <summary>
        /// Statuswert indem mitgeteilt wird, ob für die gesamte Verordnung die Leitsymptomatik C gilt. 
        /// Sobald hier ein Häkchen gesetzt wird, ist der Wert in der Verodnung aktiv. 
        /// (Anmerkung: Die Anzeige in der Arbeitsliste ist dabei aber vorher nicht	
        /// gegeben, da die Anzeige der LS nur über den Button für die Leistungsvorlagen 
        /// vollzogen wird): Die nachfolgende Behandlungsliste ist bei LS C für die Anzahl 
        /// der weiteren Termine/Tage zu laden.
        /// </summary>
        /// <value><c>true</c> wenn hat Leitsymptomatik Flag c; andernfalls, <c>false</c>.</value>
        [Persistent("HasLeitsymptomatikFlagC")]
        public bool HasLeitsymptomatikFlagC
        {
            get => hasLeitsymptomatikFlagC;
            set => SetPropertyValue(nameof(HasLeitsymptomatikFlagC), ref hasLeitsymptomatikFlagC, value);
        }

        /// <summary>
        /// Statuswert indem mitgeteilt wird, ob für die gesamte Verordnung die Leitsymptomatik X gilt. 
        /// Sobald hier ein Häkchen gesetzt wird, ist der Wert in der Verodnung aktiv. 
        /// (Anmerkung: Die Anzeige in der Arbeitsliste ist dabei aber vorher nicht	
        /// gegeben, da die Anzeige der LS nur über den Button für die Leistungsvorlagen 
        /// vollzogen wird): Die nachfolgende Behandlungsliste ist bei LS X für die Anzahl 
        /// der weiteren Termine/Tage zu laden.
        /// </summary>
        /// <value><c>true</c> wenn hat Leitsymptomatik Flag x; andernfalls, <c>false</c>.</value>
        [Persistent("HasLeitsymptomatikFlagX")]
        public bool HasLeitsymptomatikFlagX
        {
            get => hasLeitsymptomatikFlagX;
            set => SetPropertyValue(nameof(HasLeitsymptomatikFlagX), ref hasLeitsymptomatikFlagX, value);
        }

        /// <summary>
        /// Wert der patientenindividuellen Leitsymtomatik (PILS), der immer für jede LV gleich ist. 
        /// Wenn sie nicht gesetzt wird, erhält die Arbeitsliste den Wert einer leeren Farbe.
        /// In der Datenbank hinterlegt
        /// </summary>
        /// <value>Die patientenindividuelle leitsymptomatik.</value>
        [Persistent("PatientenIndividuelleLeitsymptomatik")]
        [Size(70)]
        public string PatientenIndividuelleLeitsymptomatik
        {
            get => patientenIndividuelleLeitsymptomatik;
            set => SetPropertyValue(nameof(PatientenIndividuelleLeitsymptomatik), ref patientenIndividuelleLeitsymptomatik, value);
        }

        /// <summary>
        /// Statuswert indem mitgeteilt wird, dass die gesamte Verordnung als dringlich einzustufen ist. 
        /// Sobald hier ein Häkchen gesetzt wird, ist der Wert in der Verodnung aktiv. 
        /// (Anmerkung: Die Anzeige in der Arbeitsliste ist dabei aber vorher nicht	
        /// gegeben, da die Anzeige der LS nur über den Button für die Leistungsvorlagen 
        /// vollzogen wird): Die nachfolgende Behandlungsliste ist bei LS A für 20 
        /// weitere Termine/Tage zu laden. 
        /// Ergebenis jeder Leistungsvorlage „Dringlich“ mit ja oder nein
        /// </summary>
        /// <value><c>true</c> wenn is dringlicher behandlungsbedarf; andernfalls, <c>false</c>.</value>
        [Persistent("IsDringlicherBehandlungsbedarf")]
        public bool IsDringlicherBehandlungsbedarf
        {
            get => isDringlicherBehandlungsbedarf;
            set => SetPropertyValue(nameof(IsDringlicherBehandlungsbedarf), ref isDringlicherBehandlungsbedarf, value);
        }

        /// <summary>
        /// Aktiv nach Vertragsversion V1.2
        /// Alle fünf Verordnungsarten sind auswählbar.
        /// Muss auf der HMR-Verordnung eingetragen sein, wenn es NICHT Erstverordnung ist.
        /// Löst keine direkte Reaktion in der Celia aus.
        /// </summary>
        /// <value>Die verordnungsart.</value>
        [ValueConverter(typeof(EnumStringValueConverter<Verordnungsart>))]
        [Persistent("Verordnungsart")]
        public Verordnungsart Verordnungsart
        {
            get => verordnungsart;
            set => SetPropertyValue(nameof(Verordnungsart), ref verordnungsart, value);
        }
        /// <summary>
        /// Aktiv nach Vertragsversion V1.2
        /// Innerhalb einer Verordnung (außer Blankoverordnungen) dürfen keine Heilmittelpositionen
        /// aus unterschiedlichen Heilmittelbereichen enthalten sein.
        /// Wird dadurch ermittelt welche Nummernblöcke mehr aufgezeigt werden.
        /// Welche MP-Liste geladen wird
        /// </summary>
        /// <value>Der Heilmittelbereich.</value>
        [Persistent("HeilmittelBereich")]
        public Heilmittelbereich HeilmittelBereich
        {
            get => heilmittelBereich;
            set => SetPropertyValue(nameof(HeilmittelBereich), ref heilmittelBereich, value);
        }
        /// <summary>
        /// Aktiv nach Vertragsversion V1.2
        /// Die Diagnosegruppe steuert welcher Behandlungszeitraum gilt und ob die Verordnung bei
        /// der Celia als Regelfall abzurechne ist. Wird bereits für die AL-Berechnung berücksichtigt,
        /// corona-bedingt werden jetzt alle Heilmittbereiche berücksichtig.
        /// </summary>
        /// <value>The diagnoseGruppe.</value>
        [EntityContext(typeof(DiagnosegruppeContext))]
        [Persistent("DiagnoseGruppe")]
        [Size(4)]
        public string Diagnosegruppe
        {
            get => diagnosegruppe;
            set => SetPropertyValue(nameof(Diagnosegruppe), ref diagnosegruppe, value);
        }

        /// <summary>
        /// New objects start as follow-up prescriptions in physiotherapy, with empty strings
        /// instead of null in the text fields. The prescription check and
        /// IsLangfristigerHeilmittelbedarfAsync treat an empty diagnosis group like a missing one.
        /// </summary>
        protected override void Default()
        {
            base.Default();
            DocumentType = DocumentType.Muster13_2020;
            Diagnosegruppe = string.Empty;
            PatientenIndividuelleLeitsymptomatik = string.Empty;
            Therapiefrequenz = string.Empty;
             Verordnungsart = Verordnungsart.Folgeverordnung;
             HeilmittelBereich = Heilmittelbereich.Physiotherapie;
        }

        public int GetHeilmittelBereichAsInteger()
        {
            // This value comes from the company's supplier key, not from the HeilmittelBereich
            // stored on this prescription. The two can differ. Without a company or preferences
            // the result is 0.
            return (int)(Company?.GetDICompanyPreferences()?.SupplierKey.GetHeilmittelBereich() ?? 0);
        }

        public override void PruefeVerjaehrungsfrist()
        {
            logger.Debug("PruefeVerjaehrungsfrist - Fallnummer: '{0}', Verarbeitungskennzeichen: '{1}, Heilmittelbereich: '{2}'" , UserKey, Verarbeitungskennzeichen, HeilmittelBereich);
            // Logopädie, Podologie and, for prescriptions created on or after 1 August 2021,
            // Ergotherapie use the deadline check below; every other remedy area falls through to
            // the base class check.
            if(HeilmittelBereich == Model.Data.Abstractions.Kartei.Enumerations.Heilmittelbereich.Logopaedie ||
                HeilmittelBereich == Model.Data.Abstractions.Kartei.Enumerations.Heilmittelbereich.Podologie ||
                (CreationDate >= DateTime.ParseExact("01.08.2021","dd.MM.yyyy", System.Globalization.CultureInfo.InvariantCulture ) &&
                HeilmittelBereich == Model.Data.Abstractions.Kartei.Enumerations.Heilmittelbereich.Ergotherapie))
            {
                DateTime? verjaehrungsdatum = null;
                if(Verarbeitungskennzeichen == Verarbeitungskennzeichen.Regelabrechnung ||
                    Verarbeitungskennzeichen == Verarbeitungskennzeichen.Nachforderung)
                {
                    var letzterTermin = GetLetzterTermin();
                    // The deadline is the end of the ninth month after the month of the last
                    // appointment. Example: last appointment 10.03.2022 gives 31.03.2022, plus
                    // nine months gives 31.12.2022. The second EndOfMonth keeps the result on the
                    // last day of the month when the target month is longer than the start month.
                    verjaehrungsdatum = letzterTermin.EndOfMonth().AddMonths(9).EndOfMonth();
                    logger.Debug("PruefeVerjaehrungsfrist - Fallnummer: '{0}', Verarbeitungskennzeichen: '{1}, 'Vergleichsdatum: '{2}', Letzter Termin: '{3}'", UserKey, Verarbeitungskennzeichen, verjaehrungsdatum, letzterTermin);
                }
                else if (Verarbeitungskennzeichen == Verarbeitungskennzeichen.Korrekturrechnung)
                {
                    // If there is no original record or no invoice, the date stays null and no
                    // deadline is enforced for this correction.
                    var rechnungsdatum = Ursprungsbeleg?.Invoice?.CreationDate;
                    if(rechnungsdatum != null)
                    {
                        // For a correction invoice the deadline is counted from the original
                        // invoice date, not the treatment dates: the end of the eighteenth month
                        // after the invoice month. Example: invoice 15.01.2022 gives 31.07.2023.
                        verjaehrungsdatum = rechnungsdatum.Value.EndOfMonth().AddMonths(18).EndOfMonth();
                    }
                    logger.Debug("PruefeVerjaehrungsfrist - Fallnummer: '{0}', Verarbeitungskennzeichen: '{1}, 'Vergleichsdatum: '{2}', Rechnungsdatum: '{3}'", UserKey, Verarbeitungskennzeichen, verjaehrungsdatum, rechnungsdatum);
                }                
                // Any other processing mark leaves the date null, so the prescription passes
                // without an exception.
                if (verjaehrungsdatum != null)
                {            
                    // A set clearing date is compared with the deadline; without one, today's date
                    // is used. Only a date strictly after the deadline fails, so billing on the
                    // deadline day itself is still allowed.
                    if (this.ClearingDate != null && this.ClearingDate > verjaehrungsdatum ||
                    this.ClearingDate == null && DateTime.Today > verjaehrungsdatum)
                        throw new InvalidOperationException($"Die Verordnung muss vor der Verjährungsfrist '{verjaehrungsdatum?.ToString("dd.MM.yyyy")}' abgerechnet werden." + Environment.NewLine + Environment.NewLine + $"Betroffene Vo: {DisplayCaption}.");
                }
            }
            else
            {
                base.PruefeVerjaehrungsfrist();
            }
        }
    }
}
