/*
 * Maps a persisted document record that extends _Document with a short user key and a link to a
 * company. It adds no behaviour, so opening and storage come entirely from the base class.
 */
using DevExpress.Xpo;
using sytevel.Core.bl.XPO.TZalravia.DB;
using sytevel.Core.bl.XPO.TZalravia.Attributes;
using sytevel.Core.bl.XPO.TZalravia.DI;
using sytevel.Core.bl.XPO.TZalravia.PR;
using DevExpress.Data.Filtering;

using sytevel.Common.Core;

namespace sytevel.Core.bl.XPO.TZalravia.OF
{
    [MapInheritance(MapInheritanceType.OwnTable), DBObjectType(ClassID = "224")]
    public class DocumentFile : _Document
	{
		#region Constructors...

		public DocumentFile(Session session) : base(session)
		{
		}

		#endregion

		#region Attributes...
	
		private string userKey;
		/// <summary>
		/// Size(10) makes XPO create this column ten characters wide.
		/// </summary>
		[Persistent("UserKey")]
		[Size(10)]
		public string UserKey
		{
			get { return userKey; }
			set { SetPropertyValue<string>("UserKey", ref userKey, value); }
		}
	
		private TZalravia.DI.Company company;
		[Association]
		public TZalravia.DI.Company Company
		{
			get { return company; }
			set { SetPropertyValue<TZalravia.DI.Company>("Company", ref company, value); }
		}

		#endregion
    }
}
