/*
 * Maps the LSTGAUSL table; each row names a service by its five-character key and its LPOSUOID.
 * The key rename in Service rewrites the LEISTUNG column here, but Service.OnDeleting does not
 * delete these rows. Default only runs the base defaults.
 */
using System;
using DevExpress.Xpo;
using sytevel.Core.bl.XPO.TZalravia.Scheduler.Database;

namespace sytevel.Core.bl.XPO.TZalravia.Scheduler.Model
{
	[Persistent("LSTGAUSL")]
	public class ServiceExclusion : SchedulerEntity
	{
		private string serviceUserKey;
		private string serviceUOID;

		public ServiceExclusion(Session session)
			: base(session)
		{
		}

		#region Persistent properties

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
