/*
 * Abstract persistent root for rule objects. _Mapping, SplitRule and SplitRuleElement all inherit
 * it with parent-table mapping, so they share the AIRULES table and its Caption column.
 */
using DevExpress.Xpo;

using sytevel.Core.bl.XPO.TZalravia.Attributes;
using sytevel.Core.bl.XPO.TZalravia.DB;

namespace sytevel.Core.bl.XPO.TZalravia.AI
{
	[Persistent("AIRULES")]
	[DBObjectType(ClassID = "FS")]
	public abstract class _Rule : DBEntity
	{
		#region fields

		private string caption;

		#endregion

		#region ctor

		public _Rule(Session session) : base(session)
		{
		}

		#endregion

		#region properties

		#region attributes

		/// <summary>
		/// The database column holds at most 40 characters.
		/// </summary>
		[Persistent("Caption"), Size(40)]
        public string Caption
        {
            get
            {
                return caption;
            }
            set
            {
                SetPropertyValue("Caption", ref caption, value);
            }
        }

        #endregion
        #endregion
	}
}
