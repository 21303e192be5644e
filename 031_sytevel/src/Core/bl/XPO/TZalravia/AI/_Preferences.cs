/*
 * Abstract persistent root that maps preference objects to the AIPREF table; Preferences adds its
 * settings as columns there.
 */
using DevExpress.Xpo;

using sytevel.Core.bl.XPO.TZalravia.Attributes;
using sytevel.Core.bl.XPO.TZalravia.DB;

namespace sytevel.Core.bl.XPO.TZalravia.AI
{
	[Persistent("AIPREF")]
	[DBObjectType(ClassID = "FP1")]
	public abstract class _Preferences : DBEntity
	{
		public _Preferences(Session session) : base(session)
		{
		}
	}
}
