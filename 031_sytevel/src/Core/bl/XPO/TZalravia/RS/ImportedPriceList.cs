/*
 * Defines a price list subtype with class id 421, stored in the PriceList parent table, that also
 * records a source of up to 12 characters and a source user key of up to 30. Group.GetPriceList
 * sorts lists with ClassID 421 ahead of other lists with the same ValidFrom and company ranking.
 */
using System.Xml.Serialization;

using DevExpress.Xpo;

using sytevel.Common.Core;
using sytevel.Common.Core.Xpo;
using sytevel.Common.Core.Xpo.Attributes;
using sytevel.Common.Core.Xpo.Extensions;

using sytevel.Core.bl.XPO.TZalravia.RS;
using sytevel.Core.bl.XPO.TZalravia.DI.Enumerations;
using sytevel.Core.bl.XPO.TZalravia.RS.Enumerations;
using sytevel.Core.bl.XPO.TZalravia.Attributes;
using DBObjectTypeAttribute = sytevel.Core.bl.XPO.TZalravia.Attributes.DBObjectTypeAttribute;


namespace sytevel.Core.bl.XPO.TZalravia.RS
{
	[DBObjectType(ClassID = "421")]
	[MapInheritance(MapInheritanceType.ParentTable)]
	public class ImportedPriceList : PriceList
	{
        #region constructors

        public ImportedPriceList(Session session) : base(session) {}

        #endregion constructors

        #region public persistent properties

        /// <summary>
        /// Set through SetPropertyValue so XPO tracks the change for saving.
        /// </summary>
        [Persistent("Source")]
        [Size(12)]
        public string Source
        {
            get { return source; }
            set { SetPropertyValue("Source", ref source, value); }
        }

        [Persistent("SourceUserKey")]
        [Size(30)]
        public string SourceUserKey
        {
            get { return sourceUserKey; }
            set { SetPropertyValue("SourceUserKey", ref sourceUserKey, value); }
        }

        #endregion public persistent properties

        #region private fields

        private string source;
        private string sourceUserKey;

        #endregion

    }
}
