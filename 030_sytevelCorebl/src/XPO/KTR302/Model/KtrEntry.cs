/*
 * Maps the shared _KtrEntry columns onto the KTR302 table, which the controller searches first.
 */
using DevExpress.Xpo;

namespace sytevel.Core.bl.XPO.KTR302.Model
{
    /// <summary>
    /// KTR302
    /// </summary>
    [Persistent("KTR302")]
    public class KtrEntry : _KtrEntry
    {
        public KtrEntry(Session session)
            : base(session)
        {
        }
    }
}
