/*
 * Persistent type kept in its parent's table under class ID 5121; beyond _SinglePermission it
 * declares only the session constructor XPO needs.
 */
using sytevel.Core.bl.XPO.TZalravia.Attributes;
using DevExpress.Xpo;
using DevExpress.Data.Filtering;

namespace sytevel.Core.bl.XPO.TZalravia.IC
{
    [MapInheritance(MapInheritanceType.ParentTable)]
    [DBObjectType(ClassID = "5121")]
    public class AccidenInsuranceEAP : _SinglePermission
    {
        public AccidenInsuranceEAP(DevExpress.Xpo.Session session) : base(session) { }
    }
}
