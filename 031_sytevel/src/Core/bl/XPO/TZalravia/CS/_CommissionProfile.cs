/*
 * Declares an abstract DBEntity base mapped to table CSCOMPRF with class ID E1, with only a
 * session constructor.
 */
namespace sytevel.Core.bl.XPO.TZalravia.CS
{
    using DevExpress.Xpo;
    using Attributes;
    using DB;

    [PersistentAttribute(@"CSCOMPRF")]
    [DBObjectType(ClassID = "E1")]
    public abstract class _CommissionProfile : DBEntity
    {
        public _CommissionProfile(Session session) : base(session) { }
    }
}
