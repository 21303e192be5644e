/*
 * Named category that groups Calendar entries and Company records; each collection is the many
 * side of an XPO association whose single-reference side lives on the other class, as
 * Calendar.CalendarType shows.
 */
using DevExpress.Xpo;
using sytevel.Common.Core.Xpo;

namespace sytevel.Common.Abrechnungsdienst.Model
{
    [Persistent("CalendarType")]
    public class CalendarType : DBEntity
    {
        public CalendarType(Session session) : base(session) { }

        [Persistent("Caption")]
        [Size(50)]
        public string Caption
        {
            get { return caption; }
            set { SetPropertyValue("Caption", ref caption, value); }
        }

        [Association]
        public XPCollection<Company> Companies => GetCollection<Company>("Companies");

        [Association]
        public XPCollection<Calendar> Calendars => GetCollection<Calendar>("Calendars");

        private string caption;
    }
}
