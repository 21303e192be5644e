/*
 * Abstract persistent root that gives accounting header types the AIACCHDR table and FH class id.
 */
using DevExpress.Xpo;

using sytevel.Core.bl.XPO.TZalravia.Attributes;
using sytevel.Core.bl.XPO.TZalravia.DB;

namespace sytevel.Core.bl.XPO.TZalravia.AI
{
	[Persistent("AIACCHDR")]
	[DBObjectType(ClassID = "FH")]
	public abstract class _AccountingHeader : DBEntity
	{
		public _AccountingHeader(Session session) : base(session) { }
	}
}
