/*
 * Maps rows of the RESTERM table to an XPO persistent object that books a resource by date, start
 * time, resource code and appointment code, with an expiry flag. The date and the time sit in
 * separate columns: StartDate keeps only the date part, and StartTime is a string of up to five
 * characters.
 */
using DevExpress.Xpo;
using sytevel.Core.bl.XPO.TZalravia.Scheduler.Database;
using System;

namespace sytevel.Core.bl.XPO.TZalravia.Scheduler.Model
{                                 
	[Persistent("RESTERM")]
	public class ResourceAppointment : SchedulerEntity
	{
		public ResourceAppointment(Session session) : base(session)
		{
		}

		DateTime? startDate;
		[Persistent("DATUM")]
		[DbType("date")]
		public virtual DateTime? StartDate
		{
			get
			{
				return startDate;
			}
			set
			{
				SetPropertyValue(nameof(StartDate), ref startDate, value);
			}
		}

		string startTime;
		[Persistent("UHRZEIT"), Size(5)]
		public string StartTime
		{
			get
			{
				return startTime;
			}
			set
			{
				SetPropertyValue(nameof(StartTime), ref startTime, value);
			}
		}

		string resource;
		[Persistent("RESSOURCE"), Size(5)]
		public string Resource
		{
			get
			{
				return resource;
			}
			set
			{
				SetPropertyValue(nameof(Resource), ref resource, value);
			}
		}

		string appointmentCode;
		[Persistent("TERM_CODE"), Size(12)]
		public string AppointmentCode
		{
			get
			{
				return appointmentCode;
			}
			set
			{
				SetPropertyValue(nameof(AppointmentCode), ref appointmentCode, value);
			}
		}
		bool? isExpired;
		[Persistent("EXPIRED")]			
		public bool? IsExpired
		{
			get
			{
				return isExpired;
			}
			set
			{
				SetPropertyValue(nameof(IsExpired), ref isExpired, value);
			}
		}

		/// <summary>
		/// Sets IsExpired to false after the base defaults are applied, so a new record starts as
		/// not expired rather than null.
		/// </summary>
		protected override void Default()
        {
            try
            {
                base.Default();

                 IsExpired = false;
            }
            catch (Exception)
            {
                throw;
            }
        }
	}
}
