/*
 * Declares an abstract, non-persistent base class for preference entities. It adds nothing to
 * DBEntity except a session constructor. The CR preferences class derives from it and supplies the
 * table mapping.
 */
using sytevel.Core.bl.XPO.TZalravia.Attributes;
using sytevel.Core.bl.XPO.TZalravia.CR.Enumerations;
using sytevel.Core.bl.XPO.TZalravia.DB;
using sytevel.Core.bl.XPO.TZalravia.DI;
using sytevel.Core.bl.XPO.TZalravia.Enumerations;
using sytevel.Core.bl.XPO.TZalravia.Extensions;
using DevExpress.Xpo;
using DevExpress.Xpo.DB;

#pragma warning disable 1591

namespace sytevel.Core.bl.XPO.TZalravia.AM
{
    [NonPersistent]
    public abstract class _Preferences : DBEntity
    {
        #region constructor
        public _Preferences(Session session)
            : base(session)
        {

        }
        #endregion
    }
}
