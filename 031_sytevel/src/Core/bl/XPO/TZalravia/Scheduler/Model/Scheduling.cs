/*
 * Maps rows of the PLANUNG table to an XPO persistent object for a planning record: patient and
 * plan codes, counts, a date range with separate time strings, service and provider keys, linked
 * UOID strings, a color and a filter value. Every property is a string or a nullable value, so an
 * unset column is stored as null. Setters go through SetPropertyValue so XPO tracks changes for
 * the next save. The class checks no rules between its fields, such as how the counts relate to
 * each other or the order of the dates.
 */
using System;
using DevExpress.Xpo;
using System.ComponentModel.DataAnnotations;
using sytevel.Core.bl.XPO.TZalravia.Scheduler.Database;

namespace sytevel.Core.bl.XPO.TZalravia.Scheduler.Model
{                                 
	[Persistent("PLANUNG")]
	public class Scheduling : SchedulerEntity
	{
		public Scheduling(Session session)
			: base(session)
		{
		}

		string patientCode;
		[Persistent("PAT_CODE"), Size(12)]
		public string PatientCode
		{
			get
			{
				return patientCode;
			}
			set
			{
				SetPropertyValue(nameof(PatientCode), ref patientCode, value);
			}
		}

		string planningCode;
		[Persistent("PLAN_CODE"), Size(12)]
		public string PlanningCode
		{
			get
			{
				return planningCode;
			}
			set
			{
				SetPropertyValue(nameof(PlanningCode), ref planningCode, value);
			}
		}

		/// <summary>
		/// Quantity and AnzahlGeplant are independent nullable counts, and nothing here links them,
		/// so any consistency between them is up to the code that sets them.
		/// </summary>
		int? quantity;
		[Persistent("ANZAHL")]
		public int? Quantity
		{
			get
			{
				return quantity;
			}
			set
			{
				SetPropertyValue(nameof(Quantity), ref quantity, value);
			}
		}

		int? anzahlGeplant;
		[Persistent("PLAN_ANZ")]
		public int? AnzahlGeplant
		{
			get
			{
				return anzahlGeplant;
			}
			set
			{
				SetPropertyValue(nameof(AnzahlGeplant), ref anzahlGeplant, value);
			}
		}

		/// <summary>
		/// The per-week and per-day counts are stored as given, null included, and zero or negative
		/// values are not rejected.
		/// </summary>
		int? quantityPerWeek;
		[Persistent("ANZ_WO")]
		public int? QuantityPerWeek
		{
			get
			{
				return quantityPerWeek;
			}
			set
			{
				SetPropertyValue(nameof(QuantityPerWeek), ref quantityPerWeek, value);
			}
		}

		int? quantityPerDay;
		[Persistent("ANZ_TG")]
		public int? QuantityPerDay
		{
			get
			{
				return quantityPerDay;
			}
			set
			{
				SetPropertyValue(nameof(QuantityPerDay), ref quantityPerDay, value);
			}
		}

		/// <summary>
		/// Only the date part is stored in PLAN_VON and PLAN_BIS because of DbType date; the clock
		/// times live in FromTime and ThroughTime as strings of up to five characters.
		/// </summary>
		DateTime? fromDate;
		[Persistent("PLAN_VON")]
		[DbType("date")]
		public virtual DateTime? FromDate
		{
			get
			{
				return fromDate;
			}
			set
			{
				SetPropertyValue(nameof(FromDate), ref fromDate, value);
			}
		}

		DateTime? throughDate;
		[Persistent("PLAN_BIS")]
		[DbType("date")]
		public virtual DateTime? ThroughDate
		{
			get
			{
				return throughDate;
			}
			set
			{
				SetPropertyValue(nameof(ThroughDate), ref throughDate, value);
			}
		}

		string serviceUserKey;
		[Persistent("LEISTUNG"), Size(5)]
		public string ServiceUserKey
		{
			get
			{
				return serviceUserKey;
			}
			set
			{
				SetPropertyValue(nameof(ServiceUserKey), ref serviceUserKey, value);
			}
		}

		/// <summary>
		/// Days is free text of up to 20 characters, and this class does not parse or validate it.
		/// </summary>
		string days;
		[Persistent("TAGE"), Size(20)]
		public string Days
		{
			get
			{
				return days;
			}
			set
			{
				SetPropertyValue(nameof(Days), ref days, value);
			}
		}

		/// <summary>
		/// This ProviderUserKey maps to the HERKUNFT column, not to BEHANDLER as in
		/// ProviderStaffRoster, though both are three characters long.
		/// </summary>
		string providerUserKey;
		[Persistent("HERKUNFT"), Size(3)]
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

		string fromTime;
		[Persistent("ZEIT_VON"), Size(5)]
		public string FromTime
		{
			get
			{
				return fromTime;
			}
			set
			{
				SetPropertyValue(nameof(FromTime), ref fromTime, value);
			}
		}

		string throughTime;
		[Persistent("ZEIT_BIS"), Size(5)]
		public string ThroughTime
		{
			get
			{
				return throughTime;
			}
			set
			{
				SetPropertyValue(nameof(ThroughTime), ref throughTime, value);
			}
		}

		/// <summary>
		/// The UOID columns here are 12-character strings, the same length as ProviderUOID in
		/// ProviderStaffRoster.
		/// </summary>
		string invoiceCaseUOID;
		[Persistent("ICUOID"), Size(12)]
		public string InvoiceCaseUOID
		{
			get
			{
				return invoiceCaseUOID;
			}
			set
			{
				SetPropertyValue(nameof(InvoiceCaseUOID), ref invoiceCaseUOID, value);
			}
		}

		string patientUOID;
		[Persistent("PATUOID"), Size(12)]
		public string PatientUOID
		{
			get
			{
				return patientUOID;
			}
			set
			{
				SetPropertyValue(nameof(PatientUOID), ref patientUOID, value);
			}
		}

		string frequency;
		[Persistent("FREQUENCY"), Size(3)]
		public string Frequency
		{
			get
			{
				return frequency;
			}
			set
			{
				SetPropertyValue(nameof(Frequency), ref frequency, value);
			}
		}
		int? color;
		[Persistent("COLOR")]
		public int? Color
		{
			get
			{
				return color;
			}
			set
			{
				SetPropertyValue(nameof(Color), ref color, value);
			}
		}

		string _filter;
		[Persistent("FILTER"), Size(1)]
		public string Filter
		{
			get
			{
				return _filter;
			}
			set
			{
				SetPropertyValue(nameof(Filter), ref _filter, value);
			}
		}

	}
}
