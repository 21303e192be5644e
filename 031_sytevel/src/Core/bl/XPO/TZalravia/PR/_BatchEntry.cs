/*
 * Abstract XPO base for batch entries, named PRBENTRY and marked for ParentTable inheritance.
 * BatchEntry derives from it with the same ClassID, C2, but maps its own columns with OwnTable.
 */
using DevExpress.Xpo;
using sytevel.Core.bl.XPO.TZalravia.DB;
using sytevel.Core.bl.XPO.TZalravia.Attributes;
using sytevel.Core.bl.XPO.TZalravia.PR;
using DevExpress.Data.Filtering;



namespace sytevel.Core.bl.XPO.TZalravia.PR
{
    [Persistent("PRBENTRY"), MapInheritance(MapInheritanceType.ParentTable), DBObjectType(ClassID = "C2")]
    public abstract class _BatchEntry : DBEntity
    {
        #region Constructors...

        public _BatchEntry(Session session) : base(session)
        {
        }

        #endregion
    }
}
