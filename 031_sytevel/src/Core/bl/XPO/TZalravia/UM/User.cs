/*
 * User subtype stored in the parent _User table that adds Response and Challenge columns, limited
 * to 32 and 48 characters. Both are set through SetPropertyValue so that XPO tracks the changes.
 */
using DevExpress.Xpo;
using sytevel.Core.bl.XPO.TZalravia.Attributes;

namespace sytevel.Core.bl.XPO.TZalravia.UM
{
    [MapInheritance(MapInheritanceType.ParentTable)]
    [DBObjectType(ClassID = "911")]
    public class User : _User
    {
        private string response;
        private string challenge;

        public User(Session session) : base(session)
        {
        }

        [Persistent(nameof(Response)), Size(32)]
        public string Response { get => response; set => SetPropertyValue(nameof(Response), ref response, value); }

        [Persistent(nameof(Challenge)), Size(48)]
        public string Challenge { get => challenge; set => SetPropertyValue(nameof(Challenge), ref challenge, value); }
    }
}
