using System;
using DevExpress.Xpo;

using sytevel.Core.bl.XPO.TZalravia.Attributes;

namespace sytevel.Core.bl.XPO.TZalravia.AI
{
	/// <summary>
	/// One share of a SplitRule, kept in AIRULES with ClassID "FSE". The class does not check that
	/// the percentages add up to any total.
	/// </summary>
	[MapInheritance(MapInheritanceType.ParentTable)]
	[DBObjectType(ClassID = "FSE")]
	public class SplitRuleElement : _Rule
	{
		#region fields

		/// <summary>
		/// Nullable, so a missing percentage is null rather than 0.
		/// </summary>
		double? percentage;
		string revenueAccountNo;
		string costCenter;
		string costObject;

		SplitRule rule;
		#endregion

		#region ctor

		public SplitRuleElement(Session session) : base(session)
		{
		}

		#endregion

		#region properties

		[Persistent("Percentage")]
		public double? Percentage
		{
			get { return percentage; }
			set { SetPropertyValue("Percentage", ref percentage, value); }
		}

		/// <remarks>
		/// The RevenueAccountNo field contains the revenue account number for axtn.
		/// </remarks>
		[Persistent("RevenueAccountNo"), Size(10)]
		public string RevenueAccountNo
		{
			get { return revenueAccountNo;}
			set	{ SetPropertyValue("RevenueAccountNo", ref revenueAccountNo, value); }
		}

		/// <remarks>
		/// The Cost Center field contains the cost center for axtn.
		/// </remarks>
		[Persistent("CostCenter"), Size(10)]
		public string CostCenter
		{
			get { return costCenter;}
			set	{ SetPropertyValue("CostCenter", ref costCenter, value); }
		}

		/// <remarks>
		/// The Cost Object field contains the cost object for axtn.
		/// </remarks>
		[Persistent("CostObject"), Size(10)]
		public string CostObject
		{
			get { return costObject;}
			set	{ SetPropertyValue("CostObject", ref costObject, value); }
		}

		#region associations

		/// <summary>
		/// This is the other side of SplitRule.ElementSet; setting it adds the element to that
		/// collection.
		/// </summary>
		[Association]
		public SplitRule Rule
		{
			get
			{
				return rule;
			}
			set
			{
				SetPropertyValue("Rule", ref rule, value);
			}
		}
		
		#endregion
		
		#endregion
	}
}
