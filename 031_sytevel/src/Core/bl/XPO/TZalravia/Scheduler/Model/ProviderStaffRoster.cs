/*
 * Maps rows of the BEHZEIT table to a DevExpress XPO persistent object bound to the Session passed
 * to the constructor. Each property keeps its value in a private field, and its setter goes
 * through SetPropertyValue so XPO records the change for the next save. The Persistent and Size
 * attributes give each column's name and length.
 */
using DevExpress.Xpo;
using sytevel.Core.bl.XPO.TZalravia.Scheduler.Database;

namespace sytevel.Core.bl.XPO.TZalravia.Scheduler.Model
{                                 
	[Persistent("BEHZEIT")]
	public class ProviderStaffRoster : SchedulerEntity
	{
		public ProviderStaffRoster(Session session)
			: base(session)
		{
		}

		string providerUserKey;
		[Persistent("BEHANDLER"), Size(3)]
		public string ProviderUserKey
		{
			get
			{
				return providerUserKey;
			}
			set
			{
				SetPropertyValue(nameof(ProviderUserKey), ref providerUserKey, value);
			}
		}

		string schema;
		[Persistent("SCHEMA"), Size(10)]
		public string Schema
		{
			get
			{
				return schema;
			}
			set
			{
				SetPropertyValue(nameof(Schema), ref schema, value);
			}
		}

		string bytes;
		[Persistent("BYTES"), Size(2016)]
		public string Bytes
		{
			get
			{
				return bytes;
			}
			set
			{
				SetPropertyValue(nameof(Bytes), ref bytes, value);
			}
		}

		string providerUOID;
		[Persistent("BEHUOID"), Size(12)]
		public string ProviderUOID
		{
			get
			{
				return providerUOID;
			}
			set
			{
				SetPropertyValue(nameof(ProviderUOID), ref providerUOID, value);
			}
		}
	}
}
