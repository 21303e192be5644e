using DevExpress.Xpo;
using sytevel.Core.bl.XPO.TZalravia.Attributes;

namespace sytevel.Core.bl.XPO.TZalravia.RS
{
    /// <summary>
    /// Generic class for all Heilmittelverzeichnis rate classes
    /// </summary>
    [Persistent("RSRATES")]
    [DBObjectType(ClassID = "44")]
    public abstract class _Rate : sytevel.Core.bl.XPO.TZalravia.DB.DBEntity
    {
        /// <summary>
        /// XPO sessions bind each persistent object to its unit of work, so derived rate classes
        /// must pass the session on.
        /// </summary>
        public _Rate(Session session) : base(session)
        {
        }

    }
}
