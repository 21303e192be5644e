/*
 * Maps the KETTEN table. Each row has its own five-character key in KETTE, plus the key and
 * LPOSUOID of a service. When a service's key is renamed, Service rewrites both the LEISTUNG and
 * KETTE values equal to the old key, so a package sharing that key is renamed too. Default only
 * calls the base.
 */
using System;
using DevExpress.Xpo;
using sytevel.Common.Extensions;
using sytevel.Core.bl.XPO.TZalravia.Scheduler.Converters;
using sytevel.Core.bl.XPO.TZalravia.Scheduler.Database;

namespace sytevel.Core.bl.XPO.TZalravia.Scheduler.Model
{
	[Persistent("KETTEN")]
	public class ServicePackage : SchedulerEntity
	{
		private string userKey;
		private string serviceUserKey;
		private string serviceUOID;

		public ServicePackage(Session session)
			: base(session)
		{
		}

		#region Persistent properties

		[Persistent("KETTE"), Size(5)]
		public string UserKey
		{
			get { return userKey; }
			set { SetPropertyValue(nameof(UserKey), ref userKey, value); }
		}

		[Persistent("LEISTUNG"), Size(5)]
		public string ServiceUserKey
		{
			get { return serviceUserKey; }
			set { SetPropertyValue(nameof(ServiceUserKey), ref serviceUserKey, value); }
		}

		[Persistent("LPOSUOID"), Size(12)]
		public string ServiceUOID
		{
			get { return serviceUOID; }
			set { SetPropertyValue(nameof(ServiceUOID), ref serviceUOID, value); }
		}

		#endregion Persistent properties

		#region Overrides

		protected override void Default()
		{
			try
			{
				base.Default();
			}
			catch (Exception)
			{
				throw;
			}
		}

		#endregion  Overrides
	}
}
