/*
 * Persistent split rule that lives in the AIRULES table through parent-table inheritance from
 * _Rule. Its ElementSet holds the SplitRuleElement objects whose Rule association points back to
 * this rule.
 */
using DevExpress.Xpo;
using DevExpress.Data.Filtering;

using sytevel.Core.bl.XPO.TZalravia.Attributes;

namespace sytevel.Core.bl.XPO.TZalravia.AI
{
	[MapInheritance(MapInheritanceType.ParentTable)]
	[DBObjectType(ClassID = "FSM2")]
	public class SplitRule : _Mapping
	{
		public SplitRule(Session session) : base(session)
		{
		}

        #region properties

        #region collections
        
        [DBSet("ELEMENTSET")]
        [Association]
		public XPCollection<SplitRuleElement> ElementSet
		{
			get
			{
				return GetCollection<SplitRuleElement>("ElementSet");
			}
		}

        #endregion

        #endregion
    }
}
