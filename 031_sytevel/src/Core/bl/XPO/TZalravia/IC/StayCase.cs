/*
 * Defines a concrete case type stored in its parent's table that derives from PrivateLinearCase,
 * adds no members and only passes its session to the base constructor.
 */
using DevExpress.Xpo;
using sytevel.Core.bl.XPO.TZalravia.Attributes;
using sytevel.Core.bl.XPO.TZalravia.DI;
using sytevel.Core.bl.XPO.TZalravia.IC.Enumerations;

namespace sytevel.Core.bl.XPO.TZalravia.IC
{
    [MapInheritance(MapInheritanceType.ParentTable)]
    [DBObjectType(ClassID = "51521")]
    public class StayCase : PrivateLinearCase
    {
        public StayCase(DevExpress.Xpo.Session session) : base(session)
        {
        }
    }
}
