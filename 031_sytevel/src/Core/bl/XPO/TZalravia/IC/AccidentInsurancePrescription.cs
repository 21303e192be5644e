/*
 * Concrete prescription type kept in its parent's table under class ID 51131; beyond
 * _AccidentInsurancePrescription it adds only the session constructor, so XPO can load and create
 * it as its own class.
 */
using DevExpress.Xpo;
using DevExpress.Data.Filtering;


using sytevel.Core.bl.XPO.TZalravia;
using sytevel.Core.bl.XPO.TZalravia.Attributes;

using sytevel.Core.bl.XPO.TZalravia.IC.Enumerations;
using sytevel.Core.bl.XPO.TZalravia.DI;
using sytevel.Common.Core.Xpo.Converters;

namespace sytevel.Core.bl.XPO.TZalravia.IC
{
	[MapInheritance(MapInheritanceType.ParentTable)]
    [DBObjectType(ClassID = "51131")]
    public class AccidentInsurancePrescription : _AccidentInsurancePrescription
    {
        public AccidentInsurancePrescription(DevExpress.Xpo.Session session) : base(session) { }
    }
}
