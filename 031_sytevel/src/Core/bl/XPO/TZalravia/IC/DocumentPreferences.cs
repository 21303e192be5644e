/*
 * Preferences record kept in its parent's table under class ID 542; it declares only a session
 * constructor.
 */
using DevExpress.Xpo;

using sytevel.Core.bl.XPO.TZalravia.Attributes;

namespace sytevel.Core.bl.XPO.TZalravia.IC
{
    [MapInheritance(MapInheritanceType.ParentTable)]
    [DBObjectType(ClassID = "542")]
    public class DocumentPreferences : _Preferences
    {
        public DocumentPreferences(DevExpress.Xpo.Session session) : base(session) { }
    }
}
