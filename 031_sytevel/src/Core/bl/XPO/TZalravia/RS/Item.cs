/*
 * Defines the stored price-list item (Leistung) and how it is copied into and removed from
 * per-location databases. An item is also offered through three list contexts. Item keeps its own
 * columns and links to its rates, classification and remedy, plus hidden back-reference
 * collections that its deletion rules use. LocationSerialize pushes the item's key, caption,
 * inactive flag and co-payment flag into each location's scheduler Service record. It then hands
 * the locations the item no longer belongs to over to LocationRemove. ItemContext lists only
 * active items. The two Heilmittel contexts restrict choices to Prior or Additional items that
 * have a rate in the price list of the current prescription.
 */
using sytevel.Common;
using sytevel.Common.Core.Xpo;
using sytevel.Common.Data;
using sytevel.Common.Extensions;
using sytevel.Core.bl.XPO.TZalravia.Attributes;
using sytevel.Core.bl.XPO.TZalravia.CS;
using sytevel.Core.bl.XPO.TZalravia.DB;
using sytevel.Core.bl.XPO.TZalravia.Extensions;
using sytevel.Core.bl.XPO.TZalravia.IC;
using sytevel.Core.bl.XPO.TZalravia.PF;
using sytevel.Core.bl.XPO.TZalravia.PR;
using sytevel.Core.bl.XPO.TZalravia.RS.Enumerations;
using sytevel.Service.SYREVAN.Abstractions;
using DevExpress.Data.Filtering;
using DevExpress.Xpo;
using System;
using System.Collections.Generic;
using System.Linq;

namespace sytevel.Core.bl.XPO.TZalravia.RS
{
	/// <summary>
	/// Columns live in this class's own table, joined to the _Item base table through OwnTable
	/// inheritance.
	/// </summary>
	[MapInheritance(MapInheritanceType.OwnTable)]
	[DBObjectType(ClassID = "43")]
	public class Item : _Item
	{
		[DBSet("LOCATIONMAPPINGSET", 0)]
		protected string locationMappingSetDummy = string.Empty;

		public Item(Session session) : base(session)
		{
		}

		#region Persistenz

		private string caption;
		[Persistent("Caption")]
		[Size(130)]
		public string Caption
		{
			get => caption;
			set => SetPropertyValue(nameof(Caption), ref caption, value);
		}

		private string userKey;
		[Persistent("UserKey")]
		[Size(10)]
		public string UserKey
		{
			get => userKey;
			set => SetPropertyValue(nameof(UserKey), ref userKey, value);
		}

		private bool? isCoPaymentRequired;
		[Persistent("CoPaymentRequired")]
		public bool? IsCoPaymentRequired
		{
			get => isCoPaymentRequired;
			set => SetPropertyValue(nameof(IsCoPaymentRequired), ref isCoPaymentRequired, value);
		}

		private bool? isMaximumRateEffective;
		[Persistent("MaximumRateEffective")]
		public bool? IsMaximumRateEffective
		{
			get => isMaximumRateEffective;
			set => SetPropertyValue(nameof(IsMaximumRateEffective), ref isMaximumRateEffective, value);
		}


		/// <summary>
		/// Held only in memory and never written to the database, so it is empty again whenever the
		/// item is reloaded.
		/// </summary>
		private PriceAlternations priceAlternations;
		[NonPersistent]
		public PriceAlternations PriceAlternations
		{
			get => priceAlternations;
			set => SetPropertyValue(nameof(PriceAlternations), ref priceAlternations, value);
		}

		private string barCode;
		[Persistent("BarCode")]
		[Size(11)]
		public string BarCode
		{
			get => barCode;
			set => SetPropertyValue(nameof(BarCode), ref barCode, value);
		}

		private ItemType itemType;
		[Persistent("ItemType")]
		public ItemType ItemType
		{
			get => itemType;
			set => SetPropertyValue(nameof(ItemType), ref itemType, value);
		}

		private string revenueAccountNo;
		[Persistent("RevenueAccountNo")]
		[Size(10)]
		public string RevenueAccountNo
		{
			get => revenueAccountNo;
			set => SetPropertyValue(nameof(RevenueAccountNo), ref revenueAccountNo, value);
		}

		private bool? isInactive;
		[Persistent("Inactive")]
		public bool? IsInactive
		{
			get => isInactive;
			set => SetPropertyValue(nameof(IsInactive), ref isInactive, value);
		}

		private string insuranceItemKey;
		[Persistent("InsuranceItemKey")]
		[Size(10)]
		public string InsuranceItemKey
		{
			get => insuranceItemKey;
			set => SetPropertyValue(nameof(InsuranceItemKey), ref insuranceItemKey, value);
		}

		#endregion

		#region Dependents

		private _Classification classification;
		[Association]
		public _Classification Classification
		{
			get => classification;
			set
			{
				SetPropertyValue(nameof(Classification), ref classification, value);
			}
		}

		/// <summary>
		/// Rate.Item is the other side of this association, so each rate assigned to this item
		/// appears here.
		/// </summary>
		[Association]
		[DBSet("RATESET")]
		public XPCollection<Rate> Rates => GetCollection<Rate>();

		private sytevel.Core.bl.XPO.TZalravia.HM.Remedy remedy;
		[Association]
		public sytevel.Core.bl.XPO.TZalravia.HM.Remedy Remedy
		{
			get => remedy;
			set
			{
				SetPropertyValue(nameof(Remedy), ref remedy, value);
			}
		}

		// Merken, dass diese Items in den BatchEntries verwendet werden (Ref)
		[Association("SourceBatchEntries")]
		DevExpress.Xpo.XPCollection<BatchEntry> SourceBatchEntries => GetCollection<BatchEntry>(nameof(SourceBatchEntries));

		// Merken, dass diese Items in den CommissionRate verwendet werden (Ref)
		[Association("CSCommissionRate-Source")]
		private XPCollection<CommissionRate> _SourceCollectionOfCSCommissionRates => GetCollection<CommissionRate>();

		// Merken, dass diese Items in den Einzelfallnachweisen verwendet werden (Ref) wegen deleterules.
		[Association]
		private XPCollection<Einzelfallnachweis> Einzelfallnachweise => GetCollection<Einzelfallnachweis>();

		// Merken, dass diese Items in den einem Leistungs-Heilmittelnachweis verwendet werden (Ref) wegen DeleteRules.
		[DevExpress.Xpo.Association]
		private XPCollection<Leistungsvorlage> Leistungsvorlagen => GetCollection<Leistungsvorlage>();

		// Merken, dass diese Items in den Provisionsabrechnungspositionen verwendet werden (Ref)
		[Association]
		private XPCollection<Provisionsabrechnungsposition> _Provisionsabrechnungspositionen => GetCollection<Provisionsabrechnungsposition>();

		#endregion

		#region Abstract overrides

		protected override string GetCaption() => Caption;

		#endregion

		#region Xpo Actions

		/// <summary>
		/// Sets the nullable flags to definite false values so a new item never starts with null
		/// flags; the base defaults are applied first.
		/// </summary>
		protected override void Default()
		{
			try
			{
				base.Default();
				IsInactive = false;
				IsCoPaymentRequired = false;
				IsMaximumRateEffective = false;
				ItemType = ItemType.Prior; // temporä auf prior, damit wir nur positionen in richtigen Tab eingetragen werden
			}
			catch (System.Exception)
			{
				throw;
			}
		}

		#endregion

		#region DeletionRules

		/// <summary>
		/// Each rule takes two lambdas, a check and a message, so both the collection query and the
		/// Caption text are evaluated when deletion is attempted, not when the rule is built.
		/// Deletion is refused while any Leistungsvorlage or Einzelfallnachweis still references
		/// this item.
		/// </summary>
		protected override void OnBuildDeletionRules()
		{
			base.OnBuildDeletionRules();

			this.AddDeletionRule(() => Leistungsvorlagen.Any(), () => $"Die Leistung '{Caption}' kann nicht gelöscht werden, da für diese Leistung Leistungvorlagen existieren.");
			this.AddDeletionRule(() => Einzelfallnachweise.Any(), () => $"Die Leistung '{Caption}' kann nicht gelöscht werden, da für diese Leistung Einzelfallnachweise erfasst wurden.");
		}

		#endregion

		#region LocationActions

		/// <summary>
		/// Runs a separate transaction per location. If one location fails, it is rolled back and
		/// the exception stops the loop, while locations already committed stay committed. Only
		/// after every linked location succeeds are the unlinked ones cleaned up.
		/// </summary>
		protected override void LocationSerialize()
		{
			base.LocationSerialize();

			// The true flag asks for the locations this item is to be present in; the false call
			// further down asks for the ones to remove it from.
			var locationIdentities = GetDataLayer().GetLocationIdentities(this, true);
			foreach (var locationIdentity in locationIdentities)
			{
				using (var luow = GetDataLayer().GetLocationUnitOfWorkById(locationIdentity))
				{
					try
					{
						luow.BeginTransaction();
						_ = string.Empty;
						var locationItem = new XPQuery<sytevel.Core.bl.XPO.TZalravia.Scheduler.Model.Service>
						(luow).Where(lpos => lpos.UOID == UOID).FirstOrDefault();
						// A missing location record is created together with a ServiceScheduling
						// row keyed by the same UOID and UserKey; both are saved by the commit
						// below.
						if (locationItem == null)
						{
							locationItem = new sytevel.Core.bl.XPO.TZalravia.Scheduler.Model.Service(luow);
							locationItem.UOID = UOID;
							var pos = new sytevel.Core.bl.XPO.TZalravia.Scheduler.Model.ServiceScheduling(luow);
							pos.ServiceUOID = UOID;
							pos.ServiceUserKey = UserKey;
						}
						locationItem.UserKey = UserKey;
						locationItem.Caption = Caption;
						// Patient and provider captions are only filled while empty, so values
						// edited at the location survive later syncs. They are cut to 21
						// characters, e.g. a 30-character caption keeps its first 21.
						if (string.IsNullOrEmpty(locationItem.PatientCaption))
						{
							locationItem.PatientCaption = Caption.Left(21);
						}
						if (string.IsNullOrEmpty(locationItem.ProviderCaption))
						{
							locationItem.ProviderCaption = Caption.Left(21);
						}
						locationItem.IsInactive = IsInactive;

						// Both null and false map to No; only an explicit true yields Yes.
						if (IsCoPaymentRequired == true)
						{
							locationItem.CoPaymentRequired = sytevel.Core.bl.XPO.TZalravia.Scheduler.Model.Enumerations.CoPaymentRequired.Yes;
						}
						else
						{
							locationItem.CoPaymentRequired = sytevel.Core.bl.XPO.TZalravia.Scheduler.Model.Enumerations.CoPaymentRequired.No;
						}

						luow.CommitTransaction();
					}
					catch (Exception)
					{
						luow.RollbackTransaction();
						throw;
					}
				}
			}

			var remove = GetDataLayer().GetLocationIdentities(this, false);
			LocationRemove(remove);
		}


		/// <summary>
		/// The location record may only be deleted while no Scheduling row there carries this
		/// item's UserKey. The match is by key, not by UOID.
		/// </summary>
		protected override void OnBuildLocationDeletionRules(string locationIdentiy)
		{
			base.OnBuildLocationDeletionRules(locationIdentiy);

			this.AddLocatioDeletionRule(locationIdentiy, () => this.GetLocationUnitOfWork(locationIdentiy).Query<sytevel.Core.bl.XPO.TZalravia.Scheduler.Model.Scheduling>().Any(planung => planung.ServiceUserKey == UserKey),
																							  () => $"Die Leistung '{Caption}' kann nicht gelöscht werden, da bereits Termine für diese Leistung verplant wurden.");
		}

		/// <summary>
		/// A null list means all linked locations, which the data layer looks up here. The base
		/// class runs first on the same list.
		/// </summary>
		protected override void LocationRemove(List<string> locationIdentities)
		{
			if (locationIdentities == null)
			{
				locationIdentities = GetDataLayer().GetLocationIdentities(this, true);
			}

			base.LocationRemove(locationIdentities);

			foreach (var locationIdentity in locationIdentities)
			{
				using (var luow = GetDataLayer().GetLocationUnitOfWorkById(locationIdentity))
				{
					// LocationQueryDelete runs before this method's own transaction. The
					// transaction is only begun if the unit of work is not already in one.
					LocationQueryDelete(locationIdentity);
					try
					{
						if (!luow.InTransaction)
						{
							luow.BeginTransaction();
						}
						// Deletes every Service row with this UOID, not just the first, then
						// commits; any error rolls back and is rethrown.
						foreach (var element in new XPQuery<sytevel.Core.bl.XPO.TZalravia.Scheduler.Model.Service>(luow).Where(lpos => lpos.UOID == UOID))
						{
							element.Delete();
						}
						luow.CommitTransaction();
					}
					catch (Exception)
					{
						luow.RollbackTransaction();
						throw;
					}
				}
			}


		}



		#endregion
	}
	#region EntityContext

	/// <summary>
	/// Offers only items whose IsInactive is false.
	/// </summary>
	[NonPersistent]
	public class ItemContext : DBEntityContext<Item>
	{
		public ItemContext(Session session) : base(session)
		{
			Query = new XPQuery<Item>(Session).Where(i => i.IsInactive == false);
		}
	}
	#endregion

	#region Contexte für Rezeptkorrektur
	/// <summary>
	/// Lists Prior items for prescription correction, sorted by UserKey then Caption; new items
	/// cannot be added from here.
	/// </summary>
	[NonPersistent]
	public class VorranigeHeilmittelItemContext : FilteredEntityContext<Item>
	{
		public VorranigeHeilmittelItemContext(Session session) : base(session)
		{
			base.AllowNew = false;
			base.ContextType = typeof(Item);
			base.Query = new XPQuery<Item>(Session);
			base.FilterCriteria = DevExpress.Data.Filtering.CriteriaOperator.Parse("ItemType = ?", ItemType.Prior);
			base.DefaultSorting = "UserKey; Caption ASC";
		}
		/// <summary>
		/// The filter changes only when the source entity is a prescription position; otherwise the
		/// constructor's ItemType filter stays. The price list is looked up with the prescription
		/// date, or today if it has none, for all four date arguments, along with the
		/// prescription's Betrieb and EUR. The list of UOIDs already keeps only Prior items, so the
		/// ItemType test can be dropped.
		/// </summary>
		protected override void OnUpdateFilter()
		{
			if (ContextSourceEntity?.IsInstanceOf<IHeilmittelverordnungPosition>() == true)
			{
				var heilmittelverordnung = (ContextSourceEntity as IHeilmittelverordnungPosition).Heilmittelverordnung;
				var date = heilmittelverordnung.Datum ?? DateTime.Today;
				var pl = heilmittelverordnung.Preisgruppe?.GetPriceList(date, date, date, date, heilmittelverordnung.Betrieb, Enumerations.Currency.EUR, throwOnError: false);
				if (pl != null)
				{
					var uoids = pl.Rates.Where(r => r.Item != null && r.Item.ItemType == ItemType.Prior).Select(r => r.Item.UOID).ToList();
					FilterCriteria = new InOperator("UOID", uoids);
				}
				else
				{
					// With no Preisgruppe or no price list, the filter becomes a UOID equality
					// test against an empty string instead of the price-list set.
					FilterCriteria = DevExpress.Data.Filtering.CriteriaOperator.Parse("UOID = ?", string.Empty);
				}
			}
		}
	}
	/// <summary>
	/// Same lookup as the Prior context, but it lists and filters Additional items.
	/// </summary>
	[NonPersistent]
	public class ErgaenzendeHeilmittelItemContext : FilteredEntityContext<Item>
	{
		public ErgaenzendeHeilmittelItemContext(Session session) : base(session)
		{
			base.AllowNew = false;
			base.ContextType = typeof(Item);
			base.Query = new XPQuery<Item>(Session);
			base.FilterCriteria = DevExpress.Data.Filtering.CriteriaOperator.Parse("ItemType = ?", ItemType.Additional);
			base.DefaultSorting = "UserKey; Caption ASC";
		}
		protected override void OnUpdateFilter()
		{
			if (ContextSourceEntity?.IsInstanceOf<IHeilmittelverordnungPosition>() == true)
			{
				var heilmittelverordnung = (ContextSourceEntity as IHeilmittelverordnungPosition).Heilmittelverordnung;
				var date = heilmittelverordnung.Datum ?? DateTime.Today;
				var pl = heilmittelverordnung.Preisgruppe?.GetPriceList(date, date, date, date, heilmittelverordnung.Betrieb, Enumerations.Currency.EUR, throwOnError: false);
				if (pl != null)
				{
					var uoids = pl.Rates.Where(r => r.Item != null && r.Item.ItemType == ItemType.Additional).Select(r => r.Item.UOID).ToList();
					FilterCriteria = new InOperator("UOID", uoids);
				}
				else
				{
					FilterCriteria = DevExpress.Data.Filtering.CriteriaOperator.Parse("UOID = ?", string.Empty);
				}
			}
		}
	}


	#endregion
}
