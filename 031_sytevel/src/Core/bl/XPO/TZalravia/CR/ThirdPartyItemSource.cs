/*
 * Declares a concrete item source with no extra fields. It is stored in the CRSOURCE table of
 * _ItemSource and has its own ClassID.
 */
using sytevel.Core.bl.XPO.TZalravia.Attributes;
using sytevel.Core.bl.XPO.TZalravia.DB;
using DevExpress.Xpo;

namespace sytevel.Core.bl.XPO.TZalravia.CR
{
    [MapInheritance(MapInheritanceType.ParentTable)]
    [DBObjectType(ClassID = "342")]
    public class ThirdPartyItemSource : _ItemSource
    {
        public ThirdPartyItemSource(Session session)
            : base(session)
        {
        }
    }
}
