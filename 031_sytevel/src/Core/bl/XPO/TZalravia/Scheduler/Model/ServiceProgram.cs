/*
 * Maps the LSTGPROG table, linking a service by key and LPOSUOID to a qualification type and a
 * resource code of up to five characters each.
 */
using System;
using DevExpress.Xpo;
using sytevel.Core.bl.XPO.TZalravia.Scheduler.Database;
using sytevel.Common.Extensions;

namespace sytevel.Core.bl.XPO.TZalravia.Scheduler.Model
{
	[Persistent("LSTGPROG")]
	public class ServiceProgram : SchedulerEntity
	{
		private string serviceUserKey;
		private string qualification;
		private string resource;
		private string serviceUOID;

		public ServiceProgram(Session session)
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

        [Persistent("TYPE"), Size(5)]
        public string Qualification
        {
            get { return qualification; }
            set { SetPropertyValue(nameof(Qualification), ref qualification, value); }
        }

        [Persistent("RESOURCE"), Size(5)]
        public string Resource
        {
            get { return resource; }
            set { SetPropertyValue(nameof(Resource), ref resource, value); }
        }

        /// <summary>
        /// Service.OnDeleting deletes the rows whose ServiceUOID equals the deleted service's UOID,
        /// so cleanup finds only rows where this value matches Service.UOID. The rename in Service
        /// updates LEISTUNG, not this column.
        /// </summary>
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
