/*
 * Concrete prescription type kept in its parent's table under class ID 51123; it adds only the
 * session constructor to _PrivatePrescription so XPO can create it.
 */
using DevExpress.Xpo;


using sytevel.Core.bl.XPO.TZalravia.Attributes;

using sytevel.Core.bl.XPO.TZalravia.DI;
using sytevel.Core.bl.XPO.TZalravia.RS;

using sytevel.Common.Extensions;
using sytevel.Common.Core.Xpo.Converters;

using sytevel.Core.bl.XPO.TZalravia.IC.Enumerations;

namespace sytevel.Core.bl.XPO.TZalravia.IC
{
	[MapInheritance(MapInheritanceType.ParentTable)]
    [DBObjectType(ClassID = "51123")]
    public class PrivatePrescription : _PrivatePrescription
    {
        public PrivatePrescription(DevExpress.Xpo.Session session) : base(session) { }
    }
}
