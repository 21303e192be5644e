/*
 * Declares an abstract DBEntity base mapped to table CSCOMRTE with class ID E2, with only a
 * session constructor.
 */
namespace sytevel.Core.bl.XPO.TZalravia.CS
{
    using DevExpress.Xpo;
    using Attributes;
    using DB;

    [PersistentAttribute(@"CSCOMRTE")]
    [DBObjectType(ClassID = "E2")]
    public abstract class _CommissionRate : DBEntity
    {
        public _CommissionRate(Session session) : base(session) { }
    }
}
