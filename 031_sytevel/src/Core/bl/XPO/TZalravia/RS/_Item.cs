/*
 * Abstract stored base for items, mapped to the RSITEMS table. Item derives from it with the same
 * ClassID and keeps its own columns in a separate table.
 */
using sytevel.Common.Data;
using sytevel.Common.Extensions;
using sytevel.Core.bl.XPO.TZalravia.Attributes;
using sytevel.Core.bl.XPO.TZalravia.DB;
using sytevel.Core.bl.XPO.TZalravia.PF;
using sytevel.Service.SYREVAN.Abstractions;
using DevExpress.Data.Filtering;
using DevExpress.Xpo;

namespace sytevel.Core.bl.XPO.TZalravia.RS
{
	[Persistent("RSITEMS")]
	[DBObjectType(ClassID = "43")]
	public abstract class _Item : DBEntity
	{
		public _Item(Session session) : base(session)
		{
		}
	}
}
