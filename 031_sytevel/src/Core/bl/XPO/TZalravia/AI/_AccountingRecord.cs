/*
 * Abstract persistent root that gives accounting record types the AIACCRE2 table and FH-style
 * class id FR.
 */
using DevExpress.Xpo;

using sytevel.Core.bl.XPO.TZalravia.Attributes;
using sytevel.Core.bl.XPO.TZalravia.DB;

namespace sytevel.Core.bl.XPO.TZalravia.AI
{
	[Persistent("AIACCRE2")]
	[DBObjectType(ClassID = "FR")]
	public abstract class _AccountingRecord : DBEntity
	{
		public _AccountingRecord(Session session) : base(session) { }
	}
}
