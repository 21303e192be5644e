/*
 * Holds one editable row of a new-invoice-case assistant in memory and exposes it as a
 * prescription position through IHeilmittelverordnungPosition. A row pairs a free-text Caption
 * with a price Item, a quantity and a unit price. The metadata rules make quantity and item
 * required together once any of them is filled, so a completely blank row still validates.
 * SelectPriceItemByCaption sends the caption to the master data service, maps the returned keys to
 * active Items in the row's session, and either sets PriceItem or leaves the candidate keys in
 * SearchString.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using DevExpress.Xpo;

using sytevel.Client.Stammdatendienst;
using sytevel.Common.Core.Validation;
using sytevel.Common.Core.Xpo;
using sytevel.Common.Core.Xpo.Attributes;
using sytevel.Common.Core.Xpo.DataAnnotations.MetadataBuilders;
using sytevel.Core.bl.XPO.TZalravia.RS;
using sytevel.Service.SYREVAN.Abstractions;
using sytevel.Service.SYREVAN.Enumerations;

using RSEnumerations = sytevel.Core.bl.XPO.TZalravia.RS.Enumerations;

namespace sytevel.Common.Daten.Abrechnungsfaelle {
	[NonPersistent]
	public class NewInvoiceCaseAssistantItem2020 :
		NonPersistentEntity,
		IHeilmittelverordnungPosition {
		private static readonly NLog.Logger logger = NLog.LogManager.GetCurrentClassLogger();


		/// <summary>
		/// Both rules pass when Quantity, PriceItem and Caption are all empty. For example, Caption
		/// "X" with no quantity and no item fails both rules, while an item with Quantity 3 passes
		/// both.
		/// </summary>
		public static void BuildMetadata(XPMetadataBuilder<NewInvoiceCaseAssistantItem2020> builder) {
			builder
				.Property(x => x.Quantity)
				.Required((p, x) => {
					// Quantity 0 counts as missing here, so a chosen item with Quantity 0 is
					// rejected.
					if ((x.Quantity == null || x.Quantity == 0) && (x.PriceItem != null || !string.IsNullOrEmpty(x.Caption)))
						return false;
					return true;
				}, (p, x) => {
					return "Bitte geben Sie eine Menge für das Heilmittel an.";
				});

			builder
				.Property(x => x.PriceItem)
				.Required((p, x) => {
					if (x.PriceItem == null) {
						// A null Quantity compares false against 0, so without an item only a
						// positive quantity or a non-empty Caption causes the failure.
						if (x.Quantity > 0 || ! String.IsNullOrEmpty(x.Caption))
							return false;
					}

					return true;
				}, (p, x) => {
					return "Bitte wählen Sie eine Leistung aus.";
				});
		}

		/// <summary>
		/// The owning assistant backs Heilmittelverordnung and Frequenz below, which read it
		/// without a null check.
		/// </summary>
		public NewInvoiceCaseAssistantItem2020(Session session, NewInvoiceCaseAssistant2020 newInvoiceCaseAssistant)
			: base(session) {
			this.NewInvoiceCaseAssistant = newInvoiceCaseAssistant;
		}

		

		[NonPersistent]
		public NewInvoiceCaseAssistant2020 NewInvoiceCaseAssistant {
			get {
				return newInvoiceCaseAssistant;
			}

			set {
				SetPropertyValue(nameof(NewInvoiceCaseAssistant), ref newInvoiceCaseAssistant, value);
			}
		}

		NewInvoiceCaseAssistant2020 newInvoiceCaseAssistant;

		[NonPersistent]
		public String Caption {
			get {
				return caption;
			}

			set {
				SetPropertyValue(nameof(Caption), ref caption, value);
			}
		}

		String caption;

		[NonPersistent]
		public Double? Multiplier {
			get {
				return multiplier;
			}

			set {
				SetPropertyValue(nameof(Multiplier), ref multiplier, value);
			}
		}

		Double? multiplier;

		/// <summary>
		/// The validation group names the two properties that its required rule also reads.
		/// </summary>
		[NonPersistent]
		[ValidationGroup("PriceItem", "Caption")]
		public Double? Quantity {
			get {
				return quantity;
			}

			set {
				SetPropertyValue(nameof(Quantity), ref quantity, value);
			}
		}

		Double? quantity;

		/// <summary>
		/// Validated together with Quantity and Caption; its selection is bound to the prior-remedy
		/// item context type.
		/// </summary>
		[NonPersistent]
		[ValidationGroup("Quantity", "Caption")]
		[EntityContext(typeof(VorranigeHeilmittelItemContext))]
		public Item PriceItem {
			get {
				return priceItem;
			}

			set {
				SetPropertyValue(nameof(PriceItem), ref priceItem, value);
			}
		}

		Item priceItem;

		[NonPersistent]
		public Decimal? PricePerItem {
			get {
				return pricePerItem;
			}

			set { 
				SetPropertyValue(nameof(PricePerItem), ref pricePerItem, value);
			}
		}

		Decimal? pricePerItem;
		[NonPersistent]
		public String SearchString {
			get {
				return searchString;
			}

			set { 
				SetPropertyValue(nameof(SearchString), ref searchString, value);
			}
		}

		String searchString;

		#region IHeilmittelverordnungPosition Members
		IHeilmittelverordnung IHeilmittelverordnungPosition.Heilmittelverordnung {
			get {
				return NewInvoiceCaseAssistant;
			}
		}

		String IHeilmittelverordnungPosition.Kennung {
			get {
				return PriceItem?.UserKey;
			}
		}

		String IHeilmittelverordnungPosition.Heilmittel {
			get {
				return PriceItem?.Remedy?.UserKey;
			}
		}

		/// <summary>
		/// Checks the item type in a fixed order; a null PriceItem or any other type yields Keine.
		/// </summary>
		Heilmittelart IHeilmittelverordnungPosition.Heilmittelart {
			get {
				if (PriceItem?.ItemType == RSEnumerations.ItemType.Prior)
					return Heilmittelart.Vorrangig;
				if (PriceItem?.ItemType == RSEnumerations.ItemType.Additional)
					return Heilmittelart.Ergaenzend;
				if (PriceItem?.ItemType == RSEnumerations.ItemType.SpecialPosition)
					return Heilmittelart.Sonderposition;
				return Heilmittelart.Keine;
			}
		}

		/// <summary>
		/// Returns a new empty list on every read, so this row never reports individual records.
		/// </summary>
		IEnumerable<IEinzelnachweis> IHeilmittelverordnungPosition.Einzelnachweise {
			get {
				return new List<IEinzelnachweis>();
			}
		}

		String IHeilmittelverordnungPosition.Frequenz {
			get {
				return NewInvoiceCaseAssistant.Therapiefrequenz;
			}
		}

		/// <summary>
		/// The cast truncates toward zero, so Quantity 2.7 reports 2 and a null Quantity reports 0.
		/// </summary>
		int IHeilmittelverordnungPosition.Menge {
			get {
				return (int?)Quantity ?? 0;
			}
		}

		/// <summary>
		/// Always 1; the Multiplier property is not consulted.
		/// </summary>
		double IHeilmittelverordnungPosition.Faktor {
			get {
				return 1;
			}
		}
		#endregion

		/// <summary>
		/// When the assistant has a document, an existing caption is kept; otherwise the item's
		/// caption overwrites it.
		/// </summary>
		private void OnPriceItemChanged() {
			if (PriceItem != null) {
				if (NewInvoiceCaseAssistant.Dokument == null || String.IsNullOrEmpty(Caption))
					Caption = PriceItem.Caption;
			}
		}
		/// <summary>
		/// Only searches by caption while no item is chosen, so editing the caption never replaces
		/// a selected item.
		/// </summary>
		private void OnCaptionChanged() {
			if (PriceItem == null)
				SelectPriceItemByCaption();
		}

		/// <summary>
		/// Blocks on the service call through Result. Any exception is logged and swallowed, and
		/// the row keeps whatever values it already had.
		/// </summary>
		public void SelectPriceItemByCaption() {
			try {
				if (string.IsNullOrEmpty(this.Caption))
					return;

				logger.Debug("SelectPriceItemByCaption - begin");

				using (var sc = StammdatendienstServiceClient.Create()) {
					var machHPN = this.Caption;

					logger.Debug("SelectPriceItemByCaption - SucheHPN from StammdatendienstService begin");

					// The caption is sent unchanged as the search term, with Muster13 as the
					// second argument.
					var result = sc.GetChannel().SucheHPN(machHPN, Common.Stammdatendienst.Model.Enumerations.Muster.Muster13).Result;

					logger.Debug("SelectPriceItemByCaption - SucheHPN from StammdatendienstService finished");

					// A null or empty result changes nothing.
					if (result != null && result.Length == 1) {
						var resultHPN = result[0];
						var itemsBySearch = (
							from pi in new XPQuery<Item>(this.Session)
							where pi.InsuranceItemKey == resultHPN &&
								  pi.IsInactive == false
							select pi);

						// Exactly one active Item with the key selects it; zero or several matches
						// put the key into SearchString instead.
						if (itemsBySearch.Count() == 1)
							this.PriceItem = itemsBySearch.FirstOrDefault();
						else
							this.SearchString = resultHPN;
					} else if (result != null && result.Length > 1) {
						var pi = new List<Item>();
						var itemsBySearch = new XPQuery<Item>(this.Session);

						// Only the first active Item per key is kept, so pi gets at most one entry
						// per key.
						foreach (string resultHPN in result) {
							var piResult = itemsBySearch.Where(p =>
								p.InsuranceItemKey == resultHPN &&
								p.IsInactive == false).FirstOrDefault();

							if (piResult != null)
								pi.Add(piResult);
						}

						// For example, with keys A and B where only A has an active Item, that
						// Item is selected; if both or neither match, SearchString becomes "A B "
						// with a trailing space.
						if (pi.Count == 1)
							this.PriceItem = pi.FirstOrDefault();
						else {
							var fullMatch = string.Empty;

							foreach (string resultHPN in result) {
								fullMatch += $"{resultHPN} ";
							}

							this.SearchString = fullMatch;
						}
					}

					logger.Debug("SelectPriceItemByCaption - finished");
				}
			}
			catch (Exception ex) {
				logger.Error(ex);
			}
		}

		#region NonPersistentEntity members

		/// <summary>
		/// Caption is made read-only after the base defaults are applied.
		/// </summary>
		protected override void Default() {
			base.Default();

			this.SetPropertyReadOnly("Caption", true);
		}

		#endregion
	}
}
