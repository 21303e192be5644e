/*
 * An XPO persistent entity that records one dated service line of an invoice case. It stores the
 * date, a reason text, the unit price, a gross amount, the tax included in it, the tax rate and a
 * co-payment, and it links to the case, the service template, the price list, the item, the
 * provider and a commission position. Calculate takes the price either from the template, when its
 * price was changed, or from the price list that the case's price group picks for the relevant
 * dates. It scales the price by units and factor, extracts the included tax, stores the values and
 * then calls CalculateZuzahlung, which reads those stored values. Deletion rules block removal
 * once the case is billed or a commission position exists; after deletion the case and the
 * template are recalculated. The date rules check every entry of the same case, not only this one.
 */
namespace sytevel.Core.bl.XPO.TZalravia.IC
{
    using DevExpress.Xpo;

    using NLog;

    using sytevel.Common;
    using sytevel.Common.Core.Xpo.Attributes;
    using sytevel.Common.Core.Xpo.Extensions;
    using sytevel.Common.Extensions;
    using sytevel.Service.SYREVAN.Abstractions;

    using System;
    using System.Linq;

    using RS = sytevel.Core.bl.XPO.TZalravia.RS;
    using TZalravia = sytevel.Core.bl.XPO.TZalravia;

    /// <summary>
    /// EntityChild names _InvoiceCase and the Verordnung member as this entity's parent, and
    /// Persistent maps the class to the Einzelfallnachweis table.
    /// </summary>
    [EntityChild(typeof(TZalravia.IC._InvoiceCase), "Verordnung")]
    [DSGVOExport("Leistungstermin")]
    [Persistent("Einzelfallnachweis")]
    public class Einzelfallnachweis : TZalravia.DB.DBNetEntity, IEinzelnachweis
    {
        #region fields

        #region private logger fields

        /// <summary>
        /// Receives the Debug traces written by Calculate, CalculateZuzahlung and
        /// RemoveUebertragungFromTermin.
        /// </summary>
        private static readonly Logger _logger = LogManager.GetCurrentClassLogger();

        #endregion private logger fields

        #region private fields

        /// <summary>
        /// The backing fields below are only written through SetPropertyValue in the property
        /// setters, so XPO records each change for saving.
        /// </summary>
        private DateTime? _datum = null;

        private string _begruendung = null;

        private decimal _einzelpreis = 0;

        private decimal _betrag = 0;

        private decimal _steuer = 0;

        /// <summary>
        /// Tax rate as a percentage, held as double; Calculate converts it to decimal before any
        /// arithmetic with the money fields.
        /// </summary>
        private double _steuersatz = 0;

        private decimal _zuzahlung = 0;

        private bool _isProvisionsabrechnungErstellt = false;

        private _InvoiceCase _verordnung = null;

        private Leistungsvorlage _leistungsvorlage = null;

        private RS.PriceList _preisliste = null;

        private TZalravia.RS.Item _leistung = null;

        private TZalravia.DI.Provider _behandler = null;

        private TZalravia.CS.Provisionsabrechnungsposition _provisionsabrechnungsposition = null;

        #endregion private fields

        #endregion fields

        #region explicit iplmentations

        #region IEinzelnachweis

        /// <summary>
        /// The interface exposes a non-nullable date, so an entry with no date is reported as
        /// DateTime.MinValue instead of null.
        /// </summary>
        DateTime IEinzelnachweis.Datum => this.Datum ?? DateTime.MinValue;

        string IEinzelnachweis.Begruendung => this.Begruendung;

        #endregion IEinzelnachweis

        #endregion explicit iplmentations

        #region public members

        #region public methods

        /// <summary>
        /// Berechnet den <see cref="Einzelpreis"/>, <see cref="Steuersatz"/>, <see cref="Steuer"/> und den <see cref="Betrag"/> für den Einzelfallnachweis.
        /// </summary>
        public void CalculateFromTZalravia()
        {
            // Delegates fully to Calculate, so its read-only early return and its exceptions for a
            // missing case or template apply here unchanged.
            this.Calculate();
        }

        #endregion public methods

        #region public properties

        #region persistent

        /// <summary>
        /// The column type is date, so only the day is kept; RemoveUebertragungFromTermin compares
        /// this value with appointment start dates, and the validation rules compare it with
        /// DateTime.Today.
        /// </summary>
        [sytevel.Common.Core.Xpo.Attributes.DSGVOExport(nameof(Datum))]
        [Persistent(nameof(Datum))]
        [DbType("date")]
        public DateTime? Datum { get => this._datum; set => this.SetPropertyValue(nameof(this.Datum), ref this._datum, value); }

        /// <summary>
        /// The column is limited to 30 characters; the last two validation rules also reject ';'
        /// and '=' in this text.
        /// </summary>
        [Persistent(nameof(Begruendung))]
        [Size(30)]
        public string Begruendung { get => this._begruendung; set => this.SetPropertyValue(nameof(this.Begruendung), ref this._begruendung, value); }

        [Persistent(nameof(Einzelpreis))]
        public decimal Einzelpreis { get => this._einzelpreis; set => this.SetPropertyValue(nameof(this.Einzelpreis), ref this._einzelpreis, value); }

        /// <summary>
        /// Gross amount: Calculate derives Steuer as the share of tax already contained in it, not
        /// as an addition on top.
        /// </summary>
        [Persistent(nameof(Betrag))]
        public decimal Betrag { get => this._betrag; set => this.SetPropertyValue(nameof(this.Betrag), ref this._betrag, value); }

        [Persistent(nameof(Steuer))]
        public decimal Steuer { get => this._steuer; set => this.SetPropertyValue(nameof(this.Steuer), ref this._steuer, value); }

        [Persistent(nameof(Steuersatz))]
        public double Steuersatz { get => this._steuersatz; set => this.SetPropertyValue(nameof(this.Steuersatz), ref this._steuersatz, value); }

        [Persistent(nameof(Zuzahlung))]
        public decimal Zuzahlung { get => this._zuzahlung; set => this.SetPropertyValue(nameof(this.Zuzahlung), ref this._zuzahlung, value); }

        /// <summary>
        /// Read by the second deletion rule; nothing in this class sets it to true.
        /// </summary>
        [Persistent(nameof(IsProvisionsabrechnungErstellt))]
        public bool IsProvisionsabrechnungErstellt { get => this._isProvisionsabrechnungErstellt; set => this.SetPropertyValue(nameof(this.IsProvisionsabrechnungErstellt), ref this._isProvisionsabrechnungErstellt, value); }

        /// <summary>
        /// Net amount, derived on each read from the stored gross amount and tax; it is not saved.
        /// For example, 55.55 gross with 8.87 tax gives 46.68.
        /// </summary>
        [NonPersistent]
        public decimal BetragOhneSteuer => this.Betrag - this.Steuer;

        #endregion persistent

        #region non-persistent

        #endregion non-persistent

        #region associations

        /// <summary>
        /// ExplicitLoading(1) asks XPO to load the referenced object one level deep together with
        /// this entry; Calculate, the rules and the caption read these references directly.
        /// </summary>
        [ExplicitLoading(1)]
        [Association]
        public _InvoiceCase Verordnung { get => this._verordnung; set => this.SetPropertyValue(nameof(this.Verordnung), ref this._verordnung, value); }

        [ExplicitLoading(1)]
        [Association]
        public Leistungsvorlage Leistungsvorlage { get => this._leistungsvorlage; set => this.SetPropertyValue(nameof(this.Leistungsvorlage), ref this._leistungsvorlage, value); }

        [ExplicitLoading(1)]
        [Association]
        public RS.PriceList Preisliste { get => this._preisliste; set => this.SetPropertyValue(nameof(this.Preisliste), ref this._preisliste, value); }

        [ExplicitLoading(1)]
        [Association]
        public TZalravia.RS.Item Leistung { get => this._leistung; set => this.SetPropertyValue(nameof(this.Leistung), ref this._leistung, value); }

        [ExplicitLoading(1)]
        [Association]
        public TZalravia.DI.Provider Behandler { get => this._behandler; set => this.SetPropertyValue(nameof(this.Behandler), ref this._behandler, value); }

        /// <summary>
        /// One-to-one style reference to a commission position; OnBuildOnDeletedActions clears that
        /// position's back-reference when this entry is deleted.
        /// </summary>
        [Association("Einzelfallnachweis-Provisionsabrechnungsposition")]
        public TZalravia.CS.Provisionsabrechnungsposition Provisionsabrechnungsposition { get => this._provisionsabrechnungsposition; set => this.SetPropertyValue(nameof(this.Provisionsabrechnungsposition), ref this._provisionsabrechnungsposition, value); }

        #region inverse

        /// <summary>
        /// XPO pairs association members by name, and this name is the reverse of the one above, so
        /// this private collection belongs to a separate association with
        /// Provisionsabrechnungsposition.
        /// </summary>
        [Association("Provisionsabrechnungsposition-Einzelfallnachweis")]
        private XPCollection<TZalravia.CS.Provisionsabrechnungsposition> _Provisionsabrechnungspositionen => this.GetCollection<TZalravia.CS.Provisionsabrechnungsposition>(nameof(this._Provisionsabrechnungspositionen));

        #endregion inverse

        #endregion associations

        #endregion public properties

        #endregion public members

        #region XPO overrides

        #region constructor

        /// <summary>
        /// XPO requires this constructor so that loaded and newly created instances are bound to a
        /// session.
        /// </summary>
        public Einzelfallnachweis(Session session) : base(session)
        {
        }

        #endregion constructor

        #region methods

        #region initialization

        protected override void Default()
        {
            // Base defaults run first, and the money fields are then reset through their setters
            // so that XPO tracks the zero values.
            base.Default();

            // Initialisiere die Geldbeträge (und Steuer).
            this.Einzelpreis = decimal.Zero;
            this.Betrag = decimal.Zero;
            this.Steuer = decimal.Zero;
            this.Steuersatz = 0;

            // Initialisiere die Zuzahlung.
            this.Zuzahlung = decimal.Zero;
        }

        protected override string GetClassID()
        {
            // Returns a constant string to the base entity for every instance of this type.
            return "IC2";
        }

        #endregion initialization

        #region koopierungsmethoden

        /// <summary>
        /// Ermittelt den Einzelpreis und den Betrag an Hand der <see cref="RS.PriceList"/> und des <see cref="sytevel.Core.bl.XPO.TZalravia.RS.Item"/> der <see cref="Leistungsvorlage"/>.
        /// </summary>
        public void Calculate()
        {
            // An entry on a read-only case keeps its stored values; the method returns before the
            // null checks, so it does not throw even if the template is missing.
            if (this.Verordnung?.IsReadOnly == true)
            {
                return;
            }

            // Both checks throw instead of calculating partial values; the messages include the
            // entry's Identity to help locate it.
            ExceptionFactory.ThrowIf(this.Verordnung == null, $"Ohne Verordnung kann der Einzelfallnachweis '{this.Identity}' nicht berechnet werden.");
            ExceptionFactory.ThrowIf(this.Leistungsvorlage == null, $"Ohne Leistungsvorlage kann der Einzelfallnachweis '{this.Identity}' nicht berechnet werden.");

            // These four dates are only used when the price list has to be looked up through the
            // case's price group.
            var einzelfallnachweisDatum = this.Datum;
            var checkinDate = this.Verordnung.CheckInDate;
            var checkoutDate = this.Verordnung.CheckOutDate;
            var creationDate = this.Verordnung.CreationDate;
            // Set on both branches and then stored in this.Preisliste, so CalculateZuzahlung later
            // reads the list that was actually used for pricing.
            RS.PriceList preisliste = null;

            // Initialisiere die Variablen..
            var steuersatz = 0d;
            var einzelpreis = 0m;

            // Wenn der Einzelpreis geändert wurde: Setze den Preis in den Einzelfallnachweis.
            if (this.Leistungsvorlage?.IsEinzelpreisGeaendert ?? false)
            {
                // When the template's price was edited, the template supplies price, tax rate and
                // price list together and the price group lookup is skipped.
                einzelpreis = this.Leistungsvorlage.Einzelpreis;
                steuersatz = this.Leistungsvorlage.Steuersatz;
                preisliste = this.Leistungsvorlage.Preisliste;
            }
            else
            {
                // Ermittel die Preisliste.
                preisliste = this.Verordnung.PriceGroup?.GetPriceList(einzelfallnachweisDatum, checkinDate, checkoutDate, creationDate, this.Verordnung.Company, RS.Enumerations.Currency.EUR, throwOnError: true);
                // A case without PriceGroup makes the ?. chain yield null, and this check turns
                // that into an exception.
                ExceptionFactory.ThrowIf(preisliste == null, $"Ohne Preisgruppe kann der Einzelfallnachweis '{this.Identity}' nicht berechnet werden.");

                // The rate is looked up for this entry's own Leistung, and Price.Value is read
                // without a null check.
                einzelpreis = preisliste.GetRate(this.Leistung, throwOnError: true).Price.Value;

                // Wenn es im Preis einen Steuersatz gibt: Setze die Steuer.
                if (preisliste.TaxRate.HasValue)
                {
                    // When the list has no tax rate, steuersatz stays 0 and the tax computed below
                    // comes out as 0.
                    steuersatz = preisliste.TaxRate.Value;
                }
            }

            // Ermittel den Betrag.
            var betrag = einzelpreis;
            // Units and factor multiply the price only when they are positive; zero or a negative
            // value leaves the amount unchanged, as if it were 1. Example: price 12.345, 3 units
            // and factor 1.5 give 55.5525.
            if (this.Leistungsvorlage!.Einheiten > 0)
            {
                betrag *= Convert.ToDecimal(this.Leistungsvorlage.Einheiten);
            }

            if (this.Leistungsvorlage.Faktor > 0)
            {
                betrag *= Convert.ToDecimal(this.Leistungsvorlage.Faktor);
            }

            // Rounding happens once, after both multiplications, so 55.5525 becomes 55.55. The tax
            // on the next line is then taken out of that gross amount: 55.55 / 119 * 19 =
            // 8.869..., which rounds to 8.87 at a 19 percent rate.
            betrag = Math.Round(betrag, 2, MidpointRounding.AwayFromZero);

            // Ermittel die Steuer.
            var steuer = Math.Round(betrag / Convert.ToDecimal(100 + steuersatz) * Convert.ToDecimal(steuersatz), 2, MidpointRounding.AwayFromZero);

            // Setze die Preisliste, Einzelpreis, Betrag, Steuer und Steuersatz.
            this.Preisliste = preisliste;
            // These values must be stored before CalculateZuzahlung runs, because it reads
            // this.Preisliste and this.Einzelpreis and not the local variables.
            this.Einzelpreis = einzelpreis;
            this.Betrag = betrag;
            this.Steuer = steuer;
            this.Steuersatz = steuersatz;

            var zuzahlung = this.CalculateZuzahlung();
            // The co-payment is stored separately and does not change Betrag or Steuer.
            this.Zuzahlung = zuzahlung;
            _logger.Debug($"{this.GetObjectDescriptor()} Calculate -> {this.DisplayCaption}, Einzelpreis: '{this.Einzelpreis}', Betrag: '{this.Betrag}', Steuer: '{this.Steuer}', Steuersatz: '{this.Steuersatz}'");
        }

        private decimal CalculateZuzahlung()
        {
            // When the case reports that no co-payment is needed, the result is 0 at once; a
            // missing case gives null here, which is not false, so the checks continue.
            if (this.Verordnung?.IsZuzahlungErforderlich() == false)
            {
                return decimal.Zero;
            }
            // Starts as false; only a price list that requires co-payment can turn it on, and the
            // insurance check below can only switch it off again.
            var isZuzahlungspflichtig = false;

            var zuzahlung = 0m;

            // Wenn in der Preisliste gesetzt ist, dass Zuzahlung erfoderlich ist.
            if (this.Preisliste?.IsCoPaymentRequired == true)
            {
                isZuzahlungspflichtig = true;
            }

            // Wenn eine Verordnung vorhanden ist
            // Und die Verordnung einen Kostenträger hat
            // Und der Kostenträger eine Krankenversicherung ist.
            if (isZuzahlungspflichtig && this.Verordnung?.PayMaster is TZalravia.DI.Insurance invoiceCasePayMasterInsurance)
            {
                // Reached only when the price list already requires co-payment, so an insurance
                // payer can only confirm that or turn it off.
                isZuzahlungspflichtig = invoiceCasePayMasterInsurance.IsCoPaymentRequired();
            }

            _logger.Debug($"{ this.GetObjectDescriptor()} CalculateZuzahlung -> {this.DisplayCaption}, isZuzahlungspflichtig: '{isZuzahlungspflichtig}'");

            // Wenn es sich um eine Kassenverordnung handelt und Zuzahlungspflicht besteht.
            if (this.Verordnung is _InsuranceInvoiceCase insuranceInvoiceCase && isZuzahlungspflichtig)
            {
                // Only insurance cases compute a per-unit amount; other case types keep 0, which
                // stays 0 after scaling. The item type comes from the template's Leistung, not
                // from this entry's Leistung.
                zuzahlung = _InsuranceInvoiceCase.BerechneZuzahlung(
                        einzelpreis: this.Einzelpreis,
                        leistungstag: this.Datum,
                        isZuzahlungspflichtig: isZuzahlungspflichtig,
                        itemType: this.Leistungsvorlage.Leistung.ItemType,
                        geburtsDatum: insuranceInvoiceCase.DateOfBirth,
                        befreitAb: insuranceInvoiceCase.CoPaymentFreeSince,
                        befreitBis: insuranceInvoiceCase.CoPaymentFreeThrough,
                        useSozialeEinrichtung: insuranceInvoiceCase.IsSocialHome == true,
                        isSchwangerschaft: insuranceInvoiceCase.CareSpecifics == TZalravia.IC.Enumerations.CareSpecifics.Pregnancy);
            }

            // Uses the same units and factor scaling as the amount in Calculate. Example: 2.50 per
            // unit, 3 units and factor 2 give 15.00.
            if (this.Leistungsvorlage!.Einheiten > 0)
            {
                zuzahlung *= Convert.ToDecimal(this.Leistungsvorlage.Einheiten);
            }

            if (this.Leistungsvorlage.Faktor > 0)
            {
                zuzahlung *= Convert.ToDecimal(this.Leistungsvorlage.Faktor);
            }

            // Runde die Zuzahlung auf 2 Nachkommastellen mathmatisch auf.
            zuzahlung = Math.Round(zuzahlung, 2, MidpointRounding.AwayFromZero);

            _logger.Debug($"{this.GetObjectDescriptor()} CalculateZuzahlung -> {this.DisplayCaption}, zuzahlung: '{zuzahlung}', faktor: '{this.Leistungsvorlage?.Faktor}', einheiten: '{this.Leistungsvorlage?.Einheiten}'");
            // Returned to Calculate, which stores it in Zuzahlung.
            return zuzahlung;
        }

        #endregion koopierungsmethoden

        #region save

        #endregion save

        #region delete

        protected override void OnDeleting()
        {
            // Adds nothing beyond the base behaviour.
            base.OnDeleting();
        }

        #endregion delete

        #region rules

        protected override void OnBuildDeletionRules()
        {
            // The base rules are kept; each rule below blocks deletion by returning a non-empty
            // message, and an empty string allows deletion.
            base.OnBuildDeletionRules();

            /// <summary>
            /// Der Einzelfallnachweis kann nicht gelöscht werden, wenn die Verordnung bereits abgerechnet wurde.
            /// </summary>
            this.AddDeletionRule(
                                    () =>
                                    {
                                        // A case that is already billed blocks deletion of any of
                                        // its entries.
                                        if (this.Verordnung?.IsAbgerechnet == true)
                                        {
                                            return $"'Der Einzelfallnachweis '{this.DisplayCaption}' kann nicht gelöscht werden, da die Verordnung bereits abgerechnet wurde.";
                                        }

                                        return string.Empty;
                                    });

            /// <summary>
            /// Der Einzelfallnachweis kann nicht gelöscht werden, wenn eine Provisionsabrechnungsposition vorhanden ist.
            /// </summary>
            this.AddDeletionRule(
                    () =>
                    {
                        // Depends only on the stored flag, not on whether
                        // Provisionsabrechnungsposition is actually set.
                        if (this.IsProvisionsabrechnungErstellt == true)
                        {
                            return $"'Der Einzelfallnachweis '{this.DisplayCaption}' kann nicht gelöscht werden, da für diesen Einzelfallnachweis bereits eine Provisionsabrechnungsposition erstellt wurde.";
                        }

                        return string.Empty;
                    });
        }

        protected override void OnBuildOnDeletedActions()
        {
            base.OnBuildOnDeletedActions();

            // The case and the template captured here are recalculated after deletion, so the
            // case's first and last service days and the template's totals no longer include this
            // entry.
            this.AddOnDeletedAction(this.Verordnung, v =>
            {
                v?.UpdateErsterUndLetzterLeistungtag();
            });

            this.AddOnDeletedAction(this.Leistungsvorlage, l =>
            {
                l?.Calculate(true, "Einzelfallnachweis");
            });

            // Registered only when a position exists and still points back to an entry; after
            // deletion its back-reference is set to null.
            if (this.Provisionsabrechnungsposition != null && this.Provisionsabrechnungsposition.Einzelfallnachweis != null)
            {
                this.AddOnDeletedAction(this.Provisionsabrechnungsposition, p =>
                {
                    p.Einzelfallnachweis = null;
                });
            }
        }

        /// <summary>
        /// Entfernt die Info 'übertragen' im Termin.
        /// </summary>
        public void RemoveUebertragungFromTermin()
        {
            // Picks the first transferred appointment of the case that has the same date and the
            // same item UOID and is still marked as used by a case; without a case the result is
            // null and nothing happens.
            TZalravia.Scheduler.Model.Appointment linkedTermin = this.Verordnung?.GetUebertrageneTermine().Where(t => t.StartDate == this.Datum && t.Leistung?.UOID == this.Leistung?.UOID && !string.IsNullOrEmpty(t.UsedByInvoiceCaseID)).FirstOrDefault();

            if (linkedTermin != null)
            {
                _logger.Debug($"RemoveUebertragungFromTermin -> Einzelfallnachweis: '{this.Identity}' - '{this.Datum}' - '{this.Leistung?.UserKey}', Termin: '{linkedTermin.StandortKurzbezeichnung}' - '{linkedTermin.StartDateTime}' - '{linkedTermin.Leistung?.UserKey}'");

                // The appointment is reloaded in its own location's unit of work and committed
                // there, so this change is saved independently of this entry's session.
                using (var uow = this.GetDataLayer<TZalravia.Database.TZalraviaDataLayer>().GetLocationUnitOfWorkById(linkedTermin.StandortID))
                {
                    var termin = uow.GetEntityByKey<TZalravia.Scheduler.Model.Appointment>(linkedTermin.Identity);
                    termin.UsedByInvoiceCaseID = null;

                    uow.CommitChanges();
                }
            }
        }

        protected override void OnBuildValidationRules()
        {
            // The required rules always apply, including for cleared cases.
            base.OnBuildValidationRules();

            /// <summary>
            /// Es muss ein Datum angegeben werden.
            /// </summary>
            this.AddRequiredRule(nameof(this.Datum));

            this.AddRequiredRule(nameof(this.Verordnung));
            this.AddRequiredRule(nameof(this.Leistungsvorlage));
            this.AddRequiredRule(nameof(this.Leistung));
            this.AddRequiredRule(nameof(this.Preisliste));

            // Wenn es sich um eine bereits abgerechnete Verordnung handelt, dann wird die folgende Validierung übersprungen.
            if (this.Verordnung?.Flowstate >= Enumerations.Flowstate.Cleared)
            {
                // Cases at Cleared or a later flow state skip every rule below, so dates and
                // reasons on cleared cases are no longer checked.
                return;
            }

            /// <summary>
            /// Wenn es einen Einzelfallnachweis gibt, der vor dem Anlagedatum der Verordnung liegt, so ist eine Begründung erforderlich.
            /// </summary>
            this.AddValidationRule(nameof(this.Datum), () =>
            {
                // Entries of a linear case may lie before the case's creation date without a
                // reason.
                if (this.Verordnung is _LinearCase)
                {
                    return string.Empty;
                }

                // Scans all entries of the case, so one sibling without a reason makes validation
                // fail for each entry of that case; an entry with no date, or a case with no
                // creation date, never matches.
                var einzelfallnachweise = this.Verordnung?.Einzelfallnachweise?.Where(e => e.Datum < this.Verordnung?.CreationDate && string.IsNullOrEmpty(e.Begruendung))?.Select(e => e.DisplayCaption)?.ToList();

                if (einzelfallnachweise?.Any() == true)
                {
                    return $"Die Einzelfallnachweise: " + string.Join(", ", einzelfallnachweise) + $" liegen vor dem Verordnungsdatum '{this.Verordnung?.CreationDate?.ToShortDateString()}'. Begründung erforderlich.";
                }

                return string.Empty;
            });

            /// <summary>
            /// Wenn es einen Einzelfallnachweis gibt, der vor dem Geburtsdatum des Versicherten liegt, so ist eine Begründung erforderlich.
            /// </summary>
            this.AddValidationRule(nameof(this.Datum), () =>
            {
                // Without a birth date there is nothing to compare against, and the rule passes.
                if (this.Verordnung?.GetGeburtsdatum().HasValue != true)
                {
                    return string.Empty;
                }

                var einzelfallnachweise = this.Verordnung?.Einzelfallnachweise?.Where(
                           einzelfallnachweis =>
                           {
                               // A missing date compares as false, so undated entries are not
                               // listed.
                               if (!(einzelfallnachweis.Datum < this.Verordnung?.GetGeburtsdatum()))
                               {
                                   return false;
                               }

                               return true;
                           }).Select(e => e.DisplayCaption)?.ToList();

                if (einzelfallnachweise?.Any() == true)
                {
                    return $"Die Einzelfallnachweise: " + string.Join(", ", einzelfallnachweise) + $" liegen vor dem Geburtsdatum '{this.Verordnung?.GetGeburtsdatum()?.ToShortDateString()}'. Begründung erforderlich.";
                }

                return string.Empty;
            });

            /// <summary>
            /// Feiertagsprüfung und Begründungspflicht.
            /// </summary>
            this.AddValidationRule(
                nameof(this.Datum),
                () =>
                {
                    // If no managing company can be resolved, the rule fails at once, even when no
                    // entry falls on a holiday.
                    var abrechnungsBetrieb = this.Verordnung?.Company?.GetManagingCompany();
                    if (abrechnungsBetrieb == null)
                    {
                        return $"Es konnte kein Abrechnungsbetrieb für den Betrieb '{this.Verordnung?.Company?.UserKey}' ermittelt werden.";
                    }
                    var alleFeiertage = this.Verordnung?.Einzelfallnachweise?.Where(
                        einzelfallnachweis =>
                        {
                            // Undated entries are skipped, and holiday entries that have a reason
                            // pass; each listed entry is shown with the holiday name.
                            if (einzelfallnachweis.Datum.HasValue)
                            {
                                return abrechnungsBetrieb.IsFeiertag(einzelfallnachweis.Datum.Value)
                                                                  && string.IsNullOrEmpty(einzelfallnachweis.Begruendung);
                            }
                            return false;
                        }).Select(e => $"{e.DisplayCaption} - {abrechnungsBetrieb.GetFeiertagsName(e.Datum!.Value)}").ToList();

                    if (alleFeiertage?.Any() == true)
                    {
                        return $"Die Einzelfallnachweise: " + string.Join(", ", alleFeiertage) + $" sind Feiertage. Begründung erforderlich.";
                    }
                    return string.Empty;
                });

            /// <summary>
            /// Wenn es einen Einzelfallnachweis gibt, der am Wochenende(Sonntag) liegt, so ist eine Begründung erforderlich.
            /// </summary>
            this.AddValidationRule(nameof(this.Datum), () =>
            {
                // Only Sunday is checked; an entry with no date yields null and does not match.
                var einzelfallnachweise = this.Verordnung?.Einzelfallnachweise?.Where(e => e.Datum?.DayOfWeek == DayOfWeek.Sunday && string.IsNullOrEmpty(e.Begruendung))?.Select(e => e.DisplayCaption)?.ToList();

                if (einzelfallnachweise?.Any() == true)
                {
                    return $"Die Einzelfallnachweise: " + string.Join(", ", einzelfallnachweise) + $" sind ein Sonntag. Begründung erforderlich.";
                }

                return string.Empty;
            });

            /// <summary>
            /// Wenn es einen Einzelfallnachweis gibt, der in der Zukunft liegt, so ist eine Begründung erforderlich.
            /// </summary>
            this.AddValidationRule(nameof(this.Datum), () =>
            {
                // Compared with the local date at the time of validation, so an entry dated
                // tomorrow fails today and passes once that day arrives.
                var einzelfallnachweise = this.Verordnung?.Einzelfallnachweise?.Where(e => e.Datum > DateTime.Today && string.IsNullOrEmpty(e.Begruendung))?.Select(e => e.DisplayCaption)?.ToList();

                if (einzelfallnachweise?.Any() == true)
                {
                    return $"Die Einzelfallnachweise: " + string.Join(", ", einzelfallnachweise) + $" liegen in der Zukunft. Begründung erforderlich.";
                }

                return string.Empty;
            });

            /// <summary>
            /// Wenn die Begründung vorhanden ist und ';' enthält.
            /// </summary>
            this.AddValidationRule(nameof(this.Begruendung), () =>
            {
                // The comparison mode has no effect on ';', so this is a plain character test
                // across all entries of the case.
                var einzelfallnachweise = this.Verordnung?.Einzelfallnachweise?.Where(e => !string.IsNullOrEmpty(e.Begruendung) && e.Begruendung!.Contains(";", StringComparison.OrdinalIgnoreCase))?.Select(e => e.DisplayCaption)?.ToList();

                if (einzelfallnachweise?.Any() == true)
                {
                    return $"Die Einzelfallnachweise: " + string.Join(", ", einzelfallnachweise) + $" enthalten in der Begründung das ungütlige Zeichen ';'.";
                }

                return string.Empty;
            });

            /// <summary>
            /// Wenn die Begründung vorhanden ist und '=' enthält.
            /// </summary>
            this.AddValidationRule(nameof(this.Begruendung), () =>
            {
                // Same check as above, for the '=' character.
                var einzelfallnachweise = this.Verordnung?.Einzelfallnachweise?.Where(e => !string.IsNullOrEmpty(e.Begruendung) && e.Begruendung!.Contains("=", StringComparison.OrdinalIgnoreCase))?.Select(e => e.DisplayCaption)?.ToList();

                if (einzelfallnachweise?.Any() == true)
                {
                    return $"Die Einzelfallnachweise: " + string.Join(", ", einzelfallnachweise) + $" enthalten in der Begründung das ungütlige Zeichen '='.";
                }

                return string.Empty;
            });
        }

        #endregion rules

        #region cache

        #endregion cache

        #region localization

        protected override string GetCaption()
        {
            // Builds the caption from the quoted short date and the quoted item key; either part
            // is empty when the date or the item is missing.
            return $"'{this.Datum?.ToShortDateString()}' - '{this.Leistung?.UserKey}'";
        }

        #endregion localization

        #endregion methods

        #endregion XPO overrides
    }
}
