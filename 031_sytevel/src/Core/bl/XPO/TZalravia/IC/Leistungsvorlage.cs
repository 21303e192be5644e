/*
 * Stores one service line of an invoice case: its item, price list, quantity, units, factor and
 * unit price, the resulting gross amount and tax, and its Einzelfallnachweis records.
 * OnLeistungChanged and OnPreislisteChanged call UpdateLeistung, which copies the item to every
 * record and reloads price, units and tax rate from the price list rate. The value hooks call
 * Calculate, which either sums the records (padding up to Menge with copies of the latest one) or
 * multiplies Einzelpreis by Einheiten, Faktor and Menge, and then writes Betrag and Steuer.
 * Changes to Betrag or Steuer, and deleting the line, recalculate the parent case.
 * GetProzentualeZuzahlung and GetZuzahlung derive the co-payment in the same two ways, and
 * LocationSerialize and LocationRemove mirror the line into a SchedulingCaseItem in each location
 * database.
 */
namespace sytevel.Core.bl.XPO.TZalravia.IC
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using DevExpress.Xpo;
    using NLog;
    using sytevel.Common;
    using sytevel.Common.Core.Xpo.Attributes;
    using sytevel.Common.Core.Xpo.Extensions;
    using sytevel.Common.Data.Abstractions;
    using sytevel.Common.Data.Enumerations;
    using sytevel.Common.Extensions;
    using sytevel.Core.bl.XPO.TZalravia.Database;
    using sytevel.Core.bl.XPO.TZalravia.DB;
    using sytevel.Core.bl.XPO.TZalravia.IC.Enumerations;
    using sytevel.Core.bl.XPO.TZalravia.RS;
    using sytevel.Core.bl.XPO.TZalravia.RS.Enumerations;
    using sytevel.Service.SYREVAN.Abstractions;
    using sytevel.Service.SYREVAN.Enumerations;

    [EntityChild(typeof(_InvoiceCase), "Verordnung")]
    [DSGVOExport("Leistung")]
    [Persistent("Leistungsvorlage")]
    public class Leistungsvorlage : DBNetEntity, IHeilmittelverordnungPosition
    {
        private static readonly NLog.Logger _logger = NLog.LogManager.GetCurrentClassLogger();

        private string _hpn;
        private string _frequenz;
        private double _menge;
        private double _einheiten;
        private double _faktor;
        private decimal _einzelpreis;
        private decimal _betrag;
        private decimal _steuer;
        private double _steuersatz;
        /// <summary>
        /// Set when the unit price was entered by hand. UpdateLeistung clears it, and while it is
        /// set Calculate no longer adopts a record's price list.
        /// </summary>
        private bool _isEinzelpreisGeaendert;
        private bool _isProvisionsabrechnungErstellt;
        private bool _isSchedulingChanged;
        private _InvoiceCase _verordnung;
        private Item _leistung;
        private PriceList _preisliste;

        #region IHeilmittelverordnungPosition
        string IHeilmittelverordnungPosition.Kennung => Kennung;

        /// <summary>
        /// Returns the remedy key only when Leistung is an RS.Item with a Remedy; otherwise the
        /// result is null.
        /// </summary>
        string IHeilmittelverordnungPosition.Heilmittel => (Leistung as RS.Item)?.Remedy?.UserKey;

        Heilmittelart IHeilmittelverordnungPosition.Heilmittelart
        {
            get
            {
                // Maps the item type: Prior gives Vorrangig, Additional gives Ergaenzend and
                // SpecialPosition gives Sonderposition; no item or any other type falls through to
                // Keine.
                if ((Leistung as Item)?.ItemType == ItemType.Prior)
                {
                    return Heilmittelart.Vorrangig;
                }

                if ((Leistung as Item)?.ItemType == ItemType.Additional)
                {
                    return Heilmittelart.Ergaenzend;
                }

                if ((Leistung as Item)?.ItemType == ItemType.SpecialPosition)
                {
                    return Heilmittelart.Sonderposition;
                }

                return Heilmittelart.Keine;
            }

        }

        /// <summary>
        /// Exposes the case as a prescription only when it is an InsurancePrescription2020; any
        /// other case type, or no case, gives null.
        /// </summary>
        IHeilmittelverordnung IHeilmittelverordnungPosition.Heilmittelverordnung => Verordnung is InsurancePrescription2020 ? (InsurancePrescription2020)Verordnung : null;

        IEnumerable<IEinzelnachweis> IHeilmittelverordnungPosition.Einzelnachweise => Einzelfallnachweise;

        string IHeilmittelverordnungPosition.Frequenz => Frequenz;

        /// <summary>
        /// Each value is rounded to a whole number before multiplying, using Math.Round's default
        /// to-even rounding. Menge 6, Einheiten 1 and Faktor 2 give 12, and Faktor 2.5 also rounds
        /// to 2 and gives 12. Einheiten and Faktor never read as 0, so only Menge can make this 0.
        /// </summary>
        int IHeilmittelverordnungPosition.Menge => (int)Math.Round(Menge) * (int)Math.Round(Einheiten) * (int)Math.Round(Faktor);

        double IHeilmittelverordnungPosition.Faktor => Faktor;

        public string GetEinzelfallnachweiseFromTZalravia()
        {

            // Orders the records by Datum and joins their link references with semicolons, so an
            // empty collection yields an empty string.
            var res = string.Join(";", this.Einzelfallnachweise.OrderBy(evn => evn.Datum).Select(evn => evn.GetLinkReference()).ToList());
            _logger.Debug("GetEinzelfallnachweiseFromTZalravia -> Count: '{0}', Result: '{1}'", this.Einzelfallnachweise.Count, res);
            return res;
        }

        public DateTime? GetErsterLeistungstagFromTZalravia()
        {
            // Nullable dates sort with null first, so a single record without Datum makes this
            // return null; no records at all also gives null.
            var res = this.Einzelfallnachweise.OrderBy(e => e.Datum).Select(e => e.Datum).FirstOrDefault();
            _logger.Debug("GetErsterLeistungstagFromTZalravia -> Result: '{0}'", res);
            return res;
        }

        public DateTime? GetLetzterLeistungstagFromTZalravia()
        {
            // Descending order puts undated records last, so this returns the latest Datum when
            // any record has one and null otherwise.
            var res = this.Einzelfallnachweise.OrderByDescending(e => e.Datum).Select(e => e.Datum).FirstOrDefault();
            _logger.Debug("GetLetzterLeistungstagFromTZalravia -> Result: '{0}'", res);
            return res;
        }

        public string GetLeistungstageFromTZalravia()
        {
            // Undated records are dropped before formatting, so Value below always holds a date.
            // Each date is written as eight digits (year, month, day) and the dates are joined by
            // semicolons.
            var tage = this.Einzelfallnachweise.Where(e => e.Datum.HasValue).OrderBy(e => e.Datum).Select(e => e.Datum).ToList();

            var res = string.Join(";", tage.Select(d => d.Value.ToString("yyyyMMdd")));
            _logger.Debug("GetLeistungstageFromTZalravia -> Result: '{0}'", res);
            return res;
        }

        public bool IsProvisionsabrechnungErstelltFromTZalravia()
        {
            // The line counts as settled when any record carries the flag; the line's own flag is
            // consulted only if none does.
            bool isErstellt = this.Einzelfallnachweise.Any(e => e.IsProvisionsabrechnungErstellt);
            if (!isErstellt)
            {
                isErstellt = IsProvisionsabrechnungErstellt;
            }

            _logger.Debug("{0} IsProvisionsabrechnungErstelltFromTZalravia -> IsProvisionsabrechnungErstellt: '{1}' Result: '{2}'", this.GetObjectDescriptor(), IsProvisionsabrechnungErstellt, isErstellt);
            return isErstellt;
        }

        public void CalculateFromTZalravia()
        {
            // With isCallback false, Calculate recalculates every record before summing. The
            // returned price protocol is discarded.
            _ = this.Calculate(false, nameof(CalculateFromTZalravia));
        }
        #endregion

        /// <summary>
        /// Constructs a new instance of <see cref="Leistungsvorlage"/>.
        /// </summary>
        /// <param name="session">Session where the object is created.</param>
        public Leistungsvorlage(Session session)
            : base(session)
        {
        }

        [Persistent("HPN")]
        [Size(10)]
        public string HPN
        {
            get => _hpn;
            set => SetPropertyValue(nameof(HPN), ref _hpn, value);
        }

        [Persistent("Frequenz")]
        [Size(3)]
        public string Frequenz
        {
            get => _frequenz;
            set => SetPropertyValue(nameof(Frequenz), ref _frequenz, value);
        }

        [Persistent("Menge")]
        public double Menge
        {
            get => _menge;
            set => SetPropertyValue(nameof(Menge), ref _menge, value);
        }
        /// <summary>
        /// Uses isCallback true, so existing records keep their amounts and are only summed and
        /// padded up to the new Menge.
        /// </summary>
        private void OnMengeChanged()
        {
            Calculate(true, nameof(Menge));
        }


        [Persistent("Einheiten")]
        public double Einheiten
        {
            get
            {
                // A stored 0 reads as 1, so Einheiten never zeroes a product; Default also stores
                // 1.
                if (_einheiten != 0)
                {
                    return _einheiten;
                }
                return 1;
            }
            set => SetPropertyValue(nameof(Einheiten), ref _einheiten, value);
        }
        private void OnEinheitenChanged()
        {
            // Uses isCallback false, so every record recalculates before the totals are rebuilt.
            Calculate(false, nameof(Einheiten));
        }

        [Persistent("Faktor")]
        public double Faktor
        {
            get
            {
                // As with Einheiten, a stored 0 reads as 1, so a missing factor multiplies as one.
                if (_faktor != 0)
                {
                    return _faktor;
                }
                return 1;
            }
            set => SetPropertyValue(nameof(Faktor), ref _faktor, value);
        }
        private void OnFaktorChanged()
        {
            Calculate(false, nameof(Faktor));
        }

        [Persistent("Einzelpreis")]
        public decimal Einzelpreis
        {
            get => _einzelpreis;
            set => SetPropertyValue(nameof(Einzelpreis), ref _einzelpreis, value);
        }
        private void OnEinzelpreisChanged()
        {
            // A new unit price makes each record recalculate, and it drives the multiplied amount
            // when there are no records.
            Calculate(false, nameof(Einzelpreis));
        }

        [Persistent("Betrag")]
        public decimal Betrag
        {
            get => _betrag;
            set => SetPropertyValue(nameof(Betrag), ref _betrag, value);
        }
        private void OnBetragChanged()
        {
            // Betrag is part of the case total, so the parent case is recalculated through
            // CalculateVerordnung.
            CalculateVerordnung();
        }

        [Persistent("Steuer")]
        public decimal Steuer
        {
            get => _steuer;
            set => SetPropertyValue(nameof(Steuer), ref _steuer, value);
        }
        private void OnSteuerChanged()
        {
            // Steuer is also part of the case total, so the parent case is recalculated in the
            // same way.
            CalculateVerordnung();
        }

        [Persistent("Steuersatz")]
        public double Steuersatz
        {
            get => _steuersatz;
            set => SetPropertyValue(nameof(Steuersatz), ref _steuersatz, value);
        }

        [Persistent("IsEinzelpreisGeaendert")]
        public bool IsEinzelpreisGeaendert
        {
            get => _isEinzelpreisGeaendert;
            set => SetPropertyValue(nameof(IsEinzelpreisGeaendert), ref _isEinzelpreisGeaendert, value);
        }

        /// <summary>
        /// Steuert die Aktualisierung der Schedulingdaten.
        /// </summary>
        [NonPersistent]
        public bool IsSchedulingChanged
        {
            // Not stored, so it lasts only as long as this object; LocationSerialize reads it to
            // mark the scheduling item as adjusted.
            get => _isSchedulingChanged;
            set => SetPropertyValue(nameof(IsSchedulingChanged), ref _isSchedulingChanged, value);
        }

        /// <summary>
        /// Gibt <see cref="true"/> zurück wenn die für die Leistungsvorlage eine Provisionsabrechnung erstellt worden ist.
        /// </summary>
        [Persistent("IsProvisionsAbrechnungErstellt")]
        public bool IsProvisionsabrechnungErstellt
        {
            get => _isProvisionsabrechnungErstellt;
            set => SetPropertyValue(nameof(IsProvisionsabrechnungErstellt), ref _isProvisionsabrechnungErstellt, value);
        }

        [DSGVOExport("Bezeichnung")]
        [NonPersistent]
        public string Bezeichnung
        {
            get
            {
                // A line without an item shows an empty name rather than null.
                if (Leistung != null)
                {
                    return Leistung.Caption;
                }

                return string.Empty;
            }
        }

        /// <summary>
        /// Heilmittelverordnung: Kennung siehe RS.Item.UserKey
        /// </summary>
        [NonPersistent]
        public string Kennung
        {
            get
            {
                if (Leistung != null)
                {
                    return Leistung.UserKey;
                }

                return string.Empty;
            }
        }

        [NonPersistent]
        public decimal BetragOhneSteuer => Betrag - Steuer;

        [ExplicitLoading(step: 1)]
        [Association]
        public _InvoiceCase Verordnung
        {
            get => _verordnung;
            set => SetPropertyValue(nameof(Verordnung), ref _verordnung, value);
        }

        [ExplicitLoading(step: 1)]
        [Association]
        public Item Leistung
        {
            get => _leistung;
            set => SetPropertyValue(nameof(Leistung), ref _leistung, value);
        }
        /// <summary>
        /// A different item means price, HPN, units and tax rate must be reloaded from the price
        /// list.
        /// </summary>
        private void OnLeistungChanged() => UpdateLeistung();

        [NonPersistent]
        public double AnzahlPreislisten => Einzelfallnachweise.Any() ? Einzelfallnachweise.DistinctBy(evn => evn.Preisliste).Count() : 1;

        [ExplicitLoading(step: 1)]
        [Association]
        public PriceList Preisliste
        {
            get => _preisliste;
            set => SetPropertyValue(nameof(Preisliste), ref _preisliste, value);
        }
        /// <summary>
        /// A different price list means the item's rate, and so price, units and tax rate, must be
        /// reloaded.
        /// </summary>
        private void OnPreislisteChanged() => UpdateLeistung();

        [DSGVOExport("Leistungstermine")]
        [Association]
        public XPCollection<Einzelfallnachweis> Einzelfallnachweise => GetCollection<Einzelfallnachweis>(nameof(Einzelfallnachweise));

        #region Default
        /// <summary>
        /// Initialisiert das Dokumentobjekt.
        /// </summary>
        protected override void Default()
        {
            base.Default();

            // Einheiten and Faktor start at 1, so a new line multiplies as a single unit; the
            // amounts stay zero until Calculate runs.
            Menge = 0;
            Einheiten = 1;
            Faktor = 1;
            Einzelpreis = decimal.Zero;
            Betrag = decimal.Zero;
            Steuer = decimal.Zero;
            Steuersatz = 0;
        }
        #endregion

        protected override string GetClassID()
        {
            return "IC3";
        }

        /// <summary>
        /// Berechnet die Abrechnungsbeträge für die Verordnung
        /// </summary>
        public void CalculateVerordnung()
        {
            // Recalculates the whole case with true as the argument; a line without a case does
            // nothing.
            Verordnung?.Calculate(true);
        }

        protected override void OnBuildOnDeletedActions()
        {
            base.OnBuildOnDeletedActions();

            // Registers the current case so that its totals are recalculated once this line is
            // deleted; a null case is skipped.
            AddOnDeletedAction(Verordnung, v =>
            {
                if (v != null)
                {
                    v.Calculate(true);
                }

            });
        }

        /// <summary>
        /// Aktualisiert die Felder Betrag und Steuer
        /// </summary>
        /// <return>Preisinformationen nach Leistung-, Betrag- und Steueraufteilung</return>
        public virtual IEnumerable<PreisInfo> Calculate(bool isCallback, string propertyName, bool showProtokollOnly = false)
        {

            _logger.Debug("{0} Calculate -> Leistungsvorlage: '{1}', PropertyName: '{2}'", this.GetObjectDescriptor(), DisplayCaption, propertyName);

            // Liste mit PreisInfos
            var listeEinzelpreis = new List<PreisInfo>();

            // A read-only case, or one at Flowstate Cleared or later, is frozen: an empty list is
            // returned at once. When showProtokollOnly is set, the list is built anyway, but this
            // line's Betrag and Steuer are left as they are.
            if (Verordnung?.IsReadOnly == true || Verordnung?.Flowstate >= Enumerations.Flowstate.Cleared)
            {
                if (!showProtokollOnly)
                {
                    return listeEinzelpreis;
                }
            }

            decimal betrag = decimal.Zero, steuer = decimal.Zero;
            // Starts by assuming the line's own price applies; the presence of records switches
            // this off so that their stored amounts win.
            var useEinzelbetrag = true;

            // Records are taken in date order, so the price list comparison further down looks at
            // the earliest one.
            var listEinzelfallnachweise = Einzelfallnachweise.OrderBy(e => e.Datum).ToList();
            if (listEinzelfallnachweise.Count > 0)
            {

                _logger.Debug("{0} Calculate -> Leistungsvorlage: '{1}', PropertyName: '{2}' use Einzelfallnachweise: '{3}'", this.GetObjectDescriptor(), DisplayCaption, propertyName, listEinzelfallnachweise.Count);
                //verhindert das Aktualisieren im Einzel- und im Endzustand wenn Liste nur Einzelfallnachweise enthält
                useEinzelbetrag = false;
                // Each record adds its Betrag and Steuer to the totals and one PreisInfo entry.
                // GesamtBetrag equals EinzelBetrag per record, and BetragProEinheit uses this
                // line's Einzelpreis times Faktor, not the record's.
                foreach (var evn in listEinzelfallnachweise)
                {
                    // Berechnung soll nur im Vorbereitungszustand direkt beim Entern des Feldes ausgeführt werden.
                    // Berechnung dient dann als Default und kann dann später überschrieben werden.
                    if (!isCallback)
                    {
                        // Recalculates the record first, so the Betrag and Steuer summed below
                        // reflect its current values.
                        evn.Calculate();
                    }
                    else
                    {
                        _logger.Debug("{0} Calculate -> Leistungsvorlage: '{1}', PropertyName: '{2}' skipped Calculate '{3}'", this.GetObjectDescriptor(), DisplayCaption, propertyName, isCallback);
                    }

                    betrag += evn.Betrag;
                    steuer += evn.Steuer;

                    listeEinzelpreis.Add(new PreisInfo
                    {
                        Leistung = Leistung?.UserKey,
                        Leistungstag = evn.Datum,
                        Preisliste = evn.Preisliste?.UserKey,
                        PreislisteGueltigAb = evn.Preisliste?.ValidFrom,
                        PreislisteTrennungNach = evn.Preisliste?.Separation.GetEnumCaption(),
                        IsPreisManuell = this.IsEinzelpreisGeaendert,
                        Einzelpreis = evn.Einzelpreis,
                        Faktor = Faktor == 0 ? 1 : Faktor,
                        Steuersatz = evn.Steuersatz,
                        Steuer = evn.Steuer,
                        EinzelBetrag = evn.Betrag,
                        GesamtBetrag = evn.Betrag,
                        BetragProEinheit = Einzelpreis * (decimal)(Faktor),
                        UseEinzelbetrag = true,
                        Menge = Menge,
                        VerpackungsEinheit = Einheiten
                    }); ;

                    _logger.Debug("{0} Calculate -> Leistungsvorlage: '{1}', PropertyName: '{2}', Einzelfallnachweise -  Betrag: '{3}', Steuer: '{4}'", this.GetObjectDescriptor(), DisplayCaption, propertyName, betrag, steuer);
                }

                var anzahlEinzelfallnachweise = Einzelfallnachweise.Count;
                // When there are fewer records than Menge, the gap is filled with virtual copies
                // of the latest-dated record. Menge 10 with 6 records adds 4 copies, each adding
                // that record's Betrag and Steuer again. A fractional gap is cut down: a gap of
                // 1.5 runs the loop once.
                if (anzahlEinzelfallnachweise < Menge) // Menge größer als ermittelte Einzelfallnachweise
                {
                    var anzahlErgaenzeEinzelfallnachweise = Menge - anzahlEinzelfallnachweise;
                    for (int i = 1; i <= anzahlErgaenzeEinzelfallnachweise; i++) // Ergänze fehlende Einzelfallnachweise für die Leistungsvorlage
                    {
                        // Gehe das Listenende durch und referenziere den letzen Einzelfallnachweis.
                        var evn = listEinzelfallnachweise.OrderByDescending(e => e.Datum).FirstOrDefault();
                        // This branch has at least one record, so the latest record exists and its
                        // amounts are added once per missing unit.
                        betrag += evn.Betrag;
                        steuer += evn.Steuer;

                        _logger.Debug("{0} Calculate -> virtueller Einzelfallnachweis: '{1}', Betrag: '{2}', Steuer: '{3}'", this.GetObjectDescriptor(), DisplayCaption, betrag, steuer);

                        listeEinzelpreis.Add(new PreisInfo
                        {
                            Leistung = Leistung?.UserKey,
                            Leistungstag = evn.Datum,
                            Preisliste = evn.Preisliste?.UserKey,
                            PreislisteGueltigAb = evn.Preisliste?.ValidFrom,
                            PreislisteTrennungNach = evn.Preisliste?.Separation.GetEnumCaption(),
                            IsPreisManuell = IsEinzelpreisGeaendert,
                            Einzelpreis = evn.Einzelpreis,
                            Faktor = Faktor == 0 ? 1 : Faktor,
                            Steuersatz = evn.Steuersatz,
                            Steuer = evn.Steuer,
                            EinzelBetrag = evn.Betrag,
                            GesamtBetrag = evn.Betrag,
                            BetragProEinheit = Einzelpreis * (decimal)(Faktor),
                            UseEinzelbetrag = true,
                            Menge = Menge,
                            VerpackungsEinheit = Einheiten
                        });

                    }
                }

                // Leistung mit nur einer Preisliste und wo nichts manuell geändert wurde aktualisiere Preis, Steuersatz falls Preisliste sich unterscheidet
                if (!showProtokollOnly)
                {
                    // Only a line whose price was not edited by hand, and whose records share one
                    // price list, follows the earliest record's price list, taking over its
                    // Einzelpreis and Steuersatz as well.
                    if (IsEinzelpreisGeaendert == false && AnzahlPreislisten == 1)
                    {
                        var evn = listEinzelfallnachweise.FirstOrDefault();
                        // The comparison is by UOID, so a null on one side counts as different,
                        // while nulls on both sides count as equal.
                        if (evn.Preisliste?.UOID != Preisliste?.UOID)
                        {
                            _logger.Debug("{0} Calculate -> alte Preisliste: '{1}' - '{2}', neue Preisliste: '{3}' - '{4}'", this.GetObjectDescriptor(), Preisliste?.Identity, Preisliste?.UserKey, evn.Preisliste?.Identity, evn.Preisliste?.UserKey);
                            Preisliste = evn.Preisliste;

                            Einzelpreis = evn.Einzelpreis;
                            Steuersatz = evn.Steuersatz;
                        }
                    }

                    // The record totals, including the virtual copies, become the line's amounts.
                    Betrag = betrag;
                    Steuer = steuer;

                    useEinzelbetrag = false;

                }
            }
            else
            {
                // Without records, the line's own price multiplied out below determines the
                // amounts.
                useEinzelbetrag = true;
            }

            // A zero or negative Einzelpreis skips this path: Betrag and Steuer stay untouched and
            // no PreisInfo is added.
            if (Einzelpreis > decimal.Zero)
            {
                if (useEinzelbetrag)
                {
                    _logger.Debug("{0} Calculate -> Multiply: '{1}'", this.GetObjectDescriptor(), DisplayCaption);

                    // The per-unit amount is Einzelpreis times Einheiten times Faktor, and the
                    // gross total multiplies that by Menge. With Einzelpreis 10.00, Einheiten 1,
                    // Faktor 2 and Menge 6, amount is 20.00 and betrag is 120.00.
                    decimal amount = Einzelpreis;
                    if (Einheiten > 0)
                    {
                        amount *= (decimal)Einheiten;
                    }

                    if (Faktor > 0)
                    {
                        amount *= (decimal)Faktor;
                    }
                    betrag = amount * (decimal)Menge;
                    // Tax is taken out of the gross amount at Steuersatz percent. Insurance
                    // computes it once on the total without rounding: 120.00 / 119 * 19 is about
                    // 19.1597. Otherwise the tax per unit is rounded to cents first and then
                    // multiplied: 20.00 / 119 * 19 rounds to 3.19, and times 6 gives 19.14.
                    if (Verordnung.TaxCalculationMethod == TaxCalculationMethod.Insurance)
                    {
                        steuer = betrag / Convert.ToDecimal(100 + Steuersatz) * (decimal)Steuersatz;
                    }
                    else
                    {
                        steuer = Math.Round(amount / Convert.ToDecimal(100 + Steuersatz) * (decimal)Steuersatz, 2, MidpointRounding.AwayFromZero);
                        steuer *= (decimal)Menge;
                    }


                    // The service day for the protocol entry falls back from CheckInDate to
                    // CreationDate to today. It only labels the PreisInfo and does not change the
                    // amounts.
                    DateTime? leistungstag = null;
                    if (leistungstag == null && Verordnung?.CheckInDate.HasValue == true) // Heilmittel
                    {// Verordnungsbezogene Berechnung
                        leistungstag = Verordnung.CheckInDate.Value;
                    }

                    if (leistungstag == null && Verordnung?.CreationDate.HasValue == true)
                    {// Verordnungsbezogene Berechnung
                        leistungstag = Verordnung.CreationDate.Value;
                    }

                    if (leistungstag == null)
                    {
                        leistungstag = DateTime.Today; // Ergänzende Heilmittelleistung
                    }

                    listeEinzelpreis.Add(new PreisInfo
                    {
                        Leistung = Leistung?.UserKey,
                        Leistungstag = leistungstag,
                        Preisliste = Preisliste?.UserKey,
                        PreislisteGueltigAb = Preisliste?.ValidFrom,
                        PreislisteTrennungNach = Preisliste?.Separation.GetEnumCaption(),
                        IsPreisManuell = this.IsEinzelpreisGeaendert,
                        Einzelpreis = Einzelpreis,
                        Faktor = Faktor == 0 ? 1 : Faktor,
                        Steuersatz = Steuersatz,
                        Steuer = steuer,
                        EinzelBetrag = amount,
                        GesamtBetrag = betrag,
                        BetragProEinheit = Einzelpreis * (decimal)(Faktor),
                        UseEinzelbetrag = false,
                        Menge = Menge,
                        VerpackungsEinheit = Einheiten
                    });

                    // In protocol mode the computed amounts are reported but not stored.
                    if (!showProtokollOnly)
                    {
                        Betrag = betrag;
                        Steuer = steuer;
                    }
                }
            }

            decimal? totalAmount = Betrag - BetragOhneSteuer - Steuer;
            ExceptionFactory.ThrowIf(totalAmount.HasValue && !totalAmount.Value.IsNull(), "Summe aus Netto '{0}' und Mehrwertsteuer '{1}' ungleich Brutto '{2}'.", BetragOhneSteuer, Steuer, Betrag);

            _logger.Debug("{0} Calculate -> Leistungsvorlage: '{1}', Einzelpreis: '{2}', Betrag: '{3}', Steuer: '{4}', PropertyName: '{5}'", this.GetObjectDescriptor(), DisplayCaption, Einzelpreis, Betrag, Steuer, propertyName);

            return listeEinzelpreis;
        }

        /// <summary>
        /// Liefert die Zuzahlung (inkl. Steuer für die Leistungsvorlage, d.h. in den für die Leistungsvorlage hinterlegten Einzelfallnachweisen
        /// </summary>
        /// <returns></returns>
        public decimal GetProzentualeZuzahlung()
        {
            // Only insurance prescriptions carry a co-payment; any other case type, or no case,
            // yields zero.
            if (Verordnung is _InsurancePrescription == false)
            {
                return decimal.Zero;
            }

            var zuzahlung = decimal.Zero;

            var listEinzelfallnachweise = Einzelfallnachweise.OrderBy(e => e.Datum).ToList();
            // With records, the co-payment is the sum of their stored Zuzahlung values, padded up
            // to Menge with copies of the latest-dated record exactly as in Calculate. For
            // example, Menge 5 with 3 records counts the last record three times.
            if (listEinzelfallnachweise.Count > 0)
            {
                foreach (var evn in listEinzelfallnachweise)
                {
                    zuzahlung += evn.Zuzahlung;
                    _logger.Debug("GetProzentualeZuzahlung -> Einzelfallnachweise: '{0}', Zuzahlung: '{1}'", Leistung?.UserKey, zuzahlung);
                }

                var anzahlEinzelfallnachweise = Einzelfallnachweise.Count;
                if (anzahlEinzelfallnachweise < Menge) // Menge größer als ermittelte Einzelfallnachweise
                {
                    var anzahlErgaenzeEinzelfallnachweise = Menge - anzahlEinzelfallnachweise;
                    for (int i = 1; i <= anzahlErgaenzeEinzelfallnachweise; i++) // Ergänze fehlende Einzelfallnachweise für die Leistungsvorlage
                    {
                        // Gehe das Listenende durch und referenziere den letzen Einzelfallnachweis.
                        var evn = listEinzelfallnachweise.OrderByDescending(e => e.Datum).FirstOrDefault();
                        zuzahlung += evn.Zuzahlung;
                        _logger.Debug("GetProzentualeZuzahlung -> virtueller Einzelfallnachweis: '{0}', Zuzahlung: '{1}'", Leistung?.UserKey, zuzahlung);
                    }
                }
            }
            else
            {
                // Without records, the single-unit co-payment for the case's own date is scaled by
                // Menge; a Menge of 0 or less leaves the unscaled value.
                zuzahlung = GetZuzahlung(null);
                if (Menge > 0)
                {
                    zuzahlung = zuzahlung * (decimal)Menge;
                    _logger.Debug("GetProzentualeZuzahlung -> Multiplied: '{0}', Zuzahlung: '{1}', Menge '{2}'", Leistung?.UserKey, zuzahlung, Menge);
                }
            }
            // The sum is rounded to cents with halves going away from zero, so 12.345 becomes
            // 12.35.
            zuzahlung = Math.Round(zuzahlung, 2, MidpointRounding.AwayFromZero);

            return zuzahlung;
        }

        /// <summary>
        /// Computes the co-payment for one unit of this line on a given service day. When no day is
        /// given, it falls back to CheckInDate, then CreationDate, then today.
        /// </summary>
        public decimal GetZuzahlung(DateTime? leistungstag)
        {
            if (Verordnung is _InsurancePrescription == false)
            {
                return decimal.Zero;
            }

            var prescription = (_InsurancePrescription)Verordnung;


            var verordnungsdatum = prescription.CheckInDate;
            var ausstellungsDatum = prescription.CreationDate;
            if (leistungstag == null && verordnungsdatum != null) // Heilmittel
            {// Verordnungsbezogene Berechnung
                leistungstag = verordnungsdatum;
            }

            if (leistungstag == null && ausstellungsDatum != null)
            {// Verordnungsbezogene Berechnung
                leistungstag = ausstellungsDatum;
            }

            if (leistungstag == null)
            {
                leistungstag = DateTime.Today;
            }


            // The co-payment is computed from a single unit price; units and factor are applied
            // only after BerechneZuzahlung.
            var amount = Einzelpreis;
            var zuzahlung = decimal.Zero;

            var isZuzahlungspflichtig = false;

            // A co-payment applies only if the price list requires one and, when the payer is a
            // DI.Insurance, that payer requires one too. For other payer types the price list's
            // decision stands.
            if (Preisliste.IsCoPaymentRequired == true)
            {
                isZuzahlungspflichtig = true;
            }

            if (isZuzahlungspflichtig)
            {
                if (prescription.PayMaster is DI.Insurance)
                {
                    isZuzahlungspflichtig = ((DI.Insurance)prescription.PayMaster).IsCoPaymentRequired();
                }
            }
            _logger.Debug("GetZuzahlung -> isZuzahlungspflichtig: '{0}'", isZuzahlungspflichtig);

            if (isZuzahlungspflichtig)
            {
                // BerechneZuzahlung receives the single Einzelpreis, the item type and the patient
                // details passed here: birth date, exemption period, social home and pregnancy.
                zuzahlung = _InsuranceInvoiceCase.BerechneZuzahlung(amount, leistungstag, isZuzahlungspflichtig, Leistung.ItemType
                    , prescription.DateOfBirth, prescription.CoPaymentFreeSince, prescription.CoPaymentFreeThrough, prescription.IsSocialHome == true
                    , prescription.CareSpecifics == CareSpecifics.Pregnancy);
            }

            // The result is scaled by units and factor and then rounded to cents. For example,
            // 1.00 per unit with Einheiten 2 and Faktor 1.5 gives 3.00.
            if (Einheiten > 0)
            {
                zuzahlung *= (decimal)Einheiten;
            }

            if (Faktor > 0)
            {
                zuzahlung *= (decimal)Faktor;
            }

            zuzahlung = Math.Round(zuzahlung, 2, MidpointRounding.AwayFromZero);
            _logger.Debug("GetZuzahlung -> Leistungstag: '{0}', Zuzahlung: '{1}'", leistungstag?.ToShortDateString(), zuzahlung);
            return zuzahlung;
        }

        /// <summary>
        /// Aktualisert Leistungsdaten
        /// </summary>
        protected void UpdateLeistung()
        {
            if (Einzelfallnachweise.Any())
            {
                // Every record is repointed to the new item; ToList takes a snapshot of the
                // collection before the loop writes to the records.
                foreach (var item in Einzelfallnachweise.ToList())
                {
                    item.Leistung = Leistung;
                }
            }

            if (Leistung != null)
            {
                _logger.Debug("UpdateLeistung -> Leistung: '{0}' - '{1}'", Leistung?.UOID, Leistung?.UserKey);
                // A missing price list is resolved from the case first, so that a rate can be
                // looked up.
                if (Preisliste == null)
                {
                    UpdatePreisliste();
                }

                if (Preisliste != null)
                {
                    _logger.Debug("UpdateLeistung -> Leistung: '{0}' - '{1}', Preisliste: '{2}' - '{3}'", Leistung?.UOID, Leistung?.UserKey, Preisliste?.UOID, Preisliste?.UserKey);

                    // Looks up the item's rate in the price list. Its price, its HPN for the case
                    // company and its volume replace the line's values, and the manual-price flag
                    // is cleared.
                    var rate = Preisliste.GetRate(Leistung, false);
                    if (rate != null)
                    {
                        Einzelpreis = rate.Price.GetValueOrDefault();
                        HPN = rate.GetInsuranceItemKey(Verordnung.Company);
                        // A rate without a volume falls back to one unit.
                        Einheiten = rate.Volume ?? 1;
                        IsEinzelpreisGeaendert = false;
                        // A price list with a tax rate sets Steuersatz; without one, Steuersatz
                        // keeps its old value and Steuer is zeroed.
                        if (Preisliste.TaxRate.HasValue)
                        {
                            Steuersatz = Preisliste.TaxRate.Value;
                        }
                        else
                        {
                            Steuer = decimal.Zero;
                        }
                    }
                    else
                    {
                        // When the price list has no rate for the item, price and HPN are cleared
                        // and one unit is assumed, while the tax rate still follows the price
                        // list.
                        Einzelpreis = decimal.Zero;
                        HPN = string.Empty;
                        Einheiten = 1;
                        IsEinzelpreisGeaendert = false;

                        if (Preisliste.TaxRate.HasValue)
                        {
                            Steuersatz = Preisliste.TaxRate.Value;
                        }
                        else
                        {
                            Steuer = decimal.Zero;
                        }
                    }
                }
            }
            else
            {
                // Without an item, every price-related value is reset, but the price list itself
                // is kept.
                Einzelpreis = decimal.Zero;
                HPN = string.Empty;
                Einheiten = 1;
                IsEinzelpreisGeaendert = false;
                Steuersatz = 0;
            }
        }

        /// <summary>
        /// Aktualisert die Preisliste
        /// </summary>
        public void UpdatePreisliste()
        {
            // A price list can only be chosen for a case that has a company; otherwise the line
            // loses its price list.
            if (Verordnung != null && Verordnung.Company != null)
            {
                // The dates fall back in a chain: ReferenceDate or today, then CreationDate or
                // that value, then CheckInDate or the creation value. With only CreationDate set,
                // the reference date is today and both the check-in and effective dates equal
                // CreationDate.
                var neueVerordnungsdatum = Verordnung.ReferenceDate ?? DateTime.Today;
                var ausstellungsDatum = Verordnung.CreationDate ?? neueVerordnungsdatum;
                var checkInDate = Verordnung.CheckInDate ?? ausstellungsDatum;
                var wirksamesAnDatum = Verordnung.CheckInDate ?? checkInDate;
                // A case without a PriceGroup yields null here, and the comparison below then
                // clears the line's price list.
                var preisliste = Verordnung?.PriceGroup?.GetPriceList(neueVerordnungsdatum, checkInDate, wirksamesAnDatum, ausstellungsDatum, Verordnung.Company, Currency.EUR, throwOnError: true);
                // Assigns only when the UOID differs, so an equal price list is not reassigned.
                if (Preisliste?.UOID != preisliste?.UOID)
                {
                    Preisliste = preisliste;
                    _logger.Debug("UpdatePreisliste -> Leistung: '{0}' - '{1}', alte Preisliste: '{2}' - '{3}', neue Preisliste: '{4}' - '{5}'", Leistung?.UOID, Leistung?.UserKey, preisliste?.UOID, preisliste?.UserKey, Preisliste?.UOID, Preisliste?.UserKey);
                }
            }
            else
            {
                Preisliste = null;
                _logger.Debug("UpdatePreisliste -> Leistung: '{0}' - '{1}', Preisliste auf null gesetzt", Leistung?.UOID, Leistung?.UserKey);
            }
        }

        protected override void OnBuildValidationRules()
        {
            base.OnBuildValidationRules();

            // A line needs a case and an item before it can be saved.
            this.AddRequiredRule(nameof(Verordnung));
            this.AddValidationRule(nameof(Leistung), () => Leistung != null ? string.Empty : "Bitte wählen Sie eine Leistung für die Leistungsvorlage aus.");

            // Across the whole case, the summed Menge of all lines with the same item must be at
            // least the number of records for that item. Lines with Menge 3 and 4 allow up to 7
            // records; an eighth triggers this message.
            this.AddValidationRule(nameof(Menge), () =>
            {
                var evnListForLeistung = Verordnung.Einzelfallnachweise.Where(e => e.Leistung == Leistung).ToList();
                var leistungsvorlagenForLeistung = Verordnung.Leistungsvorlagen.Where(l => l.Leistung == Leistung).ToList();

                var spezifikationen = leistungsvorlagenForLeistung.Sum(l => l.Menge);
                var anzahlErfassterEvn = evnListForLeistung.Count();

                _logger.Trace("ValidationRule -> Leistung: '{0}', AnzahlEinzelfallnachweise: '{1}', GesamtMengeLeistung: '{2}', Ergebnis: '{3}' ", Leistung?.UserKey, anzahlErfassterEvn, spezifikationen, anzahlErfassterEvn > spezifikationen);

                _logger.Trace("ValidationRule -> Leistungsvorlagen: '{0}', '{1}', '{2}', '{3}'", leistungsvorlagenForLeistung.Count(), string.Join(", ", leistungsvorlagenForLeistung.Select(l => l.DisplayCaption)), Identity, Session);

                if (anzahlErfassterEvn > spezifikationen)
                {
                    return $"Die Gesamtmenge '{spezifikationen}' für die Leistung '{Leistung?.UserKey}' darf nicht kleiner sein als die Anzahl '{anzahlErfassterEvn}' der erfassten Einzelfallnachweise für diese Leistung.{Environment.NewLine}{Environment.NewLine}Ermittelte Einzelfallnachweise: '{string.Join(", ", evnListForLeistung.Select(e => e.DisplayCaption))}'";
                }

                return string.Empty;
            });
        }

        protected override void OnBuildDeletionRules()
        {
            base.OnBuildDeletionRules();

            // Deletion is refused while records exist, once the case is Cleared or later, or after
            // a commission settlement has been made for this line.
            this.AddDeletionRule(() => Einzelfallnachweise.Any(), () => $"Die Leistungsvorlage für '{Leistung?.UserKey}' kann nicht gelöscht werden, da bereits Einzelfallnachweise für diese Leistungsvorlage erfasst wurden.");

            this.AddDeletionRule(() => Verordnung?.Flowstate >= Enumerations.Flowstate.Cleared, () => $"Die Leistungsvorlage für '{Leistung?.UserKey}' kann nicht gelöscht werden, da die Verordnung bereits abgerechnet wurde.");
            this.AddDeletionRule(() => IsProvisionsabrechnungErstellt, () => $"Die Leistungsvorlage für '{Leistung?.UserKey}' kann nicht gelöscht werden, da für diese Leistung bereits Provisionsabrechnungspositionen erstellt wurden.");
        }

        #region ISupportRuleViolationObjectDescription
        /// <summary>
        /// Liefert eine Objekt-Beschreibung von der Verordnung
        /// </summary>
        protected override string GetRuleViolationObjectDescription()
        {
            // The description is taken from the case; without a case this gives null.
            return ((ISupportRuleViolationObjectDescription)Verordnung)?.GetRuleViolationObjectDescription();
        }
        #endregion

        /// <summary>
        /// Liefert die Beschreibung der Leistungsvorlage
        /// </summary>
        /// <returns>Die Beschreibung der Leistungsvorlage</returns>
        protected override string GetCaption()
        {
            return $"Leistung: '{Leistung?.UserKey}', Menge: '{Menge}', Einheiten: '{Einheiten}, 'Faktor: '{Faktor}', Einzelpreis: '{Einzelpreis.ToString("C2")}', Betrag: '{Betrag.ToString("C2")}'";
        }

        /// <summary>
        /// Liefert für eine Leistungsvorlage: <see cref="true"/> falls für die Leistungsvorlage (Heilmittel) Einzelfallnachweise erfasst worden sind, anderenfalls <see cref="false"/>
        /// </summary>
        public bool HasEinzelfallnachweise()
        {
            var result = Einzelfallnachweise.Any();
            _logger.Debug("HasEinzelfallnachweise -> result: '{0}'", result);
            return result;
        }

        protected override void LocationSerialize()
        {
            // The line cannot be mirrored without a case, and a deleted case means nothing is
            // mirrored.
            if (Verordnung == null)
            {
                throw new InvalidOperationException($"Der Fall für die Leistung '{Kennung}' existiert nicht.");
            }

            if (Verordnung.IsDeleted)
            {
                return;
            }

            // Standort auf dem die Verordnung abgelegt ist
            var locationIdentities = this.GetDataLayer<TZalraviaDataLayer>().GetLocationIdentities(Verordnung, true);

            foreach (var locationIdentity in locationIdentities) // alle Standorte mit gleicher Organisationseinheit ermitteln
            {
                var uow = this.GetDataLayer<TZalraviaDataLayer>().GetLocationUnitOfWorkById(locationIdentity);

                try
                {
                    //Temporärer schreibender Zugriff auf BP-DB
                    uow.BeginTransaction();

                    // _InvoiceCase -> SchedulingCaseItem

                    var query = new DevExpress.Xpo.XPQuery<sytevel.Core.bl.XPO.TZalravia.Scheduler.Model.SchedulingCase>(uow).Where(pat => pat.UOID == Verordnung.UOID);

                    var schedulingCase = query.FirstOrDefault();

                    ExceptionFactory.ThrowIf(schedulingCase == null, "Der Planungsfall für den Fall '{0}' existiert nicht. <Standort: '{1}'>", Verordnung.UserKey, locationIdentity);

                    // The mirror item is keyed by this line's Identity, so repeated calls update
                    // one item instead of adding new ones.
                    var item = new DevExpress.Xpo.XPQuery<sytevel.Core.bl.XPO.TZalravia.Scheduler.Model.SchedulingCaseItem>(uow)
                                .Where(rp => rp.LeistungsvorlageID == this.Identity)
                                .FirstOrDefault();

                    if (item == null)
                    {
                        // A new item starts with a planning code made of spaces and IsAdjusted
                        // false.
                        item = new sytevel.Core.bl.XPO.TZalravia.Scheduler.Model.SchedulingCaseItem(uow);
                        item.PatientCode = schedulingCase.PatientCode;
                        item.LeistungsvorlageID = Identity;
                        item.PlanningCode = "            ";
                        item.IsAdjusted = false; // Werden in den Standorten übernommen vfür Aktualisierung
                    }

                    _logger.Trace("Save Item: '{0}', UserKey: '{1}', Quantity: '{2}', isSchedulingChanged: '{3}'", Identity, Kennung, Menge * Faktor, IsSchedulingChanged);

                    // A scheduling change marks the item as adjusted; the flag is not cleared
                    // here.
                    if (this.IsSchedulingChanged)
                    {
                        item.IsAdjusted = true;
                    }

                    // Only an item whose PlanningCode is null or empty, and which is adjusted,
                    // copies the code from the patient's first Scheduling with the same Kennung.
                    // The code of spaces given to new items does not count as empty.
                    if (string.IsNullOrEmpty(item.PlanningCode))
                    {
                        if (item.IsAdjusted == true)
                        {
                            var query2 = new DevExpress.Xpo.XPQuery<sytevel.Core.bl.XPO.TZalravia.Scheduler.Model.Scheduling>(uow);

                            var planung = (from d in query2
                                           where d.PatientCode == schedulingCase.PatientCode
                                              && d.ServiceUserKey == Kennung
                                           select d).FirstOrDefault();

                            if (planung != null)
                            {
                                item.PlanningCode = planung.PlanningCode;
                            }
                        }
                    }

                    if (string.IsNullOrEmpty(item.PatientCode))
                    {
                        item.PatientCode = schedulingCase.PatientCode;
                    }

                    // Quantity is Menge times Einheiten converted to int, which rounds to the
                    // nearest even number: 2.5 gives 2 and 3.5 gives 4.
                    item.Quantity = Convert.ToInt32(Menge * Einheiten);

                    // The service key (from Kennung through Left(5)), the case UOID and Frequenz
                    // are refreshed on every call, including for existing items.
                    item.ServiceUserKey = Kennung.Left(5);
                    item.InvoiceCaseUOID = Verordnung.UOID;
                    item.Frequency = Frequenz;

                    uow.CommitTransaction();
                }
                catch (Exception)
                {
                    uow.RollbackTransaction();
                    throw;
                }
                finally
                {
                    // The unit of work is disposed whether or not the commit succeeded.
                    uow?.Dispose();
                }
            }

            // Afterwards, the identities returned for false are passed to LocationRemove, which
            // deletes this line's scheduling items at those locations.
            var locationIdentitiesOnlyDest = this.GetDataLayer<TZalraviaDataLayer>().GetLocationIdentities(Verordnung, false);

            LocationRemove(locationIdentitiesOnlyDest);
        }

        protected override void OnBuildLocationDeletionRules(string locationIdentiy)
        {
            base.OnBuildLocationDeletionRules(locationIdentiy);
        }

        protected override void LocationRemove(List<string> locationIdentities)
        {
            // Standort auf dem die Verordnung abgelegt ist
            if (Verordnung == null)
            {
                throw new InvalidOperationException($"Der Fall für die Leistung '{Kennung}' existiert nicht.");
            }

            if (locationIdentities == null)
            {
                // Without an explicit list, the same identities as in LocationSerialize are used.
                locationIdentities = this.GetDataLayer<TZalraviaDataLayer>().GetLocationIdentities(Verordnung, true);
            }

            foreach (var locationIdentity in locationIdentities) // alle Standorte mit gleicher Organisationseinheit ermitteln
            {
                var uow = this.GetDataLayer<TZalraviaDataLayer>().GetLocationUnitOfWorkById(locationIdentity);
                // LocationQueryDelete runs for each location before that location's items are
                // deleted.
                LocationQueryDelete(locationIdentity);

                try
                {
                    //Temporärer schreibender Zugriff auf BP-DB
                    if (!uow.InTransaction)
                    {
                        uow.BeginTransaction();
                    }

                    // Every scheduling item keyed by this line's Identity is deleted, so
                    // duplicates are removed as well.
                    var query = new DevExpress.Xpo.XPQuery<sytevel.Core.bl.XPO.TZalravia.Scheduler.Model.SchedulingCaseItem>(uow)
                                            .Where(rp => rp.LeistungsvorlageID == this.Identity);

                    foreach (var item in query)
                    {
                        item.Delete();
                    }

                    uow.CommitTransaction();
                }
                catch (Exception)
                {
                    // A failure undoes that location's deletions and is rethrown, which stops the
                    // loop; locations already handled stay committed.
                    uow.RollbackTransaction();
                    throw;
                }
                finally
                {
                    uow?.Dispose();
                }
            }
        }

        /// <summary>
        /// Speichert zur vorbericht behandlung die Preiseinformationen
        /// </summary>
        public class PreisInfo
        {
            /// <summary>
            /// Ruft die Leistungsnummer ab
            /// </summary>
            public string Leistung { get; set; }

            /// <summary>
            /// Ruft den Leistungstag ab
            /// </summary>
            public DateTime? Leistungstag { get; set; }

            /// <summary>
            /// Ruft die Preislisten-Nummer ab
            /// </summary>
            public string Preisliste { get; set; }

            /// <summary>
            /// Ruft die Gültigkeit der Preisliste ab
            /// </summary>
            public DateTime? PreislisteGueltigAb { get; set; }

            /// <summary>
            /// Ruft die Information zur Preislisten-Trennung nach ab
            /// </summary>
            public string PreislisteTrennungNach { get; set; }

            /// <summary>
            /// Ruft den Einzelpreis ab
            /// </summary>
            public decimal? Einzelpreis { get; set; }

            /// <summary>
            /// Ruft den Faktor ab
            /// </summary>
            public double? Faktor { get; set;}

            /// <summary>
            /// Ruft den Einzelbetrag ab
            /// </summary>
            public decimal? EinzelBetrag { get; set; }

            /// <summary>
            /// Ruft den Gesamtbetrag ab
            /// </summary>
            public decimal? GesamtBetrag { get; set; }

            /// <summary>
            /// Ruft die Steuer ab
            /// </summary>
            public decimal? Steuer { get; set; }
            
            /// <summary>
            /// Ruft den Steuersatz ab ab
            /// </summary>
            public double? Steuersatz { get; set; }

            /// <summary>
            /// Ruft ab ob der Einzelbetrag verwendet wird
            /// </summary>
            public bool? UseEinzelbetrag { get; set; }

            /// <summary>
            /// Ruft die Anzahl ab
            /// </summary>
            public double? Menge { get; set; }

            /// <summary>
            /// Ruft die Verpackungseinheit ab
            /// </summary>
            public double? VerpackungsEinheit { get; set; }

            /// <summary>
            /// Ruft den Beitrag je Einheit ab
            /// </summary>
            public decimal? BetragProEinheit { get; set; }

            /// <summary>
            /// Sagt aus ob der Preis manuell Ver&auml;ndert wurde
            /// </summary>
            public bool IsPreisManuell { get; set; }
        }
    }
}
