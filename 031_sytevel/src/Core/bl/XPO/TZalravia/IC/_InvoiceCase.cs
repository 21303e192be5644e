/*
 * Defines the persisted base entity for a patient's billing case: amounts, dates, flow state,
 * links to payer, company, doctor and location, and two child sets of service templates
 * (Leistungsvorlagen) and single service records (Einzelfallnachweise). Calculate rolls transit
 * items and template amounts up into CoPayment, Expenses, Payments, Total and Tax, and adding a
 * single record also refreshes the case's first and last service dates. The methods ending in
 * FromTZalravia take one ';'-separated string, strip single quotes and return link references
 * joined by ';'. LocationSerialize and LocationUnSerialize copy scheduling data to and from
 * per-location units of work inside transactions, and location mapping flags are refreshed before
 * each save.
 */
#pragma warning disable 1591

namespace sytevel.Core.bl.XPO.TZalravia.IC {
    using DevExpress.Xpo;
    using DevExpress.Xpo.Metadata;
    using DevExpress.Data.Filtering;
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Globalization;
    using System.Linq;
    using System.Text;
    using NLog;
    using sytevel.Common;
    using sytevel.Common.Core.Xpo;
    using sytevel.Common.Core.Xpo.Attributes;
    using sytevel.Common.Core.Xpo.Converters;
    using sytevel.Common.Core.Xpo.Extensions;
    using sytevel.Common.Data.Abstractions;
    using sytevel.Common.Extensions;
    using sytevel.Core.bl.XPO.TZalravia.Attributes;
    using DBObjectTypeAttribute = sytevel.Core.bl.XPO.TZalravia.Attributes.DBObjectTypeAttribute;
    using sytevel.Core.bl.XPO.TZalravia.CS;
    using sytevel.Core.bl.XPO.TZalravia.DB;
    using DBEntity = sytevel.Core.bl.XPO.TZalravia.DB.DBEntity;
    using sytevel.Core.bl.XPO.TZalravia.Database;
    using sytevel.Core.bl.XPO.TZalravia.DI;
    using sytevel.Core.bl.XPO.TZalravia.Extensions;
    using sytevel.Core.bl.XPO.TZalravia.IC.Enumerations;
    using sytevel.Core.bl.XPO.TZalravia.OF;
    using sytevel.Core.bl.XPO.TZalravia.RS;
    using sytevel.Core.bl.XPO.TZalravia.Scheduler.Model;
    using System.Diagnostics;
    using System.IO;

    /// <summary>
    /// Abstract: concrete case types derive from it and override the virtual hooks such as
    /// GetFlowMaxState, IsEinzelfallnachweiseErforderlich, GetProzentualeZuzahlung,
    /// GetZuzahlungVerordnungsgebuehr and OnBuildVerifyCaseRules.
    /// </summary>
    [Persistent(@"ICCASES")]
    [DBObjectType(ClassID = "51")]
    [DSGVOExportAttribute(@"Abrechnungsfall")]
    [EntityChildAttribute(typeof(sytevel.Core.bl.XPO.TZalravia.DI.Patient), "Patient")]
    public abstract class _InvoiceCase : DBEntity {

        private static readonly NLog.Logger _logger = NLog.LogManager.GetCurrentClassLogger();
        /// <summary>
        /// The constructor sets this to true and the base AllowScheduling returns it; both
        /// LocationSerialize and LocationUnSerialize return at once when AllowScheduling is false,
        /// so a derived case can clear it to keep itself out of scheduling sync.
        /// </summary>
        protected bool allowScheduling;
        private System.Nullable<Boolean> isReadOnly;
        private System.Nullable<DateTime> clearingDate;
        private System.Nullable<decimal> coPaymentBalance;
        private System.Nullable<Boolean> isCoPaymentOverDue;
        private System.Nullable<decimal> coPaymentReceived;
        private System.Nullable<decimal> coPaymentTotal;
        private System.Nullable<DateTime> creationDate;
        private sytevel.Core.bl.XPO.TZalravia.IC.Enumerations.Flowstate flowstate;
        private System.Nullable<Boolean> isReadyForClearing;
        private System.Nullable<DateTime> referenceDate;
        private string sortIdentifier;
        private System.Nullable<decimal> total;
        private System.Nullable<decimal> tax;
        private string recordNo;
        private sytevel.Core.bl.XPO.TZalravia.IC.Enumerations.DocumentType documentType;
        private sytevel.Core.bl.XPO.TZalravia.Enumerations.Currency currency;
        private System.Nullable<Boolean> isDPSCCase;
        private string userKey;
        private string description;
        private System.Nullable<decimal> expenses;
        private System.Nullable<decimal> payments;
        private string costobjectNo;
        private System.Nullable<DateTime> checkinDate;
        private System.Nullable<DateTime> checkoutDate;
        private string scanCode;
        private System.Nullable<Boolean> isMarkNecessary;
        private System.Nullable<Boolean> isIgnoreAutoCheckHMK;
        private System.Nullable<Boolean> isYouCASH;
        private System.Nullable<DateTime> receiptDate;
        private sytevel.Core.bl.XPO.TZalravia.IC.Enumerations.Verarbeitungskennzeichen verarbeitungskennzeichen;
        private System.Nullable<Boolean> _isZuzahlungBezahlt;
        private string freeAppointment;
        private System.Nullable<DateTime> firstAppointment;
        private System.Nullable<DateTime> lastAppointment;
        private string planningType;
        private string planningFilter;
        private string blockingTime1;
        private string blockingTime2;
        private string blockingTime3;
        private string blockingTime4;
        private string blockingTime5;
        private string blockingTime6;
        private sytevel.Core.bl.XPO.TZalravia.IN.Invoice invoice;
        private sytevel.Core.bl.XPO.TZalravia.DI.Company company;
        private sytevel.Core.bl.XPO.TZalravia.DI._NoName payMaster;
        private sytevel.Core.bl.XPO.TZalravia.DI.Patient patient;
        private sytevel.Core.bl.XPO.TZalravia.DI.MedicalDoctor medicalDoctor;
        private sytevel.Core.bl.XPO.TZalravia.DI._NoName initiator;
        private sytevel.Core.bl.XPO.TZalravia.RS.Group priceGroup;
        private sytevel.Core.bl.XPO.TZalravia.IN.Pocket pocket;
        private sytevel.Core.bl.XPO.TZalravia.OF._Document image;
        private sytevel.Core.bl.XPO.TZalravia.DB.Location location;
        private sytevel.Core.bl.XPO.TZalravia.HM.Indication indication;
        private sytevel.Core.bl.XPO.TZalravia.OF._Document mdReport;
        /// <summary>
        /// Recalculates with isCallback false, so every Leistungsvorlage recalculates too, then
        /// reports whether the session now holds unsaved Leistungsvorlagen or Einzelfallnachweise.
        /// </summary>
        public bool CalculateFromTZalravia() {
            this.Calculate(false);

            // Both counts cover every pending object of that type in the whole session, not only
            // those that belong to this case, so pending children of another case also make the
            // result true.
            var einzelfallnachweise = Session.GetObjectsToSave().OfType<Einzelfallnachweis>().Count();
            var leistungsvorlagen = Session.GetObjectsToSave().OfType<Leistungsvorlage>().Count();

            _logger.Debug("{0} CalculateFromTZalravia -> ObjectsToSave: '{1}', Einzelfallnachweise: '{2}', Leistungsvorlagen: '{3}'", this, Session.GetObjectsToSave().Count, einzelfallnachweise, leistungsvorlagen);

            if (einzelfallnachweise > 0 || leistungsvorlagen > 0) {
                return true;
            }

            return false;
        }
        /// <summary>
        /// Sums Zuzahlung over all single service records of this case and converts it to double;
        /// an empty collection gives 0.
        /// </summary>
        public virtual double GetEinzelfallnachweisGesamtZuzahlung() {
            double result = (Double)this.Einzelfallnachweise.Sum(e => e.Zuzahlung);
            _logger.Debug("GetEinzelfallnachweisGesamtZuzahlung -> Result: '{0}'", result);
            return result;
        }
        public virtual double GetEinzelfallnachweisGesamtBetrag() {
            double result = (Double)this.Einzelfallnachweise.Sum(e => e.Betrag);
            _logger.Debug("GetEinzelfallnachweisGesamtBetrag -> Result: '{0}'", result);
            return result;
        }
        public virtual double GetEinzelfallnachweisLeistungstage() {
            double result = this.Einzelfallnachweise.DistinctBy(e => e.Datum).DistinctBy(e => e.Leistung).Count();
            _logger.Debug("GetEinzelfallnachweisLeistungstage -> Result: '{0}'", result);
            return result;
        }

        /// <summary>
        /// Link references are ordered by service date, so callers get the records in chronological
        /// order, e.g. "ref1;ref2;ref3"; with no records the result is an empty string.
        /// </summary>
        public String GetEinzelfallnachweiseFromTZalravia() {
            var result = String.Join(";", Einzelfallnachweise.OrderBy(evn => evn.Datum).Select(evn => evn.GetLinkReference()));
            _logger.Debug("GetEinzelfallnachweiseFromTZalravia -> Count: '{0}', Result: '{1}'", this.Einzelfallnachweise.Count, result);
            return result;
        }

        /// <summary>
        /// Checks single records first and looks at the templates only when none of them is
        /// flagged, so the template query is skipped once a record already answers true.
        /// </summary>
        public bool IsProvisionsabrechnungErstelltFromTZalravia() {
            // Prüfen, ob bereits Provisionsabrechnungspositionen vorhanden sind
            var erstellt = this.Einzelfallnachweise.Any(e => e.IsProvisionsabrechnungErstellt);
            if (!erstellt) {
                erstellt = this.Leistungsvorlagen.Any(lv => lv.IsProvisionsabrechnungErstellt == true);
            }

            _logger.Debug("{0} IsProvisionsabrechnungErstelltFromTZalravia -> Result: '{1}'", this.GetObjectDescriptor(), erstellt);
            return erstellt;
        }

        /// <summary>
        /// Cancelled positions and positions of type Storno are left out; the rest are ordered by
        /// creation time and then by date before their link references are joined with ';'.
        /// </summary>
        public String GetProvisionsabrechnungspositionenFromTZalravia() {
            var result = String.Join(";", Provisionsabrechnungspositionen
                .Where(p => p.IsStorniert == false && p.Provisionstyp != sytevel.Core.bl.XPO.TZalravia.CS.Enumerations.Provisionstyp.Storno)
                .OrderBy(e => e.ErstelltAm)
                .ThenBy(e => e.Datum)
                .Select(e => e.GetLinkReference()));

            _logger.Debug("{0} GetProvisionsabrechnungspositionenFromTZalravia -> Result: '{1}'", this.GetObjectDescriptor(), result);
            return result;
        }

        /// <summary>
        /// The decimal from the virtual GetZuzahlungVerordnungsgebuehr is converted to double; the
        /// base version returns zero.
        /// </summary>
        public double GetZuzahlungVerordnungsgebuehrFromTZalravia() {
            var result = (Double)GetZuzahlungVerordnungsgebuehr();
            _logger.Debug("GetZuzahlungVerordnungsgebuehrFromTZalravia -> Result: '{0}'", result);
            return result;
        }

        /// <summary>
        /// Sorts by Datum ascending and takes the first date; GetLetzterLeistungstagFromTZalravia
        /// below mirrors this in descending order.
        /// </summary>
        public DateTime? GetErsterLeistungstagFromTZalravia() {
            var result = Einzelfallnachweise
                .OrderBy(e => e.Datum)
                .Select(e => e.Datum)
                .FirstOrDefault();
            _logger.Debug($"GetErsterLeistungstagFromTZalravia -> Result: '{result}'");
            return result;
        }

        public DateTime? GetLetzterLeistungstagFromTZalravia() {
            var result = Einzelfallnachweise
                .OrderByDescending(e => e.Datum)
                .Select(e => e.Datum)
                .FirstOrDefault();
            _logger.Debug($"GetLetzterLeistungstagFromTZalravia -> Result: '{result}'");
            return result;
        }

        /// <summary>
        /// Converts the virtual percentage co-payment to double; the base version returns zero.
        /// </summary>
        public double GetProzentualeZuzahlungFromTZalravia() => (Double)this.GetProzentualeZuzahlung();

        /// <summary>
        /// Unlike the single-record list this keeps the collection's own order and does not sort.
        /// </summary>
        public String GetLeistungsvorlagenFromTZalravia() {
            var result = String.Join(";", Leistungsvorlagen.Select(evn => evn.GetLinkReference()));
            _logger.Debug("GetLeistungsvorlagenFromTZalravia -> Count: '{0}', Result: '{1}'", this.Einzelfallnachweise.Count, result);
            return result;
        }

        /// <summary>
        /// Expects five ';'-separated values: item user key, quantity (Menge), factor, units
        /// (Einheiten) and unit price, e.g. "'KG';10;1;1;25.50". Returns the link reference of the
        /// new Leistungsvorlage.
        /// </summary>
        public String AddLeistungsvorlageFromTZalravia(String arguments) {
            ExceptionFactory.ThrowIfArgument(String.IsNullOrEmpty(arguments), "Keine Parameter übergeben.");
            // Every single quote is removed before splitting, so quoted and unquoted values give
            // the same parts; parts after the fifth are ignored.
            var arstring = arguments.Replace("'", "").Split(';');

            ExceptionFactory.ThrowIf(arstring.Length < 5, "Die Argumente '{0}' sind ungültig.", arguments);

            _logger.Debug("AddLeistungsvorlageFromTZalravia -> Arguments: '{0}'", arguments);

            sytevel.Core.bl.XPO.TZalravia.RS.Item leistung = null;
            // An empty first part leaves the item null. A user key with no matching item also
            // yields null here, since FirstOrDefault raises nothing.
            if (!String.IsNullOrEmpty(arstring[0])) {
                String leistungKennung = arstring[0];
                leistung = this.Session.Query<sytevel.Core.bl.XPO.TZalravia.RS.Item>().FirstOrDefault(i => i.UserKey == leistungKennung);
            }

            double menge;
            // All numbers use the invariant culture, so the decimal point must be '.'; with
            // NumberStyles.Number a ',' is taken as a thousands separator, so "2.5" means two and
            // a half.
            if (!Double.TryParse(arstring[1], NumberStyles.Number, CultureInfo.InvariantCulture, out menge)) {
                ExceptionFactory.ThrowIf(true, "Der Wert '{0}' ist für die Menge nicht gültig.", arstring[1]);
            }

            double faktor;
            if (!Double.TryParse(arstring[2], NumberStyles.Number, CultureInfo.InvariantCulture, out faktor)) {
                ExceptionFactory.ThrowIf(true, "Der Wert '{0}' ist für den Faktor nicht gültig.", arstring[2]);
            }

            double einheiten;
            if (!Double.TryParse(arstring[3], NumberStyles.Number, CultureInfo.InvariantCulture, out einheiten)) {
                ExceptionFactory.ThrowIf(true, "Der Wert '{0}' ist für die Einheiten nicht gültig.", arstring[3]);
            }

            decimal einzelpreis;
            if (!Decimal.TryParse(arstring[4], NumberStyles.Number, CultureInfo.InvariantCulture, out einzelpreis)) {
                ExceptionFactory.ThrowIf(true, "Der Wert '{0}' ist für den Einzelpreis nicht gültig.", arstring[4]);
            }

            // The string gives factor before units, but AddLeistungsvorlage takes units before
            // factor, so the parsed values are passed in swapped positions; frequency is always
            // empty. A unit price of 0 keeps the price list price.
            return AddLeistungsvorlage(leistung, menge, String.Empty, einheiten, faktor, einzelpreis).GetLinkReference();
        }

        /// <summary>
        /// Expects four ';'-separated values: item identity, provider identity, service date as
        /// yyyy-MM-dd and a reason. Because of the split the reason cannot contain ';', and single
        /// quotes inside it are removed.
        /// </summary>
        public String AddEinzelfallnachweisFromTZalravia(String arguments) {
            ExceptionFactory.ThrowIfArgument(string.IsNullOrEmpty(arguments), "Keine Parameter übergeben.");
            String[] arstring = arguments.Replace("'", "").Split(';');

            ExceptionFactory.ThrowIf(arstring.Length < 4, "Die Argumente '{0}' sind ungültig.", arguments);

            _logger.Debug($"AddEinzelfallnachweisFromTZalravia -> Arguments: '{arguments}'");

            Item leistung = null;
            if (!String.IsNullOrEmpty(arstring[0])) {
                var leistungKennung = arstring[0];
                // Unlike AddLeistungsvorlageFromTZalravia, the first value is looked up as the
                // entity key, not as the item's UserKey, and the lookup result is passed to
                // ThrowIfEntityIsNull.
                leistung = this.Session.GetEntityByKey<Item>(leistungKennung);
                ExceptionFactory.ThrowIfEntityIsNull(leistung, @"Es wurde keine Leistung mit der Identität '{0}' gefunden.", leistungKennung);
            }

            sytevel.Core.bl.XPO.TZalravia.DI.Provider behandler = null;
            if (!String.IsNullOrEmpty(arstring[1])) {
                var behandlerKennung = arstring[1];
                behandler = this.Session.GetEntityByKey<sytevel.Core.bl.XPO.TZalravia.DI.Provider>(behandlerKennung);
                ExceptionFactory.ThrowIfEntityIsNull(behandler, @"Es wurde kein Mitarbeiter mit der Identität '{0}' gefunden.", behandlerKennung);
            }

            DateTime leistungstag;
            // TryParseExact with the fixed pattern accepts only the form yyyy-MM-dd, such as
            // "2024-03-05" in layout; any other layout is reported through ExceptionFactory.
            if (!DateTime.TryParseExact(arstring[2], "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out leistungstag)) {
                ExceptionFactory.ThrowIf(true, @"Der Wert '{0}' ist kein gültiges Datum.", arstring[2]);
            }

            var begruendung = string.Empty;
            if (!String.IsNullOrEmpty(arstring[3])) {
                begruendung = arstring[3];
            }

            string result = string.Empty;
            // With no item, one record is added to each template that still has room and all their
            // references are joined; with an item, only one record is added and the result gets a
            // trailing ';', so both forms end up ';'-separated.
            if (leistung == null) {
                var evns = AddEinzelfallnachweise(behandler, leistungstag, begruendung);
                result = String.Join(";", evns.Select(evn => evn.GetLinkReference()));
            }
            else {
                result = AddEinzelfallnachweis(leistung, behandler, leistungstag, begruendung).GetLinkReference() + ";";
            }

            return result;
        }

        /// <summary>
        /// Copies the case via Kopieren(true) and returns the copy's link reference.
        /// </summary>
        public String KopierenFromTZalravia() {
            var result = string.Empty;
            result = this.Kopieren(true).GetLinkReference();
            _logger.Debug("FallKopierenFromTZalravia -> Result: '{0}'", result);
            return result;
        }

        /// <summary>
        /// Delegates to CreateEigenanteilsFall and returns the link reference of the co-payment
        /// case that is found or created.
        /// </summary>
        public string CreateEigenanteilsFallFromTZalravia() {
            var result = string.Empty;
            result = this.CreateEigenanteilsFall().GetLinkReference();
            _logger.Debug("CreateEigenanteilsFallFromTZalravia -> Result: '{0}'", result);
            return result;
        }

        /// <summary>
        /// Expects two ';'-separated values: an optional "bill up to" date as yyyy-MM-dd and a
        /// global flag; returns the link reference of the object Aufteilen returns.
        /// </summary>
        public string AufteilenFromTZalravia(string arguments) {
            ExceptionFactory.ThrowIfArgument(string.IsNullOrEmpty(arguments), "Keine Parameter übergeben.");
            var arstring = arguments.Replace("'", "").Split(';');

            ExceptionFactory.ThrowIf(arstring.Length < 2, "Die Argumente '{0}' sind ungültig.", arguments);

            _logger.Debug("AufteilenFromTZalravia -> Arguments: '{0}'", arguments);

            DateTime? zuAbrechnenBis = null;
            // An empty value, the placeholder "0000-00-00" and any text that does not parse all
            // leave the date null; only a bad date is ignored here without an error.
            if (!String.IsNullOrEmpty(arstring[0]) && !arstring[0].Equals("0000-00-00")) {
                DateTime zaBis;
                if (DateTime.TryParseExact(arstring[0], "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out zaBis)) {
                    zuAbrechnenBis = zaBis;
                }
            }

            var istGlobal = false;
            // Only "true" in any letter case sets the global flag; every other value, including
            // "1", means false.
            if (!String.IsNullOrEmpty(arstring[1]) && arstring[1].Equals("true", StringComparison.OrdinalIgnoreCase)) {
                istGlobal = true;
            }

            var result = string.Empty;
            result = this.Aufteilen(zuAbrechnenBis, istGlobal).GetLinkReference();

            _logger.Debug("AufteilenFromTZalravia -> Result: '{0}'", result);

            return result;
        }

        [DBSet("LOCATIONMAPPINGSET", 0)]
        protected string _LocationMappingSetDummy = string.Empty;
        /// <summary>
        /// Scheduling sync is on by default; the remaining defaults for new objects are set in
        /// Default.
        /// </summary>
        public _InvoiceCase(Session session)
            : base(session) {
            allowScheduling = true;
        }
        [IgnoreKopieren()]
        [Persistent(@"ReadOnly")]
        public System.Nullable<Boolean> IsReadOnly {
            get => isReadOnly;
            set => SetPropertyValue(@"IsReadOnly", ref isReadOnly, value);
        }
        /// <summary>
        /// Billed: the flow state has left Not_Cleared (the same bound the deletion rule uses).
        /// </summary>
        [NonPersistent]
        public bool IsAbgerechnet => (Int32)Flowstate >= 1;
        [IgnoreKopieren()]
        [Persistent(@"ClearingDate"), DbType(@"date")]
        public System.Nullable<DateTime> ClearingDate {
            get => clearingDate;
            set => SetPropertyValue(@"ClearingDate", ref clearingDate, value);
        }
        [IgnoreKopieren()]
        [Persistent(@"CoPaymentBalance")]
        public System.Nullable<decimal> CoPaymentBalance {
            get => coPaymentBalance;
            set => SetPropertyValue(@"CoPaymentBalance", ref coPaymentBalance, value);
        }
        /// <summary>
        /// Not stored: Default sets it to false for new cases, while a case loaded from the
        /// database starts with null until something sets it.
        /// </summary>
        [IgnoreKopieren()]
        [NonPersistent()]
        public System.Nullable<Boolean> IsCoPaymentOverDue {
            get => isCoPaymentOverDue;
            set => SetPropertyValue(@"IsCoPaymentOverDue", ref isCoPaymentOverDue, value);
        }
        [IgnoreKopieren()]
        [Persistent(@"CoPaymentReceived")]
        public System.Nullable<decimal> CoPaymentReceived {
            get => coPaymentReceived;
            set => SetPropertyValue(@"CoPaymentReceived", ref coPaymentReceived, value);
        }
        [DSGVOExport(@"Zuzahlungsbetrag")]
        [Persistent(@"CoPaymentTotal")]
        public System.Nullable<decimal> CoPaymentTotal {
            get => coPaymentTotal;
            set => SetPropertyValue(@"CoPaymentTotal", ref coPaymentTotal, value);
        }
        [DSGVOExport(@"Ausstellungsdatum")]
        [IgnoreKopieren()]
        [Persistent(@"CreationDate"), DbType(@"date")]
        public System.Nullable<DateTime> CreationDate {
            get => creationDate;
            set => SetPropertyValue(@"CreationDate", ref creationDate, value);
        }
        /// <summary>
        /// Computed by the virtual GetFlowMaxState; the base value 2 decides whether
        /// OnBuildVerifyCaseRules adds its rules for flow state 1.
        /// </summary>
        [NonPersistent()]
        public int FlowMaxState => this.GetFlowMaxState();
        [IgnoreKopieren()]
        [Persistent(@"Flowstate")]
        public sytevel.Core.bl.XPO.TZalravia.IC.Enumerations.Flowstate Flowstate {
            get => flowstate;
            set => SetPropertyValue(@"Flowstate", ref flowstate, value);
        }
        [IgnoreKopieren()]
        [Persistent(@"ReadyForClearing")]
        public System.Nullable<Boolean> IsReadyForClearing {
            get => isReadyForClearing;
            set => SetPropertyValue(@"IsReadyForClearing", ref isReadyForClearing, value);
        }
        [IgnoreKopieren()]
        [Persistent(@"ReferenceDate"), DbType(@"date")]
        public System.Nullable<DateTime> ReferenceDate {
            get => referenceDate;
            set => SetPropertyValue(@"ReferenceDate", ref referenceDate, value);
        }
        [IgnoreKopieren()]
        [Persistent(@"SortIdentifier"), Size(80)]
        public string SortIdentifier {
            get => sortIdentifier;
            set => SetPropertyValue(@"SortIdentifier", ref sortIdentifier, value);
        }
        [IgnoreKopieren()]
        [Persistent(@"Total")]
        public System.Nullable<decimal> Total {
            get => total;
            set => SetPropertyValue(@"Total", ref total, value);
        }
        [IgnoreKopieren()]
        [Persistent(@"Tax")]
        public System.Nullable<decimal> Tax {
            get => tax;
            set => SetPropertyValue(@"Tax", ref tax, value);
        }
        /// <summary>
        /// Net amount: with Total 119 and Tax 19 it gives 100; with Total 50 and no Tax it gives
        /// 50; with no Total it gives 0 whatever Tax holds.
        /// </summary>
        [NonPersistent()]
        public System.Nullable<decimal> TotalExclusiveTax {
            get {
                System.Nullable<decimal> res;
                res = 0;
                if (Total != null && Tax != null)
                    res = Total - Tax;

                if (Total != null && Tax == null)
                    res = Total;

                return res;
            }
        }
        [IgnoreKopieren()]
        [Persistent(@"RecordNo"), Size(6)]
        public string RecordNo {
            get => recordNo;
            set => SetPropertyValue(@"RecordNo", ref recordNo, value);
        }
        [NonPersistent()]
        public virtual bool IsAdHocInvoicePermitted {
            get {
                return false;
            }
        }
        /// <summary>
        /// Stored as the enum's string code in a two-character column through
        /// EnumStringValueConverter instead of as a number.
        /// </summary>
        [DSGVOExport(@"Arbrechnungsart")]
        [Persistent(@"DocumentType"), Size(2), ValueConverter(typeof(EnumStringValueConverter<sytevel.Core.bl.XPO.TZalravia.IC.Enumerations.DocumentType>))]
        public sytevel.Core.bl.XPO.TZalravia.IC.Enumerations.DocumentType DocumentType {
            get => documentType;
            set => SetPropertyValue(@"DocumentType", ref documentType, value);
        }
        [Persistent(@"Currency"), Size(3), ValueConverter(typeof(EnumStringValueConverter<sytevel.Core.bl.XPO.TZalravia.Enumerations.Currency>))]
        public sytevel.Core.bl.XPO.TZalravia.Enumerations.Currency Currency {
            get => currency;
            set => SetPropertyValue(@"Currency", ref currency, value);
        }
        /// <summary>
        /// Base value 0 for XMax and YMax; derived cases may override.
        /// </summary>
        [NonPersistent()]
        public virtual int XMax {
            get {
                return 0;
            }
        }
        [NonPersistent()]
        public virtual int YMax {
            get {
                return 0;
            }
        }
        [Persistent(@"IsDPSCCase")]
        public System.Nullable<Boolean> IsDPSCCase {
            get => isDPSCCase;
            set => SetPropertyValue(@"IsDPSCCase", ref isDPSCCase, value);
        }
        /// <summary>
        /// Base cases have no bar code and return an empty string; derived cases may override.
        /// </summary>
        [NonPersistent()]
        public virtual string BarCode{
            get{ return "";}
        }
        [NonPersistent()]
        public virtual bool IsCompatibilityMode {
            get {
                return false;
            }
        }
        [IgnoreKopieren()]
        [Persistent(@"UserKey"), Size(10)]
        public string UserKey {
            get => userKey;
            set => SetPropertyValue(@"UserKey", ref userKey, value);
        }
        [DSGVOExport(@"Diagnose")]
        [Persistent(@"Description"), Size(50)]
        public string Description {
            get => description;
            set => SetPropertyValue(@"Description", ref description, value);
        }
        [IgnoreKopieren()]
        [Persistent(@"Expenses")]
        public System.Nullable<decimal> Expenses {
            get => expenses;
            set => SetPropertyValue(@"Expenses", ref expenses, value);
        }
        [IgnoreKopieren()]
        [Persistent(@"Payments")]
        public System.Nullable<decimal> Payments {
            get => payments;
            set => SetPropertyValue(@"Payments", ref payments, value);
        }
        [Persistent(@"CostObjectNo"), Size(10)]
        public string CostObjectNo {
            get => costobjectNo;
            set => SetPropertyValue(@"CostObjectNo", ref costobjectNo, value);
        }
        [IgnoreKopieren()]
        [Persistent(@"CheckInDate"), DbType(@"date")]
        public System.Nullable<DateTime> CheckInDate {
            get => checkinDate;
            set => SetPropertyValue(@"CheckInDate", ref checkinDate, value);
        }
        [IgnoreKopieren()]
        [Persistent(@"CheckOutDate"), DbType(@"date")]
        public System.Nullable<DateTime> CheckOutDate {
            get => checkoutDate;
            set => SetPropertyValue(@"CheckOutDate", ref checkoutDate, value);
        }
        /// <summary>
        /// Returns the protected field set in the constructor; the location sync methods read this
        /// property, not the field.
        /// </summary>
        [NonPersistent()]
        public virtual bool AllowScheduling {
            get {
                return allowScheduling;
            }
        }
        [IgnoreKopieren()]
        [Persistent(@"ScanCode"), Size(12)]
        public string ScanCode {
            get => scanCode;
            set => SetPropertyValue(@"ScanCode", ref scanCode, value);
        }
        [IgnoreKopieren()]
        [Persistent(@"IsMarkNecessary")]
        public System.Nullable<Boolean> IsMarkNecessary {
            get => isMarkNecessary;
            set => SetPropertyValue(@"IsMarkNecessary", ref isMarkNecessary, value);
        }
        [IgnoreKopieren()]
        [Persistent(@"IgnoreAutoCheckHMK")]
        public System.Nullable<Boolean> IsIgnoreAutoCheckHMK {
            get => isIgnoreAutoCheckHMK;
            set => SetPropertyValue(@"IsIgnoreAutoCheckHMK", ref isIgnoreAutoCheckHMK, value);
        }
        [IgnoreKopieren()]
        [Persistent(@"YouCASH")]
        public System.Nullable<Boolean> IsYouCASH {
            get => isYouCASH;
            set => SetPropertyValue(@"IsYouCASH", ref isYouCASH, value);
        }
        [Persistent(@"ReceiptDate")]
        public System.Nullable<DateTime> ReceiptDate {
            get => receiptDate;
            set => SetPropertyValue(@"ReceiptDate", ref receiptDate, value);
        }
        [Persistent(@"Verarbeitungskennzeichen"), Size(2), ValueConverter(typeof(EnumStringValueConverter<sytevel.Core.bl.XPO.TZalravia.IC.Enumerations.Verarbeitungskennzeichen>))]
        public sytevel.Core.bl.XPO.TZalravia.IC.Enumerations.Verarbeitungskennzeichen Verarbeitungskennzeichen {
            get => verarbeitungskennzeichen;
            set => SetPropertyValue(@"Verarbeitungskennzeichen", ref verarbeitungskennzeichen, value);
        }

        /// <summary>
        /// Recalculates with isCallback true, so the Leistungsvorlagen are summed with the amounts
        /// they already hold and are not recalculated themselves.
        /// </summary>
        private void OnVerarbeitungskennzeichenChanged() {
            Calculate(true);
        }
        [Persistent(@"IsZuzahlungBezahlt")]
        public System.Nullable<Boolean> IsZuzahlungBezahlt {
            get => _isZuzahlungBezahlt;
            set => SetPropertyValue(@"IsZuzahlungBezahlt", ref _isZuzahlungBezahlt, value);
        }

        /// <summary>
        /// Computed on each read from the virtual GetTaxCalculationMethod, which returns Default in
        /// the base class.
        /// </summary>
        [NonPersistent()]
        public sytevel.Core.bl.XPO.TZalravia.IC.Enumerations.TaxCalculationMethod TaxCalculationMethod => this.GetTaxCalculationMethod();

        /// <summary>
        /// FreeAppointment and the scheduling fields below are not stored with the case:
        /// LocationUnSerialize fills them from a location's SchedulingCase and LocationSerialize
        /// writes them back; FreeAppointment names a free scheduling case to bind to.
        /// </summary>
        [NonPersistent()]
        public string FreeAppointment {
            get => freeAppointment;
            set => SetPropertyValue(@"FreeAppointment", ref freeAppointment, value);
        }
        [NonPersistent()]
        public System.Nullable<DateTime> FirstAppointment {
            get => firstAppointment;
            set => SetPropertyValue(@"FirstAppointment", ref firstAppointment, value);
        }
        [NonPersistent()]
        public System.Nullable<DateTime> LastAppointment {
            get => lastAppointment;
            set => SetPropertyValue(@"LastAppointment", ref lastAppointment, value);
        }
        [NonPersistent()]
        public string PlanningType {
            get => planningType;
            set => SetPropertyValue(@"PlanningType", ref planningType, value);
        }
        [NonPersistent()]
        public string PlanningFilter {
            get => planningFilter;
            set => SetPropertyValue(@"PlanningFilter", ref planningFilter, value);
        }
        [NonPersistent()]
        public string BlockingTime1 {
            get => blockingTime1;
            set => SetPropertyValue(@"BlockingTime1", ref blockingTime1, value);
        }
        [NonPersistent()]
        public string BlockingTime2 {
            get => blockingTime2;
            set => SetPropertyValue(@"BlockingTime2", ref blockingTime2, value);
        }
        [NonPersistent()]
        public string BlockingTime3 {
            get => blockingTime3;
            set => SetPropertyValue(@"BlockingTime3", ref blockingTime3, value);
        }
        [NonPersistent()]
        public string BlockingTime4 {
            get => blockingTime4;
            set => SetPropertyValue(@"BlockingTime4", ref blockingTime4, value);
        }
        [NonPersistent()]
        public string BlockingTime5 {
            get => blockingTime5;
            set => SetPropertyValue(@"BlockingTime5", ref blockingTime5, value);
        }
        [NonPersistent()]
        public string BlockingTime6 {
            get => blockingTime6;
            set => SetPropertyValue(@"BlockingTime6", ref blockingTime6, value);
        }
        [Association]
        [IgnoreKopieren()]
        public sytevel.Core.bl.XPO.TZalravia.IN.Invoice Invoice {
            get => invoice;
            set => SetPropertyValue(@"Invoice", ref invoice, value);
        }
        [Association]
        public sytevel.Core.bl.XPO.TZalravia.DI.Company Company {
            get => company;
            set => SetPropertyValue(@"Company", ref company, value);
        }
        [Association]
        public sytevel.Core.bl.XPO.TZalravia.DI._NoName PayMaster {
            get => payMaster;
            set => SetPropertyValue(@"PayMaster", ref payMaster, value);
        }
        [Association]
        public sytevel.Core.bl.XPO.TZalravia.DI.Patient Patient {
            get => patient;
            set => SetPropertyValue(@"Patient", ref patient, value);
        }
        [Association]
        public sytevel.Core.bl.XPO.TZalravia.DI.MedicalDoctor MedicalDoctor {
            get => medicalDoctor;
            set => SetPropertyValue(@"MedicalDoctor", ref medicalDoctor, value);
        }
        [Association(@"ICInvoiceCase-Initiators")]
        public sytevel.Core.bl.XPO.TZalravia.DI._NoName Initiator {
            get => initiator;
            set => SetPropertyValue(@"Initiator", ref initiator, value);
        }
        [Association]
        public sytevel.Core.bl.XPO.TZalravia.RS.Group PriceGroup {
            get => priceGroup;
            set => SetPropertyValue(@"PriceGroup", ref priceGroup, value);
        }
        [Association]
        [IgnoreKopieren()]
        public sytevel.Core.bl.XPO.TZalravia.IN.Pocket Pocket {
            get => pocket;
            set => SetPropertyValue(@"Pocket", ref pocket, value);
        }
        [IgnoreKopieren()]
        [Association(@"ICInvoiceCase-Image")]
        public sytevel.Core.bl.XPO.TZalravia.OF._Document Image {
            get => image;
            set => SetPropertyValue(@"Image", ref image, value);
        }
        [Association]
        public sytevel.Core.bl.XPO.TZalravia.DB.Location Location {
            get => location;
            set => SetPropertyValue(@"Location", ref location, value);
        }

        /// <summary>
        /// Refreshes the location mapping flags right after a location change instead of waiting
        /// for OnSaving.
        /// </summary>
        private void OnLocationChanged() {
            SetLocationMapping();
        }
        [DSGVOExport(@"Indikation")]
        [Association]
        public sytevel.Core.bl.XPO.TZalravia.HM.Indication Indication {
            get => indication;
            set => SetPropertyValue(@"Indication", ref indication, value);
        }
        [IgnoreKopieren()]
        [Association(@"ICInvoiceCase-MDReport")]
        public sytevel.Core.bl.XPO.TZalravia.OF._Document MDReport {
            get => mdReport;
            set => SetPropertyValue(@"MDReport", ref mdReport, value);
        }
        /// <summary>
        /// Aggregated collections are owned by this case; OnEntityRemove also deletes the
        /// Einzelfallnachweise and Leistungsvorlagen one by one.
        /// </summary>
        [Association, Aggregated]
        [DBSet("TRANSITITEMSET", 3)]
        public XPCollection<TransitItem> TransitItemSet => GetCollection<TransitItem>(nameof(TransitItemSet));
        [Association, Aggregated]
        [DBSet("BATCHENTRYSET", 4)]
        public XPCollection<sytevel.Core.bl.XPO.TZalravia.PR.BatchEntry> BatchEntrySet => GetCollection<sytevel.Core.bl.XPO.TZalravia.PR.BatchEntry>(nameof(BatchEntrySet));
        [Association, Aggregated]
        public XPCollection<Einzelfallnachweis> Einzelfallnachweise => GetCollection<Einzelfallnachweis>(nameof(Einzelfallnachweise));
        [DSGVOExport(@"Leistungen")]
        [Association, Aggregated]
        public XPCollection<Leistungsvorlage> Leistungsvorlagen => GetCollection<Leistungsvorlage>(nameof(Leistungsvorlagen));

        /// <summary>
        /// Lets LocationSerialize run for an invoiced case, which it otherwise skips.
        /// </summary>
        [NonPersistent()]
        public bool ForceLocationUpdate { get; set; }

        [Association(@"UsedBy")]
        private XPCollection<sytevel.Core.bl.XPO.TZalravia.PR.BatchEntry> UsedByBatchEntries => GetCollection<sytevel.Core.bl.XPO.TZalravia.PR.BatchEntry>(nameof(UsedByBatchEntries));
        [Association(@"RecipientBatchEntries")]
        private XPCollection<sytevel.Core.bl.XPO.TZalravia.PR.BatchEntry> RecipientBatchEntries => GetCollection<sytevel.Core.bl.XPO.TZalravia.PR.BatchEntry>(nameof(RecipientBatchEntries));
        [Association]
        private XPCollection<_InsuranceInvoiceCase> UrsprungsbelegCollectionOfInsuranceInvoiceCases => GetCollection<_InsuranceInvoiceCase>(nameof(UrsprungsbelegCollectionOfInsuranceInvoiceCases));
        [Association]
        private XPCollection<SimpleTransitCase> UrsprungsbelegCollectionOfSimpleTransitCases => GetCollection<SimpleTransitCase>(nameof(UrsprungsbelegCollectionOfSimpleTransitCases));
        [Association]
        public XPCollection<Provisionsabrechnungsposition> Provisionsabrechnungspositionen => GetCollection<Provisionsabrechnungsposition>(nameof(Provisionsabrechnungspositionen));
        /// <summary>
        /// Sets the defaults of a new case: case number, today's dates, EUR, false flags and zero
        /// amounts, so the nullable amounts start at 0 and not null.
        /// </summary>
        protected override void Default() {
            base.Default();
            var preferences = Preferences.GetPreferences(this.Session);
            // Takes the next case number from the stored preferences each time a new case object
            // is created.
            this.UserKey = preferences.GetNextCaseNo();
            this.CreationDate = DateTime.Today;
            this.ReferenceDate = DateTime.Today;
            this.Currency = sytevel.Core.bl.XPO.TZalravia.Enumerations.Currency.EUR;
            this.IsReadOnly = false;
            this.CoPaymentBalance = 0;
            this.CoPaymentReceived = 0;
            this.IsCoPaymentOverDue = false;
            this.IsReadyForClearing = false;
            this.Tax = 0;
            this.Total = 0;
            this.IsDPSCCase = false;
            this.Expenses = 0;
            this.Payments = 0;
            this.IsIgnoreAutoCheckHMK = false;
            this.IsMarkNecessary = false;
            this.IsYouCASH = false;
        }

        /// <summary>
        /// Base cases use the default tax method; derived cases may override.
        /// </summary>
        protected virtual TaxCalculationMethod GetTaxCalculationMethod() {
            return TaxCalculationMethod.Default;
        }

        /// <summary>
        /// Fills payer, doctor, price group and company from the patient, so the patient must be
        /// assigned first; without one it throws InvalidOperationException.
        /// </summary>
        public virtual void InitCase(DocumentType documentType) {
            if (Patient == null) {
                throw new InvalidOperationException($"Für den Fall '{GetCaption()}' wurde kein Patient zugewiesen");
            }

            this.PayMaster = this.Patient.PayMaster;
            this.MedicalDoctor = this.Patient.Doctor;
            // The payer's price group wins; the patient's price group is used only when there is
            // no payer or the payer has none.
            if (this.PayMaster != null && this.PayMaster.PriceGroup != null) {
                this.PriceGroup = this.PayMaster.PriceGroup;
            }
            else {
                this.PriceGroup = this.Patient.PriceGroup;
            }
            // A patient without a company leaves any company already on the case unchanged.
            if (this.Patient.Company != null) {
                this.Company = this.Patient.Company;
            }
            this.ReceiptDate = DateTime.Today;
            this.DocumentType = documentType;
        }

        /// <summary>
        /// Runs after every change passed to it: keeps Location and PriceGroup in line with Company
        /// and PayMaster and refreshes the price lists when a date, the company or the price group
        /// changes.
        /// </summary>
        protected override void OnPropertyChanged(string propertyName, object oldValue, object newValue)
        {
            base.OnPropertyChanged(propertyName, oldValue, newValue);

            // Only with location mapping enabled and a company that has a location; otherwise the
            // case keeps its current location.
            if (propertyName == "Company" && this.GetDataLayer<TZalraviaDataLayer>().IsLocationMappingEnabled(this) && this.Company != null && this.Company.Location != null) {
                this.Location = this.Company.Location;
            }

            if (propertyName == "PayMaster") {
                // A payer without a price group leaves the current price group as it is.
                if (payMaster?.PriceGroup != null) {
                    this.PriceGroup = payMaster.PriceGroup;
                }
            }

            // Each Leistungsvorlage runs its own UpdatePreisliste, so a change to any of these six
            // properties can change the prices of all services of the case.
            if (new string[] { "ReferenceDate", "CreationDate", "CheckInDate", "CheckOutDate", "Company", "PriceGroup" }.Contains(propertyName)) {
                _logger.Debug("Fall: '{0}' UpdatePreisliste by '{1}'", this.DisplayCaption, propertyName);
                UpdatePreisliste();
            }
        }

        /// <summary>
        /// Updates the mapping flags before base.OnSaving runs, so the base save logic sees the
        /// final flags.
        /// </summary>
        protected override void OnSaving()
        {
            this.SetLocationMapping();
            base.OnSaving();
        }

        /// <summary>
        /// Does nothing unless location mapping is enabled for this case. Mappings without a
        /// location are never touched.
        /// </summary>
        private void SetLocationMapping() {
            if (this.GetDataLayer<TZalraviaDataLayer>().IsLocationMappingEnabled(this)) {
                // With no location every mapping that has one becomes inactive; with a location
                // only the mappings whose location UOID equals it become active, e.g. mappings for
                // A, B and C and case location B give false, true, false.
                if (this.Location == null) {
                    // deactivate location mapping / Invoicecase not owned by current location
                    foreach (var mapping in LocationMappings.Where(mapping => mapping.Location != null)) {
                        mapping.IsActive = false;
                    }
                }
                else {
                    // activate location mapping / Invoicecase owned by current location
                    foreach (var mapping in LocationMappings.Where(mapping => mapping.Location != null)) {
                        if (mapping.Location.UOID == this.Location.UOID) {
                            mapping.IsActive = true;
                        }
                        else {
                            mapping.IsActive = false;
                        }
                        _logger.Trace("{0} Location: '{1}', LocationUserKey: '{2}', isActive: '{3}'", this.GetObjectDescriptor(), mapping.Location.UOID, mapping.Location.UserKey, mapping.IsActive);
                    }
                }
            }
        }

        /// <summary>
        /// Deletes the child records explicitly after the base removal logic has run.
        /// </summary>
        protected override void OnEntityRemove() {
            base.OnEntityRemove();

            // ToList takes a snapshot first, because each Delete can take the item out of the
            // association collection while it is being iterated.
            foreach (var einzelfallnachweis in this.Einzelfallnachweise.ToList()) {
                einzelfallnachweis.Delete();
            }
            foreach (var leistungsvorlage in this.Leistungsvorlagen.ToList()) {
                leistungsvorlage.Delete();
            }
        }

        protected override void OnBuildDeletionRules() {
            base.OnBuildDeletionRules();

            // The rule returns an empty string, meaning no objection, only while Flowstate is
            // below 1; from 1 on it returns the "already billed" message, the same bound
            // IsAbgerechnet uses.
            this.AddDeletionRule(() => (Int32)Flowstate < 1 ? String.Empty : $"'{DisplayCaption}' kann nicht gelöscht werden, da dieser bereits abgerechnet wurde.");
        }

        /// <summary>
        /// Returns null when the case has no company; otherwise the company's own managing company.
        /// </summary>
        public sytevel.Core.bl.XPO.TZalravia.DI.Company GetManagingCompany() {
            sytevel.Core.bl.XPO.TZalravia.DI.Company company = this.Company;
            if (this.Company != null) {
                company = this.Company.GetManagingCompany();
            }
            return company;
        }

        /// <summary>
        /// Loads the scheduling fields of this case from its location's scheduling data; skipped
        /// entirely when AllowScheduling is false.
        /// </summary>
        protected override void LocationUnSerialize() {
            if (!this.AllowScheduling) {
                return;
            }
            base.LocationUnSerialize();

            var locationId = String.Empty;
            // Without locations the fixed identity "XMIG" is used; with locations but no location
            // on the case the identity stays empty and nothing is loaded.
            if (!this.GetDataLayer<TZalraviaDataLayer>().HasLocations) {
                locationId = "XMIG";
            }
            else if (this.Location != null) {
                locationId = this.Location.Identity;
            }

            if (!String.IsNullOrEmpty(locationId)) {
                using (UnitOfWork uow = this.GetDataLayer<TZalraviaDataLayer>().GetLocationUnitOfWorkById(locationId)) {
                    // The scheduling case is matched by the case's UOID; when none exists the
                    // scheduling fields keep their current values.
                    SchedulingCase patient = uow.Query<SchedulingCase>().FirstOrDefault(pat => pat.UOID == this.UOID);
                    if (patient != null) {
                        // Writes the backing fields directly, bypassing SetPropertyValue, so
                        // loading raises no change notifications and does not mark the case as
                        // changed.
                        this.firstAppointment = patient.FirstAppointment;
                        this.lastAppointment = patient.LastAppointment;

                        this.blockingTime1 = patient.BlockingTime1;
                        this.blockingTime2 = patient.BlockingTime2;
                        this.blockingTime3 = patient.BlockingTime3;
                        this.blockingTime4 = patient.BlockingTime4;
                        this.blockingTime5 = patient.BlockingTime5;
                        this.blockingTime6 = patient.BlockingTime6;

                        this.planningFilter = patient.PlanningFilter;
                        this.planningType = patient.PlanningType;
                    }
                }
            }
        }
        /// <summary>
        /// Writes this case and its patient's data as a SchedulingCase into each location's unit of
        /// work, creating or re-linking the scheduling case, and moves plan end dates when the last
        /// appointment changed.
        /// </summary>
        protected override void LocationSerialize() {
            if (!this.AllowScheduling) {
                return;
            }
            // Once the case is invoiced the scheduling data is frozen unless ForceLocationUpdate
            // is set.
            if (this.Flowstate == Flowstate.Invoiced && !this.ForceLocationUpdate) {
                _logger.Trace("skipped LocationSerialize - invoicecase: '{0}', userkey: '{1}', flowstate: '{2}'", this.UOID, this.UserKey, this.Flowstate);
                return;
            }

            base.LocationSerialize();

            List<string> fallLocations = null;
            try {
                // First removes the case from the locations returned for the false flag; a
                // DeletionRuleException here is swallowed, so existing appointments do not stop
                // the write below.
                fallLocations = this.GetDataLayer<TZalraviaDataLayer>().GetLocationIdentities(this, false);
                this.LocationRemove(fallLocations);
            }
            catch (DeletionRuleException) {
                // in case of location remove failed because of delete rule - we don't need to remove anything
            }
            catch (Exception) {
                throw;
            }

            var patient = this.Patient;
            if (patient == null) {
                // A patient is required because its data is copied into every scheduling case.
                throw new InvalidOperationException($"Der Fall '{GetCaption()}' hat keinen Patienten.");
            }

            // Each location gets its own unit of work and transaction, so a failure rolls back
            // only the location being written and rethrows, leaving earlier locations committed.
            var locations = this.GetDataLayer<TZalraviaDataLayer>().GetLocationIdentities(this, true);
            foreach (var locationId in locations) {
                using (UnitOfWork uow = this.GetDataLayer<TZalraviaDataLayer>().GetLocationUnitOfWorkById(locationId)) {
                    try {
                        uow.BeginTransaction();
                        var patientCode = patient.Cargo;
                        DateTime? oldAbreiseTag = null;
                        var standortSpeichern = false;
                        var schedulings = new XPQuery<SchedulingCase>(uow);
                        SchedulingCase patientenfall = null;
                        // Without a Cargo code the scheduling case is found by this case's UOID;
                        // with one, it is looked up by that patient code and the patient's UOID
                        // instead.
                        if (String.IsNullOrEmpty(patientCode)) {
                            _logger.Trace("LocationSerialize - Normale Anlage aus TP.bcl");
                            patientenfall = schedulings.FirstOrDefault(pat => pat.UOID == this.UOID);
                        }
                        else {
                            _logger.Trace("LocationSerialize - Anlage über xMig-Fallmanager Cargo: '{0}'", patientCode);
                            // wir checken hier die PatientUID und die UID des Fall. xMig Fallmanager hat überschreibt die PAtientUID. Wir haben nun die PatientenUID, die Fall-UID und die UID
                            patientenfall = schedulings.FirstOrDefault(pat => pat.PatientCode == patientCode && pat.PatientUOID == pat.UOID && pat.PatientUOID == this.Patient.UOID);
                        }

                        // Only when no match was found and a free appointment was chosen is that
                        // scheduling case taken over by its Identity.
                        if (patientenfall == null && !String.IsNullOrEmpty(this.FreeAppointment)) {
                            // Zuordnung über den Assistenten
                            _logger.Trace("LocationSerialize - Zuordnung über den Assistenten FreeAppointment: '{0}'", this.FreeAppointment);
                            patientenfall = schedulings.FirstOrDefault(pat => pat.Identity == this.FreeAppointment);
                            if (patientenfall != null) {
                                // The chosen scheduling case is re-keyed to this case, and every
                                // plan with its patient code is pointed at this case's UOID; that
                                // sets standortSpeichern, which later marks the templates as
                                // changed in scheduling.
                                patientenfall.UOID = this.UOID;
                                patientCode = patientenfall.PatientCode;

                                var patientenPlanungen = new XPQuery<Scheduling>(uow).Where(planung => planung.PatientCode == patientCode);

                                _logger.Trace("invoicecase: '{0}', userkey: '{1}', location: '{2}', locationUserKey: '{3}', patientcode: '{4}'", UOID, UserKey, Location == null ? "XMIG" : Location.UOID, Location == null ? "XMIG" : Location.UserKey, patientCode);
                                foreach (var planung in patientenPlanungen) {
                                    planung.InvoiceCaseUOID = this.UOID;
                                    standortSpeichern = true;

                                    _logger.Trace("invoicecase: '{0}', userkey: '{1}', location: '{2}', locationUserKey: '{3}', patientcode: '{4}', isSchedulingChanged: '{5}'", UOID, UserKey, Location == null ? "XMIG" : Location.UOID, Location == null ? "XMIG" : Location.UserKey, patientCode, standortSpeichern);
                                }
                            }
                        }

                        // A new scheduling case is chained after the patient's first scheduling
                        // case that has no successor: the new case stores that code as predecessor
                        // and the predecessor gets the new case's patient code as successor.
                        if (patientenfall == null) {
                            // New Patientfall
                            var predeccessorPaientenfaelle = schedulings.Where(pat => pat.PatientUOID == patient.UOID && String.IsNullOrEmpty(pat.SuccessorCode));

                            var predeccessorCode = string.Empty;
                            var predeccessorPaientenfall = predeccessorPaientenfaelle.FirstOrDefault();
                            if (predeccessorPaientenfall != null) {
                                // Staion neu aufnehmen -> es existiet ein Vorgänger ohne Nachfolger
                                predeccessorCode = predeccessorPaientenfall.PatientCode;
                            }

                            patientenfall = new SchedulingCase(uow) {
                                PredecessorCode = predeccessorCode
                            };
                            if (predeccessorPaientenfall != null) {
                                predeccessorPaientenfall.SuccessorCode = patientenfall.PatientCode;
                            }
                        }

                        // From here on the patient code of the matched or new scheduling case is
                        // used, and the old last appointment is kept to detect a change of the end
                        // date.
                        patientCode = patientenfall.PatientCode;
                        oldAbreiseTag = patientenfall.LastAppointment;

                        patientenfall.UOID = this.UOID;
                        patientenfall.LastAppointment = this.LastAppointment;
                        patientenfall.InvoiceCaseUserKey = this.UserKey.Left(10);
                        // Falls back to the creation date; if both are null the cast throws
                        // InvalidOperationException and the location's transaction is rolled back.
                        if (this.FirstAppointment != null) {
                            patientenfall.FirstAppointment = (DateTime)this.FirstAppointment;
                        }
                        else {
                            patientenfall.FirstAppointment = (DateTime)this.CreationDate;
                        }

                        patientenfall.PlanningFilter = this.PlanningFilter;
                        patientenfall.PlanningType = this.PlanningType;

                        patientenfall.BlockingTime1 = this.BlockingTime1;
                        patientenfall.BlockingTime2 = this.BlockingTime2;
                        patientenfall.BlockingTime3 = this.BlockingTime3;
                        patientenfall.BlockingTime4 = this.BlockingTime4;
                        patientenfall.BlockingTime5 = this.BlockingTime5;
                        patientenfall.BlockingTime6 = this.BlockingTime6;

                        // Patient master data is copied on every write, so changes to name,
                        // address, phone or key card reach the scheduling case the next time the
                        // case is serialized.
                        patientenfall.PatientUOID = patient.UOID;
                        patientenfall.Lastname = patient.Lastname;
                        patientenfall.Firstname = patient.Firstname;
                        patientenfall.UserKey = patient.UserKey.Right(8);
                        patientenfall.Birthday = patient.Birthday;

                        patientenfall.Street = patient.Street;
                        patientenfall.Zip = patient.Zip;
                        patientenfall.City = patient.City;

                        patientenfall.Telephone = patient.Telephone;
                        patientenfall.KeyCard = patient.KeyCard;

                        // Only the three known values are mapped; any other value leaves the
                        // scheduling case's previous sex unchanged.
                        if (patient.Sex == DI.Enumerations.Sex.Female) {
                            patientenfall.Sex = Scheduler.Model.Enumerations.Sex.Female;
                        }
                        else if (patient.Sex == DI.Enumerations.Sex.Male) {
                            patientenfall.Sex = Scheduler.Model.Enumerations.Sex.Male;
                        }
                        else if (patient.Sex == DI.Enumerations.Sex.None) {
                            patientenfall.Sex = Scheduler.Model.Enumerations.Sex.None;
                        }

                        // If the stored last appointment was day 10 and the case now says day 12,
                        // every plan of this patient code that ended on day 10 is moved to end on
                        // day 12; nothing moves when either date is missing or both are equal.
                        if (oldAbreiseTag != null) {
                            if (this.LastAppointment != null) {
                                if (oldAbreiseTag.Value != this.LastAppointment.Value) {
                                    var plan = new XPQuery<Scheduling>(uow).Where(planung => planung.ThroughDate == oldAbreiseTag && planung.PatientCode == patientCode);
                                    foreach (var p in plan) {
                                        p.ThroughDate = this.LastAppointment;
                                    }
                                }
                            }
                        }

                        // Unmodified templates are reloaded first, then each is marked modified
                        // with IsSchedulingChanged set from standortSpeichern, so all templates
                        // take the scheduling state with them on the next save.
                        foreach (var leistungsvorlage in this.Leistungsvorlagen) {
                            if (!leistungsvorlage.IsModified) {
                                leistungsvorlage.Reload();
                            }

                            _logger.Trace("Save Item: '{0}', UserKey: '{1}', Quantity: '{2}', isSchedulingChanged: '{3}'", leistungsvorlage.Identity, leistungsvorlage.Kennung, leistungsvorlage.Menge * leistungsvorlage.Faktor, leistungsvorlage.IsSchedulingChanged);
                            leistungsvorlage.IsSchedulingChanged = standortSpeichern;
                            leistungsvorlage.IsModified = true;
                        }
                        // Cargo and FreeAppointment are cleared only after a successful commit, so
                        // a failed location keeps them for a retry.
                        uow.CommitTransaction();
                        Patient.Cargo = string.Empty;
                        FreeAppointment = string.Empty;
                    }
                    catch (Exception) {
                        uow.RollbackTransaction();
                        throw;
                    }
                }
            }
        }
        /// <summary>
        /// The rule's condition is true when this case's scheduling case at that location already
        /// has appointments with its patient code, which blocks removing the case there.
        /// </summary>
        protected override void OnBuildLocationDeletionRules(string locationIdentiy) {
            base.OnBuildLocationDeletionRules(locationIdentiy);

            this.AddLocatioDeletionRule(locationIdentiy, () => {
                var fall = this.GetLocationUnitOfWork(locationIdentiy).Query<SchedulingCase>().FirstOrDefault(pat => pat.UOID == this.UOID);
                return (fall != null && this.GetLocationUnitOfWork(locationIdentiy).Query<Appointment>().Any(t => t.PatientCode == fall.PatientCode));
            }, () => $"Der Fall '{this.GetCaption()}' kann nicht gelöscht werden, da bereits Termine für diese Fall verplant wurden.");
        }

        /// <summary>
        /// Removes this case's scheduling data from each given location; a null list means all
        /// locations returned for the true flag.
        /// </summary>
        protected override void LocationRemove(List<string> locationIdentities) {
            if (locationIdentities == null) {
                locationIdentities = this.GetDataLayer<TZalraviaDataLayer>().GetLocationIdentities(this, true);
            }

            base.LocationRemove(locationIdentities);

            foreach (var locationId in locationIdentities) {
                using (UnitOfWork uow = this.GetDataLayer<TZalraviaDataLayer>().GetLocationUnitOfWorkById(locationId)) {
                    // LocationQueryDelete runs for each location before the transaction is opened.
                    this.LocationQueryDelete(locationId);

                    try {
                        // A transaction is opened only if the unit of work has none yet, so an
                        // open transaction is reused and then committed here.
                        if (!uow.InTransaction) {
                            uow.BeginTransaction();
                        }
                        var schedulings = new XPQuery<SchedulingCase>(uow);
                        var fall = schedulings.FirstOrDefault(pat => pat.UOID == this.UOID);
                        if (fall != null) {
                            // Patient code and predecessor code are read before Delete, because
                            // both are needed afterwards to fix the predecessor and to find the
                            // plans.
                            var patientcode = fall.PatientCode;
                            var predeccessorcode = fall.PredecessorCode;
                            fall.Delete();

                            // Vorgänger patientencode holen und den Nachfolger wieder auf leer setzen
                            if (!string.IsNullOrEmpty(predeccessorcode)) {
                                var predessor = schedulings.FirstOrDefault(pat => pat.PatientCode == predeccessorcode);
                                if (predessor != null) {
                                    // The predecessor stays in place; only its successor link is
                                    // overwritten, and plans of the deleted scheduling case are
                                    // removed below.
                                    predessor.SuccessorCode = "            ";
                                }
                            }

                            // patientencode in der Collection Scheduling suchen und löschen.
                            var plans = new XPQuery<Scheduling>(uow).Where(plan => plan.PatientCode == patientcode);
                            foreach (var pl in plans) {
                                pl.Delete();
                            }
                        }
                        uow.CommitTransaction();
                    }
                    catch (Exception) {
                        uow.RollbackTransaction();
                        throw;
                    }
                }
            }
        }

        /// <summary>
        /// True only in the cloud service environment, for an account that is a member of the
        /// billing service, with a company, for one of the four listed case types, and when the
        /// company's billing settings accept the clearing date and case type.
        /// </summary>
        public virtual bool IsCaseOfAbrechnungsdienst() {
            var result = false;
            if (sytevel.Service.Core.CloudService.CurrentEnvironment.EnvironmentType == sytevel.Common.Core.CloudService.Enumerations.EnvironmentType.CloudService) {
                if (sytevel.Service.Core.CloudService.CurrentEnvironment.GetAccountInfo(this.GetDataLayer().Registration).IsMemberOfAbrechnungsdienst) {
                    if (this.Company != null) {
                        if (this.IsInstanceOf<sytevel.Core.bl.XPO.TZalravia.IC._InsurancePrescription>() || this.IsInstanceOf<sytevel.Core.bl.XPO.TZalravia.IC._AccidentInsurancePrescription>() || this.IsInstanceOf<sytevel.Core.bl.XPO.TZalravia.IC._InsuranceEAP>() || this.IsInstanceOf<sytevel.Core.bl.XPO.TZalravia.IC.SimpleTransitCase>()) {
                            var managingCompany = this.GetManagingCompany();
                            // For the listed case types, a missing managing company or missing
                            // company settings is reported through ExceptionFactory instead of
                            // giving false.
                            ExceptionFactory.ThrowIfEntity(this, managingCompany == null, "Für den Fall '{0}' konnte kein abrechnender Betrieb ermittelt werden.", GetCaption());

                            var companyPreferences = managingCompany.GetCompanyPreferences();
                            ExceptionFactory.ThrowIfEntity(this, companyPreferences == null, "Für den Fall '{0}' konnte kein Rechnungseinstellungen für den abrechnenden Betrieb '{1}' ermittelt werden.", GetCaption(), managingCompany.UserKey);

                            var clearingdate = DateTime.Today;
                            // An unset clearing date is checked as today.
                            if (ClearingDate != null) {
                                clearingdate = ClearingDate.Value;
                            }

                            _logger.Trace("clearingdate: '{0}', companyprefs: '{1}',companyprefs.PredecessorExpiration: '{2}',  companyprefs.PredecessorExpiration: '{3}', companyPreferences.LastAccount: '{4}', companyPreferences.ExcludedCaseTypes: '{5}'", clearingdate, companyPreferences, companyPreferences.Agent, companyPreferences.PredecessorExpiration, companyPreferences.LastAccount, companyPreferences.ExcludedCaseTypes);

                            // Needs an agent, a clearing date after PredecessorExpiration and, if
                            // LastAccount is set, on or before it; e.g. expiration on day 1, last
                            // account on day 30 and clearing on day 15 passes, clearing on day 31
                            // fails.
                            if (companyPreferences.Agent != null) {
                                if (clearingdate > companyPreferences.PredecessorExpiration) {
                                    if (companyPreferences.LastAccount == null || clearingdate <= companyPreferences.LastAccount) {
                                        // An empty ExcludedCaseTypes excludes nothing; otherwise
                                        // the case's ClassID must not appear in that text,
                                        // ignoring case.
                                        if (String.IsNullOrEmpty(companyPreferences.ExcludedCaseTypes) || !companyPreferences.ExcludedCaseTypes.Contains(this.ClassID, StringComparison.OrdinalIgnoreCase)) {
                                            result = true;
                                        }
                                    }
                                }
                            }
                        }
                    }
                    // Logged only for billing service members; all other paths return false
                    // without a log entry.
                    _logger.Debug("IsCaseOfAbrechnungsdienst - InvoiceCase: '{0}', Type: '{1}', Result: '{2}'", this.UOID, this.GetType(), result);
                }
            }
            return result;
        }

        /// <summary>
        /// Used in error messages, e.g. "Fallnummer '123' vom '05.03.2024' an '...'"; a missing
        /// date or payer leaves that part empty.
        /// </summary>
        protected override string GetCaption() {
            return $"Fallnummer '{this.UserKey}' vom '{this.CreationDate?.ToString("dd.MM.yyyy")}' an '{this.PayMaster?.DisplayCaption}'";
        }

        /// <summary>
        /// Base highest flow state; derived cases may override.
        /// </summary>
        protected virtual Int32 GetFlowMaxState() {
            return 2;
        }

        /// <summary>
        /// Attaches one scanned file as the case image: the case must have no image yet and a
        /// patient with a cabinet, checked in that order through ExceptionFactory.
        /// </summary>
        public DocumentFile AddImage(String imageFile) {
            DocumentFile image = null;
            ExceptionFactory.ThrowIf(Image != null, @"Der Verordnung '{0}' wurde bereits ein Image zugeordnet.", DisplayCaption);
            ExceptionFactory.ThrowIf(Patient == null, @"Für die Verordnung '{0}' existiert kein Patient.", DisplayCaption);
            ExceptionFactory.ThrowIf(Patient.Cabinet == null, @"Für den Patienten '{0}' existiert keine Ablagemappe.", Patient.DisplayCaption);
            // Reuses the first member captioned "Verordnungen" and creates that folder only when
            // it is missing.
            var prescriptionsFolder = this.Patient.Cabinet.Members.Where(f => f.Caption == "Verordnungen").FirstOrDefault();
            if (prescriptionsFolder == null) {
                prescriptionsFolder = this.Patient.Cabinet.AddFolder(@"Verordnungen");
            }
            image = prescriptionsFolder.AddDocument<DocumentFile>();
            image.CreateFromFile(imageFile);
            // CreationDate must be set here, since .Value throws InvalidOperationException on
            // null; the final caption combines the short date and RecordNo.
            image.Caption = CreationDate.Value.ToString(@"yyyy-MM-dd");
            image.Caption = string.Format("Vo vom {0} {1}", CreationDate.Value.ToShortDateString(), RecordNo);
            Image = image;
            return image;
        }

        public virtual void PruefeVerjaehrungsfrist() { }

        /// <summary>
        /// A patient is required, and a custom rule returns a message when the creation date is
        /// empty; an empty string means the rule passes.
        /// </summary>
        protected override void OnBuildValidationRules() {
            base.OnBuildValidationRules();

            this.AddRequiredRule(nameof(Patient));

            _logger.Debug("{0} AddValidationRule -> '{1}'", this.GetObjectDescriptor(), CreationDate);
            this.AddValidationRule(nameof(CreationDate), 
                () => {
                    _logger.Debug("{0} ValidationRule -> '{1}'", this.GetObjectDescriptor(), CreationDate);
                    if (CreationDate == null) {
                        return "Bitte geben Sie ein Ausstellungsdatum ein.";
                    }
                    return string.Empty;
                }
            );
        }

        /// <summary>
        /// Builds a plain-text explanation of the price calculation, writes it to a temp file named
        /// by the case UOID, opens it with the shell's associated program and deletes it when that
        /// process exits.
        /// </summary>
        public virtual void ShowBerechnungshilfe() {
            var protokollDatei = System.IO.Path.Combine(System.IO.Path.GetTempPath(), $"PREISERMITTLUNG_{UOID}.txt");

            var info = "Erläuterung der Preisermittlung" + System.Environment.NewLine;
            info = info + "-------------------------------" + System.Environment.NewLine + System.Environment.NewLine;
            info = info + "Patient  : " + Patient?.DisplayCaption + System.Environment.NewLine;
            info = info + "Geburtsdatum  : " +Patient?.Birthday?.ToShortDateString() + System.Environment.NewLine;
            info = info + System.Environment.NewLine;
            info = info + "Verordnung #: " + UserKey + System.Environment.NewLine;
            info = info + "Verordnungsdatum: " + CreationDate?.ToShortDateString() + System.Environment.NewLine;
            info = info + "Erster Termin: " + CheckInDate?.ToShortDateString() + System.Environment.NewLine;
            info = info + "Letzter Termin: " + CheckOutDate?.ToShortDateString() + System.Environment.NewLine;
            info = info + "Preisdatum: " + ReferenceDate?.ToShortDateString() + System.Environment.NewLine;

            // Each template is recalculated in explain mode and its price entries are collected;
            // Union drops entries that are equal to ones already collected.
            var prelist = new List<Leistungsvorlage.PreisInfo>();
            foreach (var lvlg in Leistungsvorlagen) {
                var prlst = lvlg.Calculate(true, "ShowBerechnungshilfe", true);
                prelist = prelist.Union(prlst.ToList()).ToList();
            }

            // Groups the entries by service and lists each group's entries ordered by service
            // date.
            foreach (var leistung in prelist.DistinctBy(pInfo => pInfo.Leistung).Select(pInfo => pInfo.Leistung)) {
                var prlst = prelist.Where(pInfo => pInfo.Leistung == leistung).OrderBy(pInfo => pInfo.Leistungstag);
                info = info + "------------------------------------------------------------------------------------------------------" + Environment.NewLine;
                info = info + "Leistung: '" + leistung + "'" + Environment.NewLine;
                info = info + Environment.NewLine;
                foreach (var pi in prlst) {
                    // Entries with a per-day amount get one block per day with price list, price
                    // formula and tax when the rate is not 0.
                    if (pi.UseEinzelbetrag == true) {
                        info = info + "Leistungstag: '" + pi.Leistungstag?.ToShortDateString() + "'" + Environment.NewLine;
                        if (pi.IsPreisManuell) {
                            info = info + "Preisliste: 'Keine Preisliste', der Preis wurde manuell überschrieben" + Environment.NewLine;
                        }
                        else {
                            info = info + "Preisliste: '" + pi.Preisliste + "', gültig ab '" + pi.PreislisteGueltigAb?.ToShortDateString() + "', Trennung nach '" + pi.PreislisteTrennungNach + "'" + Environment.NewLine;
                        }
                        info = info + string.Format("Einzelpreis: '{0}' * Anzahl pro Einheit '{1}' * Faktor '{2}' = Gesamt: '{3}'", pi.Einzelpreis?.ToString("C2"), pi.VerpackungsEinheit, pi.Faktor, pi.EinzelBetrag?.ToString("C2")) + Environment.NewLine;
                        if (pi.Steuersatz != 0) {
                            info = info + string.Format("Steuersatz: '{0}'", pi.Steuersatz) + Environment.NewLine;
                            info = info + "Steuer: '" + pi.Steuer?.ToString("C2") + "'" + Environment.NewLine;
                        }
                        info = info + Environment.NewLine;
                    }
                    else {
                        if (pi.IsPreisManuell) {
                            info = info + "Preisliste: 'Keine Preisliste', der Preis wurde manuell überschrieben" + Environment.NewLine;
                        }
                        else {
                            info = info + "Preisliste: '" + pi.Preisliste + "', gültig ab '" + pi.PreislisteGueltigAb?.ToShortDateString() + "', Trennung nach '" + pi.PreislisteTrennungNach + "'" + Environment.NewLine;
                        }
                        info = info + string.Format("Einzelpreis: '{0}' * Anzahl pro Einheit '{1}' * Faktor '{2}' * Menge '{3}' = Gesamt: '{4}'", pi.Einzelpreis?.ToString("C2"), pi.VerpackungsEinheit, pi.Faktor, pi.Menge, pi.GesamtBetrag?.ToString("C2")) + Environment.NewLine;
                        if (pi.Steuersatz == 0)
                            break;
                        info = info + string.Format("Steuersatz: '{0}'", pi.Steuersatz) + Environment.NewLine;
                        info = info + "Steuer: '" + pi.Steuer?.ToString("C2") + "'" + Environment.NewLine;
                        break;
                    }
                }
                // Per service the single amounts and taxes are summed, and the highest tax rate is
                // shown when any entry has one.
                info = info + "Gesamtbetrag: '" + prlst.Sum(pInfo => pInfo.EinzelBetrag)?.ToString("C2") + "'" + Environment.NewLine;
                if (prlst.Any(pInfo => pInfo.Steuersatz != 0))
                {
                    info = info + string.Format("Steuersatz: '{0}'", prlst.Max(pInfo => pInfo.Steuersatz)) + Environment.NewLine;
                    info = info + "Steuer: '" + prlst.Sum(pInfo => pInfo.Steuer)?.ToString("C2") + "'" + Environment.NewLine;
                }
            }
            info = info + "------------------------------------------------------------------------------------------------------" + Environment.NewLine;
            info = info + Environment.NewLine;

            // Uses the stored Total, so the footer shows the last calculated case total next to
            // the freshly recalculated entries above.
            info = info + "Gesamtbetrag Verordnung: '" + Total?.ToString("C2") + "'" + Environment.NewLine;
            info = info + Environment.NewLine;

            // The file is written as UTF-8; currency values come from ToString("C2") and so use
            // the current culture.
            File.WriteAllText(protokollDatei, info, Encoding.UTF8);
            Process openProtokoll = new Process();
            openProtokoll.StartInfo = new ProcessStartInfo { UseShellExecute = true };
            openProtokoll.StartInfo.FileName = protokollDatei;
            openProtokoll.EnableRaisingEvents = true;
            openProtokoll.Start();
            openProtokoll.Exited += delegate {
                File.Delete(protokollDatei);
            };
        }

        /// <summary>
        /// Returns the check-out date when set, else the creation date; CreationDate must be set
        /// even when CheckOutDate is, since .Value is read first.
        /// </summary>
        public virtual DateTime GetLetzterTermin()
        {
            var aTermin = this.CreationDate.Value;
            if (this.CheckOutDate != null)
            {
                aTermin = this.CheckOutDate.Value;
            }
            return aTermin;
        }

        /// <summary>
        /// Runs only the verify rules for the given flow state: rules are cleared, the verify rules
        /// built and validated, and the finally block clears them again even when Validate throws.
        /// </summary>
        public void VerifyCase(Int32 flowState) {
            try {
                this.ResetValidationRules();
                this.OnBuildVerifyCaseRules(flowState);
                this.Validate();
            }
            finally {
                this.ResetValidationRules();
            }
        }

        protected override String GetRuleViolationObjectDescription() {
            return $"Betroffene Verordnung: '{DisplayCaption}'";
        }

        protected virtual void OnBuildVerifyCaseRules(Int32 flowState) {
            // With the base FlowMaxState of 2, the rules are added only for flow state 1; a
            // derived case whose maximum is 1 gets none.
            if (flowState == 1 && flowState != this.FlowMaxState) {
                // Collects the validation errors of every template into one message separated by
                // blank lines; an empty result means no error.
                this.AddValidationRule(nameof(Einzelfallnachweise),
                    () => {
                        var errorsTexts = new List<string>(Leistungsvorlagen.ToList().SelectMany(lv => ((ISupportValidate)lv).GetValidationErrors(String.Empty)).Select((String errors) => errors));
                        return String.Join(Environment.NewLine + Environment.NewLine, errorsTexts);
                    });

                this.AddValidationRule(nameof(Einzelfallnachweise),
                    () => {
                        var errorsTexts = new List<string>(Einzelfallnachweise.ToList().SelectMany(lv => ((ISupportValidate)lv).GetValidationErrors(String.Empty)).Select((String errors) => errors));
                        return String.Join(Environment.NewLine + Environment.NewLine, errorsTexts);
                    });

                // Checks per service that there are at least as many single records as the
                // templates' summed quantity, e.g. templates of 6 and 4 for one service need 10
                // records, so 8 records give an error.
                this.AddValidationRule(nameof(Einzelfallnachweise),
                    () => {
                        var evns = this.Einzelfallnachweise.ToList();
                        // No records at all is an error only when
                        // IsEinzelfallnachweiseErforderlich is true, which the base class returns
                        // false for.
                        if (!evns.Any()) {
                            if (this.IsEinzelfallnachweiseErforderlich()) {
                                return "Es wurden keine Einzelfallnachweise erfasst.";
                            }
                            return string.Empty;
                        }
                        var errors = new List<string>();
                        var leistungsvorlagen = this.Leistungsvorlagen.ToList();
                        foreach (var leistung in leistungsvorlagen.Select(lv => lv.Leistung).Distinct().ToList()) {
                            var mengeIV = leistungsvorlagen.Where(lv => lv.Leistung == leistung).Sum(lv => lv.Menge);
                            var nachweise = evns.Where(e => e.Leistung == leistung).Count();
                            if (mengeIV > nachweise) {
                                errors.Add($"Für die Leistung '{leistung?.UserKey}' ist die Anzahl '{nachweise}' der erfassten Einzelnachweise kleiner als die Menge '{mengeIV}' in den Leistungsvorlagen.");
                            }
                        }
                        if (errors.Any()) {
                            return String.Join(Environment.NewLine + Environment.NewLine, errors);
                        }
                        return string.Empty;
                    });
            }
        }

        /// <summary>
        /// Base cases never require single service records; derived cases may override.
        /// </summary>
        public virtual bool IsEinzelfallnachweiseErforderlich() {
            return false;
        }

        /// <summary>
        /// Null when the case has no patient.
        /// </summary>
        public virtual DateTime? GetGeburtsdatum() {
            return Patient?.Birthday;
        }

        /// <summary>
        /// A new record is only marked deleted in the current session and the method returns before
        /// reloading; a stored record is deleted and committed at once in its own unit of work.
        /// </summary>
        public void DeleteEinzelfallnachweis(Einzelfallnachweis einzelfallnachweis) {
            var identity = einzelfallnachweis.Identity;
            if (einzelfallnachweis.IsNewObject) {
                einzelfallnachweis.Delete();
                _logger.Debug("DeleteEinzelfallnachweis -> Einzelfallnachweis: '{0}', Datum: '{1}', Leistung: '{2}', Behandler: '{3}' als gelöscht markiert", einzelfallnachweis.Identity, einzelfallnachweis.Datum, einzelfallnachweis.Leistung?.UserKey, einzelfallnachweis.Behandler?.UserKey);
                return;
            } 
            else {
                // The delete is committed independently of the case's session, so it stays even if
                // the case's own changes are later discarded.
                using (XPUnitOfWork uow = this.GetDataLayer().CreateUnitOfWork()) {
                    var evn = uow.GetEntityByKey<Einzelfallnachweis>(identity);
                    ExceptionFactory.ThrowIfEntityIsNull(evn, "Es existiert kein Einzelfallnachweis mit der Identität '{0}'.", identity);
                    evn.Delete();
                    uow.CommitChanges();
                    _logger.Debug("DeleteEinzelfallnachweis -> Einzelfallnachweis: '{0}', Datum: '{1}', Leistung: '{2}', Behandler: '{3}' gelöscht", einzelfallnachweis.Identity, einzelfallnachweis.Datum, einzelfallnachweis.Leistung?.UserKey, einzelfallnachweis.Behandler?.UserKey);
                }
            }
            // Reloads the collection so the record deleted in the separate unit of work disappears
            // from this case.
            this.Einzelfallnachweise.Reload();
        }

        /// <summary>
        /// Adds one record to every template that still has room (fewer records than Menge); with
        /// template A at 3 of 3 and B at 2 of 5 only B gets a record.
        /// </summary>
        public IEnumerable<Einzelfallnachweis> AddEinzelfallnachweise(sytevel.Core.bl.XPO.TZalravia.DI.Provider behandler, DateTime leistungstag, string begruendung = "") {
            ExceptionFactory.ThrowIf(!this.Leistungsvorlagen.Any(lv => lv.Einzelfallnachweise.Count < lv.Menge), "Es können keine weiteren Einzelfallnachweise zugeordnet werden.");

            var lvs = this.Leistungsvorlagen.Where(lv => lv.Einzelfallnachweise.Count < lv.Menge).ToList();
            var evns = new List<Einzelfallnachweis>();
            foreach (var lv in lvs) {
                var evn = this.AddEinzelfallnachweis(lv, behandler, leistungstag, begruendung);
                if (!evns.Contains(evn)) {
                    evns.Add(evn);
                }
            }

            return evns;
        }

        public Einzelfallnachweis AddEinzelfallnachweis(Item leistung, sytevel.Core.bl.XPO.TZalravia.DI.Provider behandler, DateTime leistungstag, string begruendung = "") {
            // Uses the first template for this item that still has room; if there is none the
            // error is raised before anything is created. A null item matches templates without an
            // item.
            ExceptionFactory.ThrowIf(!this.Leistungsvorlagen.Any(lv => lv.Leistung == leistung && lv.Einzelfallnachweise.Count < lv.Menge), "Es können keine weiteren Einzelfallnachweise für die Leistung '{0}' zugeordnet werden.", leistung?.UserKey);

            var leistungsvorlage = this.Leistungsvorlagen.FirstOrDefault(lv => lv.Leistung == leistung && lv.Einzelfallnachweise.Count < lv.Menge);
            return this.AddEinzelfallnachweis(leistungsvorlage, behandler, leistungstag, begruendung);
        }

        public Einzelfallnachweis AddEinzelfallnachweis(Leistungsvorlage leistungsvorlage, sytevel.Core.bl.XPO.TZalravia.DI.Provider behandler, DateTime leistungstag, string begruendung = "") { 
            // Created through the unit of work and linked to this case; the item comes from the
            // template, so a null template leaves the item null.
            Einzelfallnachweis evn = this.GetXPUnitOfWork().CreateEntity<Einzelfallnachweis>();
            evn.Verordnung = this;

            evn.Leistungsvorlage = leistungsvorlage;

            evn.Leistung = leistungsvorlage?.Leistung;
            evn.Behandler = behandler;
            evn.Begruendung = begruendung;
            evn.Datum = leistungstag;
            // The record is calculated first and then the case's first and last service dates are
            // recalculated, so the new date is part of that result.
            evn.Calculate();
            this.UpdateErsterUndLetzterLeistungtag();

            // The template is recalculated afterwards with its new number of records.
            evn.Leistungsvorlage?.Calculate(true, "einzelfallnachweis");

            _logger.Debug($"AddEinzelfallnachweis -> Einzelfallnachweis: '{evn.Identity}', Datum: '{evn.Datum}', Leistung: '{evn.Leistung?.UserKey}', Leistungsvorlage: '{evn.Leistungsvorlage?.Kennung}', Behandler: '{evn.Behandler?.UserKey}', Begruendung: '{evn.Begruendung}'");

            return evn;
        }

        /// <summary>
        /// Creates a template for this case; frequency, units and factor are stored as given.
        /// </summary>
        public virtual Leistungsvorlage AddLeistungsvorlage(Item leistung, double menge, string frequency, double einheiten = 1, double faktor = 1, decimal einzelpreis = 0) {
            var count = Leistungsvorlagen.Count;

            var leistungsvorlage = this.GetXPUnitOfWork().CreateEntity<Leistungsvorlage>();
            leistungsvorlage.Verordnung = this;
            leistungsvorlage.Leistung = leistung;
            leistungsvorlage.Menge = menge;
            leistungsvorlage.Frequenz = frequency;
            leistungsvorlage.Einheiten = einheiten;
            leistungsvorlage.Faktor = faktor;
            // A unit price of 0 means no override: the template keeps its price list price and is
            // not flagged as changed.
            if (einzelpreis != 0) {
                leistungsvorlage.Einzelpreis = einzelpreis;
                leistungsvorlage.IsEinzelpreisGeaendert = true;
            }

            foreach (var l in Leistungsvorlagen) {
                _logger.Debug("AddLeistungsvorlage -> '{0}'", l);
            }

            _logger.Debug($"AddLeistungsvorlage -> Leistungsvorlage: '{leistungsvorlage.Identity}', Leistung: '{leistungsvorlage.Leistung?.UserKey}', Menge: '{leistungsvorlage.Menge}', Einheiten: '{leistungsvorlage.Einheiten}', Faktor: '{leistungsvorlage.Faktor}', Einzelpreis: '{leistungsvorlage.Einzelpreis}'");
            return leistungsvorlage;
        }

        /// <summary>
        /// Sets CheckInDate and CheckOutDate to the earliest and latest service date among the
        /// single records.
        /// </summary>
        public virtual void UpdateErsterUndLetzterLeistungtag() {
            var evns = this.Einzelfallnachweise.ToList();
            var ersterLeistungstag = evns.OrderBy(e => e.Datum).Select(e => e.Datum).FirstOrDefault();
            var letzterLeistungstag = evns.OrderByDescending(e => e.Datum).Select(e => e.Datum).FirstOrDefault();

            var vorherErsterLeistungstag = this.CheckInDate;
            var vorherLetzterLeistungstag = this.CheckOutDate;

            // When no first service date is found, the check-in falls back to the creation date
            // and then to the receipt date, and the check-out equals the check-in.
            if (ersterLeistungstag == null) {
                if (this.CreationDate != null) {
                    CheckInDate = this.CreationDate;
                }
                else {
                    CheckInDate = ReceiptDate;
                }
            }
            else {
                CheckInDate = ersterLeistungstag;
            }

            if (letzterLeistungstag == null) {
                CheckOutDate = CheckInDate;
            }
            else {
                CheckOutDate = letzterLeistungstag;
            }

            // Logged only when either date actually changed.
            if (vorherErsterLeistungstag != CheckInDate || vorherLetzterLeistungstag != CheckOutDate) {
                _logger.Debug("{0} UpdateErsterUndLetzterLeistungtag -> ReceiptDate: '{1}', Verordnungsdatum: '{2}', Erster Leistungstag: '{3}', Letzter Leistungstag: '{4}'", this, this.ReceiptDate, this.CreationDate, CheckInDate, CheckOutDate);
            }
        }

        /// <summary>
        /// Returns the patient's appointment queries for a location, limited to the range from the
        /// creation date (or today) to an end date; null when there is no patient.
        /// </summary>
        public IEnumerable<IQueryable<Appointment>> GetTermine(String standortIdentity, bool useFallbezogen = false) {
            var vonDatum = DateTime.Today;
            if (this.CreationDate != null) {
                vonDatum = this.CreationDate.Value;
            }

            var bisDatum = DateTime.Today;
            // The end is the check-out date for a billed case without clearing date, the clearing
            // date when set, and today otherwise; e.g. flow state 1, no clearing date and
            // check-out on day 20 gives day 20.
            if (((Int32)this.Flowstate) >= 1 && this.ClearingDate == null && this.CheckOutDate != null) {
                bisDatum = this.CheckOutDate.Value;
            }
            else if (this.ClearingDate != null) {
                bisDatum = this.ClearingDate.Value;
            }

            // With useFallbezogen only appointments whose planning case has this case's UOID are
            // kept.
            if (useFallbezogen) {
                var patient = this.Patient;
                if (patient == null) {
                    return null;
                }
                return patient.GetTermine(standortIdentity).Select(q => q.Where(t => t.StartDate >= vonDatum && t.StartDate <= bisDatum && t.Planungsfall.UOID == this.UOID));
            }
            else {
                var patient = this.Patient;
                if (patient == null) {
                    return null;
                }
                return patient.GetTermine(standortIdentity).Select(q => q.Where(t => t.StartDate >= vonDatum && t.StartDate <= bisDatum));
            }
        }

        /// <summary>
        /// Merges the appointment queries for an empty location identity and keeps only
        /// appointments marked as used by this case, ordered by start.
        /// </summary>
        public IEnumerable<Appointment> GetUebertrageneTermine() {
            var termin = this.GetTermine(String.Empty).ToMergedList().Where(t => t.UsedByInvoiceCaseID == this.UOID).OrderBy(t => t.StartDateTime);
            return termin.ToList();
        }

        /// <summary>
        /// Recomputes the case amounts; isCallback true uses the templates' current amounts instead
        /// of recalculating each template.
        /// </summary>
        public virtual void Calculate(bool isCallback) {
            // Reloads the transit items so amounts changed elsewhere are included.
            this.TransitItemSet.Reload();
            // Without transit items the co-payment, expenses and payments keep their current
            // values and only Total and Tax are recalculated.
            if (this.TransitItemSet.Count > 0) {
                decimal? vicoPaySum = 0;
                decimal? vicoPayReceived = 0;
                decimal? exspenses = 0;
                decimal? payments = 0;
                foreach (var tranitItem in TransitItemSet) {
                    // AHB and HV co-payment items add their totals and received amounts to the
                    // running co-payment sums.
                    if (tranitItem.CalculationMode == TransitItemCalculationMode.Eigenanteil_AHB || tranitItem.CalculationMode == TransitItemCalculationMode.Eigenanteil_HV) {
                        vicoPaySum = vicoPaySum + tranitItem.Total;
                        vicoPayReceived = vicoPayReceived + tranitItem.Received;
                    }
                    else if (tranitItem.CalculationMode == TransitItemCalculationMode.Eigenanteil_ambulant) {
                        // An ambulant co-payment item sets the running sums to the stored
                        // CoPaymentTotal and CoPaymentReceived instead of adding to them.
                        vicoPaySum = CoPaymentTotal;
                        vicoPayReceived = CoPaymentReceived;
                    }
                    else if (tranitItem.CalculationMode != TransitItemCalculationMode.Eigenanteil_ambulant) {
                        // Other items are split by the sign of SigningFactor: negative goes to
                        // Payments, positive to Expenses and zero to neither; totals of 100 with
                        // factor 1 and 30 with factor -1 give Expenses 100 and Payments 30.
                        if (tranitItem.SigningFactor < 0) {
                            payments = payments + tranitItem.Total;
                        }
                        else if (tranitItem.SigningFactor > 0) {
                            exspenses = exspenses + tranitItem.Total;
                        }
                    }
                }
                CoPaymentTotal = vicoPaySum;
                CoPaymentReceived = vicoPayReceived;

                Expenses = exspenses;
                Payments = payments;

                _logger.Debug("{0} Calculate -> CoPaymentTotal: '{1}', CoPaymentReceived: '{2}', Expenses: '{3}', Payments: '{4}'", this, vicoPaySum, vicoPayReceived, exspenses, payments);
            }
            decimal? invoiceCaseBetrag = 0;
            decimal? invoiceCaseSteuer = 0;
            decimal? invoiceCaseBetragOhneSteuer = 0;
            foreach (var leistungsvorlage in Leistungsvorlagen) {
                if (!isCallback) {
                    leistungsvorlage.Calculate(false, "_InvoiceCase");
                }
                else {
                    _logger.Debug("{0} Calculate -> skipped Recalculate '{1}'", this.DisplayCaption, isCallback);
                }
                // These are nullable sums, so a single template with a null amount makes the whole
                // total null.
                invoiceCaseBetrag = invoiceCaseBetrag + leistungsvorlage.Betrag;
                invoiceCaseSteuer = invoiceCaseSteuer + leistungsvorlage.Steuer;
                invoiceCaseBetragOhneSteuer = invoiceCaseBetragOhneSteuer + leistungsvorlage.BetragOhneSteuer;
            }
            Total = invoiceCaseBetrag;
            Tax = invoiceCaseSteuer;

            _logger.Debug("{0} Calculate -> Total: '{1}', Tax: '{2}', TotalExclusiveTax: '{3}'", this, invoiceCaseBetrag, invoiceCaseSteuer, invoiceCaseBetragOhneSteuer);

            // Compares the net from Total minus Tax with TotalExclusiveTax; with Total 119 and Tax
            // 19 both give 100 and the difference is 0.
            var gesamtBetrag = Total - Tax;
            var gesamtBetragOhneSteuer = gesamtBetrag - TotalExclusiveTax;

            ExceptionFactory.ThrowIf(gesamtBetragOhneSteuer != null && !gesamtBetragOhneSteuer.Value.IsNull(), @"Summe aus Netto '{0}' und Mehrwertsteuer '{1}' ungleich Brutto '{2}'.", TotalExclusiveTax, Tax, Total);
        }
        /// <summary>
        /// Creates a transit item in the unit of work, linked to this case, with the given mode and
        /// description.
        /// </summary>
        public TransitItem AddTransitItem(TransitItemCalculationMode transitItemCalculationMode, string beschreibung) {
            TransitItem transitItem = this.GetXPUnitOfWork().CreateEntity<TransitItem>();
            transitItem.InvoiceCase = this;
            transitItem.CalculationMode = transitItemCalculationMode;
            transitItem.Description = beschreibung;
            return transitItem;
        }

        /// <summary>
        /// Finds or creates the patient's open co-payment case and moves the co-payment transit
        /// items of this case into it, working in a separate unit of work committed at the end.
        /// </summary>
        public SimpleTransitCase CreateEigenanteilsFall() {
            // create eigenanteilsfall
            var eigenanteilsfallUID = String.Empty;
            // Patient and case are loaded again inside the separate unit of work, so the changes
            // there are committed together and do not depend on unsaved changes of the current
            // session.
            using (XPUnitOfWork uow = this.GetDataLayer().CreateUnitOfWork())
            {
                var patient = uow.GetEntityByKey<sytevel.Core.bl.XPO.TZalravia.DI.Patient>(this.Patient.UOID);
                var leistungsfall = uow.GetEntityByKey<_InvoiceCase>(this.UOID);

                // An open co-payment case (flow state Not_Cleared) of the patient is reused; only
                // when none exists is a new one added with the patient as payer and this case's
                // company.
                var proforma = patient.Cases.OfType<SimpleTransitCase>().Where(c => c.Flowstate == Enumerations.Flowstate.Not_Cleared).FirstOrDefault();
                if (proforma == null) {
                    proforma = patient.AddCase<SimpleTransitCase>(DocumentType.Eigenanteilsrechnung);
                    proforma.PayMaster = patient;
                    proforma.Company = leistungsfall.Company;

                    _logger.Debug("CreateEigenanteilsFall -> '{0}', neuen Eigenanteilsfall erstellt: '{1}'", leistungsfall.DisplayCaption, proforma.UOID);
                }
                else {
                    _logger.Debug("CreateEigenanteilsFall -> '{0}', bestehenden Eigenanteilsfall gefunden: '{1}'", leistungsfall.DisplayCaption, proforma.UOID);
                }

                // Insurance cases first create their co-payment transit item, with a description
                // chosen by the case type, before the items are moved.
                if (leistungsfall.IsInstanceOf<_InsuranceInvoiceCase>()) {
                    var taggenau = ((_InsuranceInvoiceCase)leistungsfall);
                    if (taggenau.IsInstanceOf<_InsuranceEAP>()) {
                        taggenau.CreateEigenanteilsTransitItem("Eigenanteil nach § 40 SGB V");
                    }
                    else if (taggenau.IsInstanceOf<_LinearCase>()) {
                        taggenau.CreateEigenanteilsTransitItem("Eigenanteil nach § 39 SGB V");
                    }
                    else {
                        taggenau.CreateEigenanteilsTransitItem("Eigenanteil nach § 32 SGB V");
                    }
                }

                // move CoPayment transitems to proforma
                foreach (var transitItem in leistungsfall.TransitItemSet) {
                    // Only transit items whose mode value is at most 19 are carried to the
                    // co-payment case; all others stay on this case.
                    if ((Int32)transitItem.CalculationMode <= 19) {
                        transitItem.Carry(proforma);
                        _logger.Debug("CreateEigenanteilsFall -> '{0}', Carry TransitItem: '{1}'", leistungsfall.DisplayCaption, transitItem.UOID);
                    }
                }

                // commit
                _logger.Debug("CreateEigenanteilsFall -> '{0}', Änderungen speichern'", leistungsfall.DisplayCaption);
                uow.CommitChanges();
                eigenanteilsfallUID = proforma.UOID;
            }
            // The co-payment case is read back into this case's session by its UOID after the
            // commit.
            var result = this.Session.GetEntityByKey<SimpleTransitCase>(eigenanteilsfallUID);
            if (result != null) {
                // Counts the outstanding balance as received, e.g. received 10 and balance 5 give
                // 15; if either value is null the result is null.
                this.CoPaymentReceived = CoPaymentReceived + CoPaymentBalance;

                // forcing recalculate
                var isReadOnl = IsReadOnly;
                // IsReadOnly is cleared only for the recalculation and restored in finally, even
                // if Calculate throws.
                try {
                    IsReadOnly = false;
                    this.Calculate(false);
                }
                finally {
                    IsReadOnly = isReadOnl;
                }
                return result;
            }
            return null;
        }
        /// <summary>
        /// Asks every template to refresh its price list; called from OnPropertyChanged.
        /// </summary>
        protected void UpdatePreisliste() {
            foreach (var lv in this.Leistungsvorlagen) {
                lv.UpdatePreisliste();
            }
        }

        /// <summary>
        /// Base cases have no percentage co-payment and no prescription fee, both zero; derived
        /// cases may override.
        /// </summary>
        protected virtual decimal GetProzentualeZuzahlung() {
            return decimal.Zero;
        }

        public virtual decimal GetZuzahlungVerordnungsgebuehr() {
            return decimal.Zero;
        }

        /// <summary>
        /// True when the case has at least one single service record.
        /// </summary>
        public bool HasEinzelfallnachweise() {
            var result = this.Einzelfallnachweise.Any();
            _logger.Debug("HasEinzelfallnachweise -> result: '{0}'", result);
            return result;
        }

        /// <summary>
        /// Base cases need no co-payment; derived cases may override.
        /// </summary>
        public virtual bool IsZuzahlungErforderlich() {
            return false;
        }
    } // IC._InvoiceCase
}
#pragma warning restore 1591
