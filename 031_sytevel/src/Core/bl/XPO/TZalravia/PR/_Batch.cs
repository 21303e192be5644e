/*
 * Abstract XPO base for batches, mapped to the PRBATCH table. Batch derives from it and keeps its
 * own columns in a separate table under the same ClassID, C1.
 */
using DevExpress.Xpo;
using sytevel.Core.bl.XPO.TZalravia.DB;
using sytevel.Core.bl.XPO.TZalravia.Attributes;
using sytevel.Core.bl.XPO.TZalravia.PR;
using DevExpress.Data.Filtering;



namespace sytevel.Core.bl.XPO.TZalravia.PR
{
    [Persistent("PRBATCH"), DBObjectType(ClassID = "C1")]
    public abstract class _Batch : DBEntity
    {
        #region Constructors...

        public _Batch(Session session) : base(session)
        {
        }

        #endregion
    }
}
