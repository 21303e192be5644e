/*
 * A price list that mirrors another one, called its Destination. Most settings are read through
 * from the Destination, and a fixed fallback is returned when none is linked. The constructor
 * marks the mirrored fields read-only, since they carry no stored value of their own here.
 * IsInactive is the one property that also keeps its own stored value.
 */
using sytevel.Core.bl.XPO.TZalravia.Attributes;
using sytevel.Core.bl.XPO.TZalravia.RS.Enumerations;
using DevExpress.Xpo;
using System;

namespace sytevel.Core.bl.XPO.TZalravia.RS
{
	[MapInheritance(MapInheritanceType.OwnTable)]
	[DBObjectType(ClassID = "422")]
	public class LinkedPriceList : PriceList
	{
		/// <summary>
		/// Marks the mirrored properties read-only so editors do not offer input for them.
		/// </summary>
		public LinkedPriceList(Session session) : base(session)
		{
			SetPropertyReadOnly("UserKey", true);
			SetPropertyReadOnly("Separation", true);
			SetPropertyReadOnly("ValidFrom", true);
			SetPropertyReadOnly("MaxDaysAfterTherapyStart", true);
			SetPropertyReadOnly("MaxDaysBetweenTherapy", true);
			SetPropertyReadOnly("DayCalculator", true);
			SetPropertyReadOnly("IsCoPaymentRequired", true);
		}

		public override string UserKey
		{
			get
			{
				if (Destination != null)
				{
					return Destination.UserKey;
				}
				return null;
			}
		}

		public override string RevenueAccountNo
		{
			get
			{
				if (Destination != null)
				{
					return Destination.RevenueAccountNo;
				}
				return null;
			}
		}

		public override Separation Separation
		{
			get
			{
				if (Destination != null)
				{
					return Destination.Separation;
				}
				return default(Separation);
			}
		}

		/// <summary>
		/// Unlike UserKey, which falls back to null, an unlinked list reports a tax rate of 0 and
		/// not null.
		/// </summary>
		public override double? TaxRate
		{
			get
			{
				if (Destination != null)
				{
					return Destination.TaxRate;
				}
				return 0;
			}
		}

		/// <summary>
		/// Without a destination this returns the default DateTime value, not null.
		/// </summary>
		public override DateTime? ValidFrom
		{
			get
			{
				if (Destination != null)
				{
					return Destination.ValidFrom;
				}
				return default(DateTime);
			}
		}

		public override Currency Currency
		{
			get
			{
				if (Destination != null)
				{
					return Destination.Currency;
				}
				return Currency.EUR;
			}
		}

		public override int? MaxDaysAfterTherapyStart
		{
			get
			{
				if (Destination != null)
				{
					return Destination.MaxDaysAfterTherapyStart;
				}
				return 0;
			}
		}

		public override int? MaxDaysBetweenTherapy
		{
			get
			{
				if (Destination != null)
				{
					return Destination.MaxDaysBetweenTherapy;
				}
				return 0;
			}
		}

		public override DayCalculator DayCalculator
		{
			get
			{
				if (Destination != null)
				{
					return Destination.DayCalculator;
				}
				return default(DayCalculator);
			}
		}

		public override bool? IsCoPaymentRequired
		{
			get
			{
				if (Destination != null)
				{
					return Destination.IsCoPaymentRequired;
				}
				return false;
			}
		}

		// Version
		public override int Version
		{
			get
			{
				if (Destination != null)
				{
					return Destination.Version;
				}
				return 0;
			}
		}

		public override bool? IsReadOnly
		{
			get
			{
				if (Destination != null)
				{
					return Destination.IsReadOnly;
				}
				return false;
			}
		}

		private bool? isInactive;
		/// <summary>
		/// Inactive if the destination is inactive, else the list's own flag. Example: destination
		/// IsInactive true gives true whatever is stored. Destination false or null gives the
		/// stored value, e.g. null.
		/// </summary>
		public override bool? IsInactive
		{
			get
			{
				if (Destination != null && Destination.IsInactive == true)
				{
					return Destination.IsInactive;
				}

				return isInactive;
			}
			set => SetPropertyValue(nameof(IsInactive), ref isInactive, value);
		}

		public override DateTime? ErsteAbrechnungAb
		{
			get
			{
				if (Destination != null)
				{
					return Destination.ErsteAbrechnungAb;
				}
				return default(DateTime);
			}
		}

		private PriceList destination;
		[Association]
		public PriceList Destination
		{
			get => destination;
			set
			{
				SetPropertyValue(nameof(Destination), ref destination, value);
			}
		}

		/// <summary>
		/// Prefixes the mirrored key with a tilde, e.g. destination key "A1" gives "~A1"; an
		/// unlinked list gives just "~".
		/// </summary>
		protected override string GetCaption() => $"~{UserKey}";
	}
}
