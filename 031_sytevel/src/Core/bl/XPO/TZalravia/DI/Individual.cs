/*
 * Persistent individual type stored in the parent table under ClassID 1114. It adds one side of
 * the CRItemSource-CashAssistant association to _Individual, along with the address-book image
 * path.
 */
using DevExpress.Xpo;

using NLog;

using sytevel.Core.bl.XPO.TZalravia.Attributes;

namespace sytevel.Core.bl.XPO.TZalravia.DI
{
    [MapInheritance(MapInheritanceType.ParentTable)]
    [DBObjectType(ClassID = "1114")]
    public class Individual : _Individual
    {
        public Individual(Session session)
            : base(session)
        {
            
        }

        /// <summary>
        /// XPO pairs this private collection with the member that carries the same association name
        /// on CR._ItemSource.
        /// </summary>
        [Association("CRItemSource-CashAssistant")]
        XPCollection<sytevel.Core.bl.XPO.TZalravia.CR._ItemSource> _CashAssistantCollectionOfCRItemSource
        {
            get { return GetCollection<sytevel.Core.bl.XPO.TZalravia.CR._ItemSource>("_CashAssistantCollectionOfCRItemSource"); }
        }

        protected override string GetImageSourceString()
        {
            return "Images.Default.address_book.address_book";
        }
    }
}
