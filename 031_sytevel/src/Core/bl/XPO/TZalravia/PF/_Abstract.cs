/*
 * Abstract base for records stored in table PFMAIN under class ID 2. It gives subclasses such as
 * Folder, Entry and DocumentPDFEntry a persisted Caption.
 */
using sytevel.Common.Core;
using sytevel.Common.Core.Xpo.Attributes;
using sytevel.Core.bl.XPO.TZalravia.Attributes;
using DBObjectTypeAttribute = sytevel.Core.bl.XPO.TZalravia.Attributes.DBObjectTypeAttribute;
using DevExpress.Xpo;

namespace sytevel.Core.bl.XPO.TZalravia.PF
{
    [Persistent("PFMAIN"),
    DBObjectType(ClassID = "2")]
    public abstract class _Abstract : DB.DBEntity
    {

        #region Private Fields

        private string caption = null;

        #endregion
        #region ctor

        public _Abstract(Session session)
          : base(session)
        {
        }

        #endregion
        #region Public Properties

        /// <summary>
        /// Limited to 60 characters and exported under the label Bezeichnung. On Entry,
        /// IDokumentation.Bezeichnung reads and writes this value.
        /// </summary>
        [Persistent("Caption"),
        Size(60)]
        [DSGVOExport("Bezeichnung")]
        public string Caption
        {
            get
            {
                return caption;
            }
            set
            {
                SetPropertyValue(nameof(Caption), ref caption, value);
            }
        }
        #endregion
    }
}
