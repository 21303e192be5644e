/*
 * Declares an abstract closing entity mapped to the CRCLOSE table with ClassID "31". For now it
 * only passes the session to DBEntity.
 */
using sytevel.Core.bl.XPO.TZalravia.Attributes;
using sytevel.Core.bl.XPO.TZalravia.DB;
using DevExpress.Xpo;
using sytevel.Core.bl.XPO.TZalravia.Extensions;
using sytevel.Core.bl.XPO.TZalravia.CR.Enumerations;
using sytevel.Core.bl.XPO.TZalravia.Enumerations;
using sytevel.Common.Extensions;

namespace sytevel.Core.bl.XPO.TZalravia.CR
{
    [Persistent("CRCLOSE"), DBObjectType(ClassID = "31")]
    public abstract class _Closing : DBEntity
    {
        public _Closing(Session session)
            : base(session)
        {

        }
    }
}
