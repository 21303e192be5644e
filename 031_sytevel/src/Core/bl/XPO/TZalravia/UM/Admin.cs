/*
 * Admin user subtype stored in the parent _User table, told apart by its own ClassID and adding no
 * fields.
 */
using DevExpress.Xpo;
using sytevel.Core.bl.XPO.TZalravia.Attributes;

namespace sytevel.Core.bl.XPO.TZalravia.UM
{
    [MapInheritance(MapInheritanceType.ParentTable)]
    [DBObjectType(ClassID = "912")]
    public class Admin : _User
    {
        public Admin(Session session) : base(session)
        {
        }
    }
}
