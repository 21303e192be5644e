/*
 * Persistent calendar entry that pairs a required deadline date with an optional shipment date and
 * is grouped under a CalendarType through an association whose collection side is
 * CalendarType.Calendars.
 */
using DevExpress.Xpo;
using sytevel.Common.Core.Xpo;
using System;

namespace sytevel.Common.Abrechnungsdienst.Model
{
    [Persistent("Calendar")]
    public class Calendar : DBEntity
    {
        public Calendar(Session session) : base(session) { }

        [Persistent("DeadlineDate")]
        [DbType("date")]
        public DateTime DeadlineDate
        {
            get { return deadlineDate; }
            set { SetPropertyValue("DeadlineDate", ref deadlineDate, value); }
        }

        /// <summary>
        /// This date is nullable, unlike DeadlineDate, so an entry can carry a deadline without a
        /// shipment date.
        /// </summary>
        [Persistent("ShipmentDate")]
        [DbType("date")]
        public DateTime? ShipmentDate
        {
            get { return shipmentDate; }
            set { SetPropertyValue("ShipmentDate", ref shipmentDate, value); }
        }

        [Association]
        public CalendarType CalendarType
        {
            get { return calendarType; }
            set { SetPropertyValue("CalendarType", ref calendarType, value); }
        }

        private DateTime deadlineDate;
        private DateTime? shipmentDate;
        private CalendarType calendarType;
    }
}
