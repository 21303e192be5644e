/*
 * Persisted batch header holding a caption, timestamp, flow state, reference and audit and
 * read-only flags, plus the BatchEntry rows that belong to it. Every setter goes through XPO
 * SetPropertyValue, so changes are tracked in the session and written on its next commit rather
 * than immediately.
 */
using System;

using DevExpress.Xpo;
using sytevel.Core.bl.XPO.TZalravia.DB;
using sytevel.Core.bl.XPO.TZalravia.Attributes;
using sytevel.Core.bl.XPO.TZalravia.PR;
using DevExpress.Data.Filtering;

namespace sytevel.Core.bl.XPO.TZalravia.PR
{
    [MapInheritance(MapInheritanceType.OwnTable), DBObjectType(ClassID = "C1")]
	public class Batch : _Batch
	{
		#region Constructors...

		public Batch(Session session) : base(session)
		{
		}

		#endregion

		#region Attributes...

		private string caption;
		[Persistent("Caption")]
		[Size(50)]
		public string Caption
		{
			get { return caption; }
			set { SetPropertyValue<string>("Caption", ref caption, value); }
		}

		/// <summary>
		/// Nullable, so a batch saved without a timestamp reads back as null rather than
		/// DateTime.MinValue; the same applies to the other nullable fields.
		/// </summary>
		private DateTime? dateTime;
		[Persistent("DateTime")]
		public DateTime? DateTime
		{
			get { return dateTime; }
			set { SetPropertyValue<DateTime?>("DateTime", ref dateTime, value); }
		}
	
		private int? flowState;
		[Persistent("FlowState")]
		public int? FlowState
		{
			get { return flowState; }
			set { SetPropertyValue<int?>("FlowState", ref flowState, value); }
		}
	
		private string reference;
		[Persistent("Reference")]
		[Size(255)]
		public string Reference
		{
			get { return reference; }
			set { SetPropertyValue<string>("Reference", ref reference, value); }
		}
	
		private bool? isSubjectOfAudit;
		[Persistent("SubjectOfAudit")]
		public bool? IsSubjectOfAudit
		{
			get { return isSubjectOfAudit; }
			set { SetPropertyValue<bool?>("IsSubjectOfAudit", ref isSubjectOfAudit, value); }
		}
	
		private bool? isReadOnly;
		[Persistent("ReadOnly")]
		public bool? IsReadOnly
		{
			get { return isReadOnly; }
			set { SetPropertyValue<bool?>("IsReadOnly", ref isReadOnly, value); }
		}
	

		/// <summary>
		/// One end of an unnamed XPO association whose other end is BatchEntry.Batch. GetCollection
		/// loads the entries on demand and keeps them in step with each entry's Batch reference.
		/// </summary>
		[Association]
		[DBSet("ENTRYSET", 0)]
        public XPCollection<BatchEntry> Entries
		{
			get { return GetCollection<BatchEntry>("Entries"); }
		}


        [DBSet("DEFAULTSET", 1)]
        private string defaultSetDummy = string.Empty;

		#endregion
	}
}
