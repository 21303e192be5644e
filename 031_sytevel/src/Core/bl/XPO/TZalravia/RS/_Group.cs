/*
 * Abstract stored base for group entities, mapped to the RSLISTS table; it adds nothing to
 * DBEntity.
 */
using DevExpress.Xpo;
using sytevel.Common;
using sytevel.Common.Extensions;
using sytevel.Core.bl.XPO.TZalravia.Attributes;
using sytevel.Core.bl.XPO.TZalravia.DB;

namespace sytevel.Core.bl.XPO.TZalravia.RS
{
	[Persistent("RSLISTS")]
	[DBObjectType(ClassID = "41")]
	public abstract class _Group : DBEntity
	{
		public _Group(Session session) : base(session)
		{
		}

	}
}
