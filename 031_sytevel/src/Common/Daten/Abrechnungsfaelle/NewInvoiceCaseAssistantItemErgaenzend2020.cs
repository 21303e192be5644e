/*
 * Keeps one in-memory row of a new-invoice-case assistant for a supplementary remedy and presents
 * it as a prescription position via IHeilmittelverordnungPosition. The row links a Caption, a
 * price Item, a quantity and a unit price, and the metadata rules require quantity and item
 * together as soon as one of them or the caption is filled, so an all-empty row is valid.
 * SelectPriceItemByCaption queries the master data service with the caption, resolves returned
 * keys to active Items in the row's session, and then sets PriceItem or stores the keys in
 * SearchString.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using DevExpress.Xpo;

using sytevel.Client.Stammdatendienst;
using sytevel.Common.Core.Validation;
using sytevel.Common.Core.Xpo;
using sytevel.Common.Core.Xpo.DataAnnotations.MetadataBuilders;
using sytevel.Core.bl.XPO.TZalravia.RS;
using sytevel.Service.SYREVAN.Abstractions;
using sytevel.Service.SYREVAN.Enumerations;

using RSEnumerations = sytevel.Core.bl.XPO.TZalravia.RS.Enumerations;
using sytevel.Common.Core.Xpo.Attributes;

namespace sytevel.Common.Daten.Abrechnungsfaelle {
	[NonPersistent]
	public class NewInvoiceCaseAssistantItemErgaenzend2020 :
		NonPersistentEntity,
		IHeilmittelverordnungPosition {
		private static readonly NLog.Logger logger = NLog.LogManager.GetCurrentClassLogger();

		/// <summary>
		/// An all-empty row passes both rules. Caption "Y" with no quantity and no item fails both,
		/// and an item with Quantity 2 passes both.
		/// </summary>
		public static void BuildMetadata(XPMetadataBuilder<NewInvoiceCaseAssistantItemErgaenzend2020> builder) {
			builder
				.Property(x => x.Quantity)
				.Required((p, x) => {
					// Zero is treated like a missing quantity, so an item with Quantity 0 fails.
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
						// A null Quantity is not greater than 0, so without an item the failure
						// comes from a positive quantity or a non-empty Caption.
						if (x.Quantity > 0 || !String.IsNullOrEmpty(x.Caption))
							return false;
					}

					return true;
				}, (p, x) => {
					return "Bitte wählen Sie eine Leistung aus.";
				});
		}

		/// <summary>
		/// The assistant set here is read unchecked by the Heilmittelverordnung and Frequenz
		/// members.
		/// </summary>
		public NewInvoiceCaseAssistantItemErgaenzend2020(Session session, NewInvoiceCaseAssistant2020 newInvoiceCaseAssistant)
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
		/// The listed group holds the properties that the quantity rule also reads.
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
		/// Grouped for validation with Quantity and Caption; item choice uses the
		/// supplementary-remedy item context type.
		/// </summary>
		[NonPersistent]
		[ValidationGroup("Quantity", "Caption")]
		[EntityContext(typeof(ErgaenzendeHeilmittelItemContext))]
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
		/// Compares the item type in order; with no PriceItem or an unlisted type the result is
		/// Keine.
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
		/// A new empty list on each access; no individual records come from this row.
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
		/// Casting truncates, so Quantity 4.9 reports 4 and null reports 0.
		/// </summary>
		int IHeilmittelverordnungPosition.Menge {
			get {
				return (int?)Quantity ?? 0;
			}
		}

		/// <summary>
		/// Fixed at 1, whatever Multiplier holds.
		/// </summary>
		double IHeilmittelverordnungPosition.Faktor {
			get {
				return 1;
			}
		}
		#endregion

		/// <summary>
		/// An existing caption survives only if the assistant has a document; otherwise the item's
		/// caption replaces it.
		/// </summary>
		private void OnPriceItemChanged() {
			if (PriceItem != null) {
				if (NewInvoiceCaseAssistant.Dokument == null || String.IsNullOrEmpty(Caption))
					Caption = PriceItem.Caption;
			}
		}
		/// <summary>
		/// A caption triggers a lookup only while no item is selected.
		/// </summary>
		private void OnCaptionChanged() {
			if (PriceItem == null)
				SelectPriceItemByCaption();
		}

		/// <summary>
		/// Waits synchronously for the service through Result. Exceptions from the call or the
		/// queries are logged and not rethrown, so earlier values stay in place.
		/// </summary>
		public void SelectPriceItemByCaption() {
			try {
				if (string.IsNullOrEmpty(this.Caption))
					return;

				logger.Debug("SelectPriceItemByCaption - begin");

				using (var sc = StammdatendienstServiceClient.Create()) {
					var machHPN = this.Caption;

					logger.Debug("SelectPriceItemByCaption - SucheHPN from StammdatendienstService begin");

					// Passes the caption verbatim as the search term and Muster13 as the second
					// argument.
					var result = sc.GetChannel().SucheHPN(machHPN, Common.Stammdatendienst.Model.Enumerations.Muster.Muster13).Result;

					logger.Debug("SelectPriceItemByCaption - SucheHPN from StammdatendienstService finished");

					// Nothing is set when the result is null or empty.
					if (result != null && result.Length == 1) {
						var resultHPN = result[0];
						var itemsBySearch = (
							from pi in new XPQuery<Item>(this.Session)
							where pi.InsuranceItemKey == resultHPN &&
								  pi.IsInactive == false
							select pi);

						// A single active match becomes PriceItem; with none or more than one, the
						// key goes to SearchString.
						if (itemsBySearch.Count() == 1)
							this.PriceItem = itemsBySearch.FirstOrDefault();
						else
							this.SearchString = resultHPN;
					} else if (result != null && result.Length > 1) {
						var pi = new List<Item>();
						var itemsBySearch = new XPQuery<Item>(this.Session);

						// Takes the first active Item for each key, so each key adds at most one
						// entry.
						foreach (string resultHPN in result) {
							var piResult = itemsBySearch.Where(p =>
								p.InsuranceItemKey == resultHPN &&
								p.IsInactive == false).FirstOrDefault();

							if (piResult != null)
								pi.Add(piResult);
						}

						// For keys K1 and K2 with only K2 matched, that Item is chosen; otherwise
						// SearchString becomes "K1 K2 ", keeping the trailing space.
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
		/// After the base defaults, Caption is locked as read-only.
		/// </summary>
		protected override void Default() {
			base.Default();

			this.SetPropertyReadOnly("Caption", true);
		}

		#endregion
	}
}
