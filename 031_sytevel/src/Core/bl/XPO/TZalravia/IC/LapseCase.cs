/*
 * Lapse case kept in its parent's table under class ID 51121; it adds only a session constructor
 * to _PrivatePrescription.
 */
using sytevel.Core.bl.XPO.TZalravia.Attributes;
using DevExpress.Xpo;

namespace sytevel.Core.bl.XPO.TZalravia.IC
{
	[MapInheritance(MapInheritanceType.ParentTable)]
    [DBObjectType(ClassID = "51121")]
    public class LapseCase : _PrivatePrescription
    {
        public LapseCase(DevExpress.Xpo.Session session) : base(session) { }
    }
}
