/*
 * Concrete prescription type kept in its parent's table under class ID 511111; beyond
 * _InsurancePrescription it adds only the session constructor XPO needs.
 */
using DevExpress.Xpo;
using DevExpress.Data.Filtering;


using sytevel.Core.bl.XPO.TZalravia;
using sytevel.Core.bl.XPO.TZalravia.Attributes;
using sytevel.Core.bl.XPO.TZalravia.IC.Enumerations;

namespace sytevel.Core.bl.XPO.TZalravia.IC
{
	[MapInheritance(MapInheritanceType.ParentTable)]
    [DBObjectType(ClassID = "511111")]
    public class InsurancePrescription : _InsurancePrescription
    {
        public InsurancePrescription(DevExpress.Xpo.Session session) : base(session) { }
    }
}
