/*
 * A single rate entry that ties one Item to one PriceList, with price, volume, sort order, import
 * flag and insurance item key. Default gives new rates zero volume and price and marks them as not
 * imported. GetInsuranceItemKey works out the key to report for a given company, swapping a
 * leading X for a digit taken from the company's supplier key.
 */
using sytevel.Common;
using sytevel.Common.Extensions;
using sytevel.Core.bl.XPO.TZalravia.Attributes;
using sytevel.Core.bl.XPO.TZalravia.DI;
using sytevel.Core.bl.XPO.TZalravia.RS.Enumerations;
using DevExpress.Xpo;
using System;
using System.Linq;

namespace sytevel.Core.bl.XPO.TZalravia.RS
{
	[MapInheritance(MapInheritanceType.OwnTable)]
	[DBObjectType(ClassID = "44")]
	public class Rate : _Rate
	{
		public Rate(Session session) : base(session)
		{
		}

		#region Propery

		private string insuranceItemKey;
		[Persistent("InsuranceItemKey")]
		[Size(10)]
		public string InsuranceItemKey
		{
			get => insuranceItemKey;
			set => SetPropertyValue(nameof(InsuranceItemKey), ref insuranceItemKey, value);
		}

		private decimal? price;
		[Persistent("Price")]
		public decimal? Price
		{
			get => price;
			set => SetPropertyValue(nameof(Price), ref price, value);
		}

		private int? volume;
		[Persistent("Volume")]
		public int? Volume
		{
			get => volume;
			set => SetPropertyValue(nameof(Volume), ref volume, value);
		}

		private int? sorter;
		[Persistent("Sorter")]
		public int? Sorter
		{
			get => sorter;
			set => SetPropertyValue(nameof(Sorter), ref sorter, value);
		}

		private bool? isImported;
		[Persistent("IsImported")]
		public bool? IsImported
		{
			get => isImported;
			set => SetPropertyValue(nameof(IsImported), ref isImported, value);
		}

		#endregion

		#region Prop

		private Item item;
		[Association]
		public Item Item
		{
			get => item;
			set
			{
				SetPropertyValue(nameof(Item), ref item, value);
			}
		}

		private PriceList priceList;
		[Association]
		public PriceList PriceList
		{
			get => priceList;
			set
			{
				SetPropertyValue(nameof(PriceList), ref priceList, value);
			}
		}

		#endregion

		#region XPO Action

		/// <summary>
		/// Sets explicit zero and false values so new rates do not start with null price, volume or
		/// import flag.
		/// </summary>
		protected override void Default()
		{
			try
			{
				base.Default();
				this.Volume = 0;
				decimal d = new decimal();
				this.Price = d;
				this.IsImported = false;
			}
			catch (Exception)
			{
				throw;
			}
		}

		#endregion

		/// <summary>
		/// Only keys starting with X or x are changed. The first character is swapped for
		/// GetFirstDigit of the supplier key in the company's first DIPreferences entry. If that
		/// gives "7", "X12345" becomes "712345". With no preferences or an empty digit, the key is
		/// returned unchanged.
		/// </summary>
		public string GetInsuranceItemKey(Company company)
		{
			var result = this.InsuranceItemKey;
			if (!string.IsNullOrEmpty(this.InsuranceItemKey) && this.InsuranceItemKey.Left(1).Equals("X", StringComparison.OrdinalIgnoreCase))
			{
				var preferences = company.DIPreferences.FirstOrDefault();
				if (preferences != null && !string.IsNullOrEmpty(preferences.SupplierKey.GetFirstDigit()))
				{
					result = preferences.SupplierKey.GetFirstDigit() + result.Substring(1);
				}
			}
			return result;
		}
	}
}
