/*
 * Maps a document subtype to its own table on top of _Document, adding no fields or behaviour, so
 * Open and storage come entirely from the base class.
 */
using DevExpress.Xpo;
using sytevel.Core.bl.XPO.TZalravia.DB;
using sytevel.Core.bl.XPO.TZalravia.Attributes;
using sytevel.Core.bl.XPO.TZalravia.DI;
using sytevel.Core.bl.XPO.TZalravia.PR;
using DevExpress.Data.Filtering;

namespace sytevel.Core.bl.XPO.TZalravia.OF
{
    [MapInheritance(MapInheritanceType.OwnTable), DBObjectType(ClassID = "222")]
    public class DocumentPDF : _Document
	{
		#region Constructors...

		public DocumentPDF(Session session) : base(session)
		{
		}

		#endregion

    }
}
