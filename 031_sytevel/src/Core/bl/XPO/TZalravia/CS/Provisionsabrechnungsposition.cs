/*
 * Persists one commission line that links a Behandler, Patient, Leistung and Verordnung to a
 * commission statement (Salary) and stores how its Betrag was derived. Calculate picks a rate from
 * the Behandler's commission profile and applies the stored sign factor.
 * StorniereProvisionsabrechnung hands the line to an open SalaryCancellation of the same
 * Behandler, creating and committing one in a separate unit of work when none exists, and then
 * releases the flags on linked Einzelfallnachweis and Leistungsvorlage records. Validation rules,
 * deletion rules and an on-deleted action tie the line to the state of its statement and its
 * Einzelfallnachweis.
 */
namespace sytevel.Core.bl.XPO.TZalravia.CS {
	using System;
    using System.Linq;
	using DevExpress.Xpo;
	using DevExpress.Data;
	using DevExpress.Data.Filtering;
	using sytevel.Common.Core.Xpo;
	using sytevel.Common.Core.Xpo.Attributes;
	using sytevel.Common.Core.Xpo.Extensions;
	using sytevel.Core.bl.XPO.TZalravia.DB;
    using NLog;
    using sytevel.Common;
    using sytevel.Core.bl.XPO.TZalravia.DI;
    using sytevel.Core.bl.XPO.TZalravia.IC;
    using sytevel.Core.bl.XPO.TZalravia.RS;

    /// <summary>
    /// Provisionsabrechnungsposition
    /// </summary>
    [Persistent("Provisionsabrechnungsposition")]
    [EntityChild(typeof(Salary), "Provisionsabrechnung")]
	[EntityChild(typeof(_InvoiceCase), "Verordnung")]
	public class Provisionsabrechnungsposition : DBNetEntity {
        private static readonly Logger _logger = LogManager.GetCurrentClassLogger();

		DateTime? _erstelltAm;

		/// <summary>
		/// Both date properties are mapped to a date column type, and Default sets both to today.
		/// </summary>
		[Persistent("ErstelltAm")]
		[DbType("date")]
		public DateTime? ErstelltAm {
		    get => _erstelltAm; 
            set => SetPropertyValue(nameof(ErstelltAm), ref _erstelltAm, value);
		}
		
		DateTime? _datum;

		[Persistent("Datum")]
		[DbType("date")]
		public DateTime? Datum {
		    get => _datum; 
            set => SetPropertyValue(nameof(Datum), ref _datum, value);
		}

		decimal _umsatz;
	

		[Persistent("Umsatz")]
		public decimal Umsatz {
		    get => _umsatz; 
            set => SetPropertyValue(nameof(Umsatz), ref _umsatz, value);
		}
		

		double _prozentsatz;
	

		[Persistent("Prozentsatz")]
		public double Prozentsatz {
		    get => _prozentsatz; 
            set => SetPropertyValue(nameof(Prozentsatz), ref _prozentsatz, value);
		}
		

		decimal _festbetrag;
	

		[Persistent("Festbetrag")]
		public decimal Festbetrag {
		    get => _festbetrag; 
            set => SetPropertyValue(nameof(Festbetrag), ref _festbetrag, value);
		}
		

		Enumerations.Provisionstyp _provisionstyp;
	

		[Persistent("Provisionstyp")]
		public Enumerations.Provisionstyp Provisionstyp {
		    get => _provisionstyp; 
            set => SetPropertyValue(nameof(Provisionstyp), ref _provisionstyp, value);
		}
		

		/// <summary>
		/// Calculate multiplies Betrag by this factor as its last step, but only sets the factor
		/// itself in its zeroing branches, so a caller must set it (for example 1 or -1)
		/// beforehand; left at the default 0, every calculated Betrag ends up 0.
		/// </summary>
		double _vorzeichenfaktor;
	

		[Persistent("Vorzeichenfaktor")]
		public double Vorzeichenfaktor {
		    get => _vorzeichenfaktor; 
            set => SetPropertyValue(nameof(Vorzeichenfaktor), ref _vorzeichenfaktor, value);
		}

        decimal _betrag;
	

		[Persistent("Betrag")]
		public decimal Betrag {
		    get => _betrag; 
            set => SetPropertyValue(nameof(Betrag), ref _betrag, value);
		}
		

		bool _isReadOnly;
	

		/// <summary>
		/// A read-only line makes HasToBeStorniert true, blocks deletion, and on cancellation can
		/// release the Einzelfallnachweis and Leistungsvorlage flags of its Verordnung.
		/// </summary>
		[Persistent("IsReadOnly")]
		public bool IsReadOnly {
		    get => _isReadOnly; 
            set => SetPropertyValue(nameof(IsReadOnly), ref _isReadOnly, value);
		}

		bool _isStorniert;
		
		[Persistent("IsStorniert")]
		public bool IsStorniert {
		    get => _isStorniert; 
		    set => SetPropertyValue(nameof(IsStorniert), ref _isStorniert, value);
		}

		/// <summary>
		/// A non-null value marks this line as a cancellation line; StorniereProvisionsabrechnung
		/// refuses such lines and a deletion rule blocks deleting them.
		/// </summary>
		private Provisionsabrechnungsposition _ursprungsPosition;

		/// <summary>
		/// Wird bei Stornopositionen vorbelegt mit der Ursprungsposition.
		/// </summary>
		[ExplicitLoading(1)]
        [Association]
		public Provisionsabrechnungsposition UrsprungsPosition {
		    get => _ursprungsPosition; 
		    set => SetPropertyValue(nameof(UrsprungsPosition), ref _ursprungsPosition, value);
		}
	
		/// <summary>
		/// Collection side of UrsprungsPosition: the cancellation lines that point back at this
		/// line.
		/// </summary>
		[Association()]
		XPCollection<Provisionsabrechnungsposition> _StornoPositionen {
			get { return GetCollection<Provisionsabrechnungsposition>(nameof(_StornoPositionen)); }
		}

		Salary _provisionsabrechnung;
		
		[ExplicitLoading(1)]
        [Association]
		public Salary Provisionsabrechnung {
		    get => _provisionsabrechnung; 
            set => SetPropertyValue(nameof(Provisionsabrechnung), ref _provisionsabrechnung, value);
		}
	

		_InvoiceCase _verordnung;
		
		[ExplicitLoading(1)]
        [Association]
		public _InvoiceCase Verordnung {
		    get => _verordnung; 
            set => SetPropertyValue(nameof(Verordnung), ref _verordnung, value);
		}
	

		/// <summary>
		/// The single reference and the collection below use different association names, so XPO
		/// pairs them with two separate relations on Einzelfallnachweis.
		/// </summary>
		[ExplicitLoading(1)]
		[Association("Provisionsabrechnungsposition-Einzelfallnachweis")]
		public Einzelfallnachweis Einzelfallnachweis {
			get => _einzelfallnachweis;
			set => SetPropertyValue(nameof(Einzelfallnachweis), ref _einzelfallnachweis, value);
		}

		Einzelfallnachweis _einzelfallnachweis;

		[Association("Einzelfallnachweis-Provisionsabrechnungsposition")]
		XPCollection<Einzelfallnachweis> _Einzelfallnachweise
		{
			get { return GetCollection<Einzelfallnachweis>(nameof(_Einzelfallnachweise)); }
		}

		Item _leistung;
		

		[ExplicitLoading(1)]
        [Association]
		public Item Leistung {
		    get => _leistung; 
            set => SetPropertyValue(nameof(Leistung), ref _leistung, value);
		}
	

		Provider _behandler;
		
		[ExplicitLoading(1)]
        [Association]
		public Provider Behandler {
		    get => _behandler; 
            set => SetPropertyValue(nameof(Behandler), ref _behandler, value);
		}
	

		Patient _patient;
		
		[ExplicitLoading(1)]
        [Association]
		public Patient Patient {
		    get => _patient; 
            set => SetPropertyValue(nameof(Patient), ref _patient, value);
		}
	

		public Provisionsabrechnungsposition(Session session)
			: base(session) {
		}

		/// <summary>
		/// New lines start as type None with every amount at zero, including Vorzeichenfaktor, so
		/// Betrag stays 0 until a sign factor is set.
		/// </summary>
		protected override void Default() {
			base.Default();
			
			ErstelltAm = DateTime.Today;
			Datum = DateTime.Today;
			Umsatz = 0;
			Prozentsatz = 0;
			Festbetrag = 0;
			Provisionstyp = Enumerations.Provisionstyp.None;
			Vorzeichenfaktor = 0;
            Betrag = 0;
            IsReadOnly = false;
		}

		protected override string GetClassID() {
		    return "CS1";
		}

        /// <summary>
        /// A null Provisionsabrechnung makes the comparison false, so the result then depends only
        /// on IsReadOnly.
        /// </summary>
        public bool HasToBeStorniert() {
            return Provisionsabrechnung?.Flowstate == IC.Enumerations.Flowstate.Invoiced || IsReadOnly;
        }

		/// <summary>
		/// Bei stornierten Verordnungen muss es eine Stornoposition geben.
		/// Dort wird die Provisionsabrechnungsposition vollständig negtiv gebucht.
		/// </summary>
		public void StorniereProvisionsabrechnung() {
			// Both guards run first, so a line already cancelled or a line that is itself a
			// cancellation line throws before any statement is looked up or created.
			ExceptionFactory.ThrowIf(IsStorniert, "Eine stornierte Provisionsabrechnungsposition kann nicht erneut storniert werden.");
			ExceptionFactory.ThrowIf(UrsprungsPosition != null, "Eine Stornoposition kann nicht storniert werden.");

			// Only the first cancellation statement of the same Behandler in state Cleared is
			// reused; any further matches are ignored.
			var storno = Session.Query<SalaryCancellation>().FirstOrDefault(sc => sc.Provider == Behandler && sc.Flowstate == IC.Enumerations.Flowstate.Cleared);
			if (storno == null) {
				// The new statement is built and committed in its own unit of work, so it is saved
				// before this line's session commits.
				using (var uow = GetDataLayer().CreateUnitOfWork()) {
					// Behandler, _NoName and Company are loaded by key into the new unit of work
					// because entities assigned to newStorno must belong to that same unit of
					// work.
					var behandler = uow.GetEntityByKey<Provider>(this.Behandler.UOID);
					var payMaster = uow.GetEntityByKey<_NoName>(this.Behandler.UOID);
					var company = uow.GetEntityByKey<Company>(this.Verordnung.Company.UOID);

					var newStorno = uow.CreateEntity<SalaryCancellation>();
					newStorno.Provider = behandler;
					newStorno.CreationDate = DateTime.Today;
					newStorno.PayMaster = payMaster;
                    newStorno.Company = company;
					// Propagates to Cleared (the open state looked for above) only when the new
					// statement starts below that state.
					if (newStorno.Flowstate < IC.Enumerations.Flowstate.Cleared) { newStorno.Propagate(1); }
					uow.CommitChanges();

					// The committed statement is reloaded by key so that the object used below
					// belongs to this line's Session.
					storno = Session.GetEntityByKey<SalaryCancellation>(newStorno.UOID);
				}
			}

			storno.AddStornoProvisionsabrechnungsposition(this);

			// The linked Einzelfallnachweis is fetched through GetXPUnitOfWork and detached from
			// this line, and its flag is cleared so a new commission line can be created for it.
			if (Einzelfallnachweis != null) {
				var einzelfallnachweis = GetXPUnitOfWork().GetEntityByKey<Einzelfallnachweis>(Einzelfallnachweis.Identity);
				einzelfallnachweis.Provisionsabrechnungsposition = null;
				einzelfallnachweis.IsProvisionsabrechnungErstellt = false;
			}

			if (IsReadOnly) {
				// Collects the lines of the same Verordnung and Leistung that are neither
				// cancelled nor of type Storno; only when none remain are the blocked records
				// released.
				var sum = this.Verordnung.Provisionsabrechnungspositionen.Where(p => p.Leistung == Leistung && !p.IsStorniert && p.Provisionstyp != Enumerations.Provisionstyp.Storno).ToList();

				//alle blockierten Einzelfallnachweise wieder freigeben
				if(!sum.Any()) {
					_logger.Trace("{0} StorniereProvisionsabrechnung -> Alle Positionen mit Leistung '{1}' sind storniert", GetObjectDescriptor(), Leistung?.UserKey);
					foreach(var einzelfallnachweis in this.Verordnung.Einzelfallnachweise.Where(e => e.IsProvisionsabrechnungErstellt && e.Leistung == Leistung)) {
						einzelfallnachweis.IsProvisionsabrechnungErstellt = false;
						_logger.Trace("{0} StorniereProvisionsabrechnung -> Einzelfallnachweis: '{1}', IsProvisionsabrechnungErstellt: '{2}'", GetObjectDescriptor(), einzelfallnachweis.DisplayCaption, einzelfallnachweis.IsProvisionsabrechnungErstellt);
					}

					foreach(var leistungsvorlage in this.Verordnung.Leistungsvorlagen.Where(lv => lv.IsProvisionsabrechnungErstellt && lv.Leistung == Leistung)) {
						leistungsvorlage.IsProvisionsabrechnungErstellt = false;
						_logger.Trace("{0} StorniereProvisionsabrechnung -> Leistungsvorlage: '{1}', IsProvisionsabrechnungErstellt: '{2}'", GetObjectDescriptor(), leistungsvorlage.DisplayCaption, leistungsvorlage.IsProvisionsabrechnungErstellt);
					}
				}
				else if(_logger.IsTraceEnabled) {
					foreach (var position in sum) {
						_logger.Trace("{0} StorniereProvisionsabrechnung -> nich stornierte Position: '{1}'", GetObjectDescriptor(), position.GetObjectDescriptor());
					}
				}
			}
		}

		/// <summary>
		/// Example: with a profile rate of 12.5 percent for the Leistung, BetragOhneSteuer of 200
		/// and Vorzeichenfaktor -1, the result is Umsatz 200, Prozentsatz 12.5, Festbetrag 0,
		/// Betrag 200 * 0.125 * -1 = -25 and type Sondersatz.
		/// </summary>
		public void Calculate() {
			var behandler = Behandler;
			var profile = behandler.Provisionsprofil;
			var beginn = behandler.Provisionsbeginn;

			// Both checks throw before anything is changed, so a Behandler without a profile or
			// without a start date leaves the line untouched.
			ExceptionFactory.ThrowIf(profile == null, "Der Mitarbeiter '{0}' hat kein Provisionsprofil.", behandler.DisplayCaption);
            ExceptionFactory.ThrowIf(beginn == null, "Der Mitarbeiter '{0}' hat keinen Vergütungsbeginn.", behandler.DisplayCaption);
			var clearingDate = Verordnung.ClearingDate;
			// This check runs before the Storno check, so when the Behandler's start date lies
			// after the Verordnung's clearing date even a Storno line is reset to type None with
			// all values at zero.
			if (beginn > clearingDate) {
				Provisionstyp = Enumerations.Provisionstyp.None;
				Umsatz = 0;
				Prozentsatz = 0;
				Festbetrag = 0;
                Betrag = 0;
				Vorzeichenfaktor = 0;
				return;
			}

			// Cancellation lines keep the values they were given and are not recalculated.
			if (Provisionstyp == Enumerations.Provisionstyp.Storno) {
				return;
			}

			// Only a rate whose Source is this line's Leistung applies; if that rate has both a
			// positive percentage and a positive amount, the percentage branch wins.
			var rate = profile.Rates.FirstOrDefault(r => r.Source == Leistung);

			if (rate != null) {
				if (rate.Percentage != null && rate.Percentage.Value > 0) {
					Umsatz = this.Einzelfallnachweis.BetragOhneSteuer;
					Prozentsatz = rate.Percentage.Value;
					Festbetrag = 0;
					Betrag = this.Einzelfallnachweis.BetragOhneSteuer * (decimal)(Prozentsatz / 100.0);
					Provisionstyp = Enumerations.Provisionstyp.Sondersatz;
				}
				else if (rate.Amount != null && rate.Amount.Value > 0) {
					Umsatz = this.Einzelfallnachweis.BetragOhneSteuer;
					Prozentsatz = 0;
					Festbetrag = rate.Amount.Value;
					Betrag = Festbetrag;
					Provisionstyp = Enumerations.Provisionstyp.Festbetrag;
				}
				else {
					// A matching rate with neither a positive percentage nor a positive amount
					// yields no commission and does not fall back to the profile's default
					// percentage.
					Umsatz = 0;
					Prozentsatz = 0;
					Festbetrag = 0;
					Betrag = 0;
					Provisionstyp = Enumerations.Provisionstyp.None;
					Vorzeichenfaktor = 0;
				}
			}
			else {
				// Without an item-specific rate, the profile's default percentage applies and the
				// type becomes Standardsatz.
				Umsatz = this.Einzelfallnachweis.BetragOhneSteuer;
				Prozentsatz = profile.DefaultPercentage.Value;
				Festbetrag = 0;
				Betrag = this.Einzelfallnachweis.BetragOhneSteuer * (decimal)(Prozentsatz / 100.0);
				Provisionstyp = Enumerations.Provisionstyp.Standardsatz;
			}

            // The sign is applied after each branch, so with a factor of 0, including the one set
            // in the zeroing branch, Betrag ends up 0.
            Betrag *= (decimal)Vorzeichenfaktor;

            _logger.Debug("{0} Calculate -> Umsatz: '{1}', Prozentsatz: '{2}', Festbetrag: '{3}', Provisionstyp: '{4}', Vorzeichenfaktor: '{5}', Betrag: '{6}'", GetObjectDescriptor(), Umsatz, Prozentsatz, Festbetrag, Provisionstyp, Vorzeichenfaktor, Betrag);
        }

        protected override void OnBuildValidationRules() {
			base.OnBuildValidationRules();

			this.AddRequiredRule(nameof(Provisionsabrechnung));
			this.AddRequiredRule(nameof(Verordnung));
			this.AddRequiredRule(nameof(Leistung));
			this.AddRequiredRule(nameof(Behandler));
			this.AddRequiredRule(nameof(Patient));
			this.AddRequiredRule(nameof(ErstelltAm));
			this.AddRequiredRule(nameof(Datum));

			// Rejects a line that carries both a positive percentage and a positive fixed amount;
			// Calculate's branches set at most one of them, so this only fails for values set
			// elsewhere.
			this.AddValidationRule(nameof(Festbetrag), () => {
				if(Prozentsatz > 0 && Festbetrag > 0) {
					return "Fehler bei der Berrechnung der Provision vom Einzelfallnachwei: '" + Einzelfallnachweis?.DisplayCaption + 
						"' in der Verordnung '" + Verordnung?.DisplayCaption + "' für den Mitarbeiter '" + Behandler?.UserKey + 
						"' Es kann nur ein Prozentsatz oder ein Festbetrag berechnet werden.";
				}
				return string.Empty;
			});
		}
		
		protected override void OnBuildDeletionRules() {
			base.OnBuildDeletionRules();

			// Each deletion rule returns a message that blocks deletion when its condition holds
			// and an empty string otherwise.
			this.AddDeletionRule(() => {
				if(Provisionsabrechnung.Flowstate == IC.Enumerations.Flowstate.Invoiced) {
					return "'Die Provisionsabrechnungsposition '" + DisplayCaption + "' kann nicht gelöscht werden, da die Provisionsabrechnung bereits fakturiert wurde.";
				}
				return string.Empty;
			});
			
			this.AddDeletionRule(() => {
				if(IsStorniert) {
					return "'Die Provisionsabrechnungsposition '" + DisplayCaption + "' wurde bereits storniert. Stornierte Provisionsabrechnungspositionen können nicht gelöscht werden.";
				}
				return string.Empty;
			});

			this.AddDeletionRule(() => {
				if(UrsprungsPosition != null) {
					return "'Die Provisionsabrechnungsposition '" + DisplayCaption + "' ist eine Stornoposition für '" + UrsprungsPosition?.DisplayCaption + "'. Stornopositionen können nicht gelöscht werden.";
				}
				return string.Empty;
			});

			this.AddDeletionRule(() => {
				if(this.IsReadOnly) {
					return "'Die Provisionsabrechnungsposition '" + this.DisplayCaption + "' kann nicht gelöscht werden, da die Position schreibgeschützt ist." + Environment.NewLine 
						+ Environment.NewLine + "Die Position ist schreibgeschützt, da diese vor der Umstellung auf Provisionsabrechnung mit Einzelfallnachweisen erstellt wurde.";
				}
				return string.Empty;
			});
        }

		protected override void OnBuildOnDeletedActions() {
			base.OnBuildOnDeletedActions();
			
			// When the line is deleted, its Einzelfallnachweis is detached and its flag cleared,
			// mirroring what StorniereProvisionsabrechnung does for cancelled lines.
			if(this.Einzelfallnachweis != null && this.Einzelfallnachweis.Provisionsabrechnungsposition != null) {
				this.AddOnDeletedAction(this.Einzelfallnachweis, p => {
					p.Provisionsabrechnungsposition = null;
					p.IsProvisionsabrechnungErstellt = false;
				});
			}
		}

		/// <summary>
		/// Überschreibt XPBaseEntity.DisplayCaption
		/// so wird in Windows-Controlls und Crystal-Reports für Entities der Schriftzug zurückgreliefert, der aussen am Controll stehen soll (LabelControl.Text)
		/// </summary>
		protected override string GetCaption() {
			// The caption concatenates date, Leistung UserKey and Behandler UserKey in quotes; a
			// null part leaves an empty value between its quotes.
			var leistungsdatum = "Leistungsdatum: '" + Datum?.ToShortDateString();
			var leistung = "', Leistung: '" + Leistung?.UserKey;
			var mitarbeiter = "', Mitarbeiter: '" + Behandler?.UserKey + "'";

			return leistungsdatum + leistung + mitarbeiter;
		}
	}
}
