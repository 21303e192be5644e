/*
 * Abstract type stored in its parent's table that declares a CHILDRENSET field marked with DBSet
 * and starting empty.
 */
namespace sytevel.Core.bl.XPO.TZalravia.DI
{
	using DevExpress.Xpo;
	using sytevel.Core.bl.XPO.TZalravia.Attributes;
	[MapInheritance(MapInheritanceType.ParentTable)]
	[DBObjectType(ClassID = "11")]
	public abstract class _UnknownIndividual : _NoName
	{
		[DBSet("CHILDRENSET", 2)]
		protected string childrenSetDummy = string.Empty;

		public _UnknownIndividual(Session session)
			: base(session)
		{
		}
	}
}
