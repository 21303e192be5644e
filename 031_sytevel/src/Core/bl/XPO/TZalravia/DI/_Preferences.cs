/*
 * Abstract base mapped to the DIPREF table, so derived preferences classes share that table.
 */
namespace sytevel.Core.bl.XPO.TZalravia.DI
{
	using DevExpress.Xpo;
	using sytevel.Core.bl.XPO.TZalravia.Attributes;
	[Persistent("DIPREF")]
	[DBObjectType(ClassID = "195")]
	public abstract class _Preferences : sytevel.Core.bl.XPO.TZalravia.AM._Preferences
	{
		public _Preferences(Session session)
			: base(session)
		{
		}
	}
}
