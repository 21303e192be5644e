/*
 * Ensures a hygiene flat-rate item exists, is active and is priced in current price lists. Import
 * finds or creates the Item by its user key, reactivates it and commits. It then collects the
 * distinct price lists that each insurance organisation's price group returns for each active
 * company on today's date, and adds a Rate to every list that lacks one. Execute wraps Import with
 * logging and IsActive/Exception handling, and ExecuteAsync runs it in the background unless a run
 * is active.
 */
#region Using Directives

using DevExpress.Xpo;

using NLog;

using sytevel.Common.Core.Progress;
using sytevel.Core.bl.XPO.TZalravia.DI;
using sytevel.Core.bl.XPO.TZalravia.RS;
using sytevel.Core.bl.XPO.TZalravia.RS.Enumerations;

using System;
using System.Linq;
using System.Threading.Tasks;

#endregion

namespace sytevel.Core.bl.XPO.TZalravia.Database
{
	/// <summary>
	/// Import Hygiene Pauschale
	/// </summary>
	public class DBImportHygienePauschale : IProgress
	{
		private static readonly Logger _logger = LogManager.GetCurrentClassLogger();

		private double _toDo = 0;
		private double _done = 0;
		/// <summary>
		/// Values written to a newly created item; the key is also what the lookup compares
		/// against.
		/// </summary>
		private const string HygienePauschale_Kurzbezeichnung = "HYG%";
		private const string HygienePauschale_Bezeichnung = "Hygienemaßnahmen Corona";
		private const string HygienePauschale_HPN = "X9944";

		/// <summary>
		/// Progress
		/// </summary>
		public double Progress
		{
			get
			{
				double returnValue = 0;
				if (this._toDo > 0)
				{
					returnValue = (this._done / this._toDo) * 100;
				}
				return returnValue;
			}
		}

		/// <summary>
		/// IsActive
		/// </summary>
		public bool IsActive { get; private set; }

		/// <summary>
		/// Exception
		/// </summary>
		public Exception Exception { get; private set; }

		/// <summary>
		/// AsyncImport
		/// </summary>
		public async void ExecuteAsync()
		{
			if (IsActive == false)
			{
				IsActive = true;
				await Task.Run(() => Execute(false));
			}
		}

		/// <summary>
		/// Execute
		/// </summary>
		/// <param name="throwOnError"></param>
		public void Execute(bool throwOnError = true)
		{
			try
			{
				_done = 0;
				_toDo = 1;
				_logger.Debug($"Import Hygiene Pauschale Corona...");

				Import();

				_logger.Debug($"Import Hygiene Pauschale Corona finished successfully.");
			}
			catch (Exception ex)
			{
				_logger.Error(ex);
				if (throwOnError) throw ex;
				else Exception = ex;
			}
			finally
			{
				IsActive = false;
			}
		}

		private void Import()
		{
			_done = 0;
			_toDo = 1;

			using (UnitOfWork uow = new UnitOfWork())
			{
				_logger.Debug("Prüfen ob die Leistung {0} bereits existiert.", HygienePauschale_Kurzbezeichnung);
				// The first existing item with that key is reused, so a repeated import creates no
				// second item.
				Item xpb_Item = uow.Query<Item>().Where(l => l.UserKey == HygienePauschale_Kurzbezeichnung).FirstOrDefault();
				if (xpb_Item == null)
				{
					_logger.Debug("Die Leistung {0} neu anlegen ...", HygienePauschale_Kurzbezeichnung);
					xpb_Item = new Item(uow);
					xpb_Item.UserKey = HygienePauschale_Kurzbezeichnung;
					xpb_Item.Caption = HygienePauschale_Bezeichnung;
					xpb_Item.InsuranceItemKey = HygienePauschale_HPN;
					xpb_Item.IsCoPaymentRequired = false;
					xpb_Item.ItemType = ItemType.Hygienepauschale;
					xpb_Item.IsMaximumRateEffective = false;
				}

				if (xpb_Item.IsInactive == true)
				{
					xpb_Item.IsInactive = false;
				}
				// A new item is saved here, before any rate refers to it.
				uow.CommitChanges();

				var companies = uow.Query<Company>().Where(b => b.IsInactive == false).ToList();

				var groups = uow.Query<InsuranceOrganisation>().Select(kv => kv.PriceGroup).ToList();
				DateTime date = DateTime.Today;
				var priceLists = new System.Collections.Generic.List<PriceList>();
				foreach (var priceGroup in groups)
				{
					foreach (var company in companies)
					{
						// All four dates are today, so only lists valid today count; Contains
						// drops duplicates, because several groups and companies can yield the
						// same list.
						var priceList = priceGroup.GetPriceList(date, date, date, date, company, Currency.EUR, false);
						if (priceList != null && priceLists.Contains(priceList) == false)
						{
							_logger.Debug("Preisliste '{0}' zum anpassen vormerken", priceList.UserKey);
							priceLists.Add(priceList);
						}
					}
				}

				foreach (var priceList in priceLists)
				{
					// Lists that already price the item keep their rate unchanged; only missing
					// rates get price 1.5 for volume 1.
					var xpb_Rate = priceList.GetRate(xpb_Item);
					if (xpb_Rate == null)
					{
						Rate newRate = new Rate(uow);
						newRate.PriceList = priceList;
						newRate.Item = xpb_Item;
						newRate.InsuranceItemKey = HygienePauschale_HPN;
						newRate.Price = (decimal)1.5;
						newRate.Volume = 1;

						_logger.Debug("Preisliste '{0}' - Preis hinzugefügt.", priceList.UserKey);
					}
				}

				// Saves the new rates created in this unit of work.
				uow.CommitChanges();
			}
		}
	}
}
