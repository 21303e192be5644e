/*
 * Declares an abstract DBEntity base mapped to table CSCASES with class ID 513, with only a
 * session constructor.
 */
namespace sytevel.Core.bl.XPO.TZalravia.CS
{
    using DevExpress.Xpo;
    using Attributes;
    using DB;

    [PersistentAttribute(@"CSCASES")]
    [DBObjectType(ClassID = "513")]
    public abstract class _Salary : DBEntity
    {
        public _Salary(Session session) : base(session) { }
    }
}
