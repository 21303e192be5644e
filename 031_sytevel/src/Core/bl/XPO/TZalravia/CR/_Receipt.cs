/*
 * Declares the abstract receipt base, stored in the CRRECPT table with ClassID "32". So far it
 * only passes the session to DBEntity, and its derived receipt types add the fields.
 */
using sytevel.Core.bl.XPO.TZalravia.Attributes;
using sytevel.Core.bl.XPO.TZalravia.DB;
using DevExpress.Xpo;
using sytevel.Core.bl.XPO.TZalravia.CR.Enumerations;
using sytevel.Core.bl.XPO.TZalravia.Enumerations;
using ETrans = sytevel.Core.bl.XPO.TZalravia.Enumerations;
using sytevel.Core.bl.XPO.TZalravia.Extensions;
using sytevel.Core.bl.XPO.TZalravia.DI;

namespace sytevel.Core.bl.XPO.TZalravia.CR
{
    [Persistent("CRRECPT"), DBObjectType(ClassID = "32")]
    public abstract class _Receipt : DBEntity
    {
        public _Receipt(Session session)
            : base(session)
        {

        }
    }
}
