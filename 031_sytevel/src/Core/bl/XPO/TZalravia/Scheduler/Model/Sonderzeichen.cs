/*
 * Maps the THESAURU table: a scope code, a short label, a name and a color. Each entry links to
 * its SonderzeichenTermin rows through an association. Column names and sizes come from the
 * Persistent and Size attributes, not from the property names.
 */
using System.Data.Common;
using DevExpress.Xpo;
using sytevel.Core.bl.XPO.TZalravia.Scheduler.Converters;
using sytevel.Core.bl.XPO.TZalravia.Scheduler.Database;

namespace sytevel.Core.bl.XPO.TZalravia.Scheduler.Model
{
    [Persistent("THESAURU")]
    public class Sonderzeichen : SchedulerEntity
    {
        private string scope;
        private string kurzbezeichung;
        private string bezeichnung;
        private string color;

        public Sonderzeichen(Session session)
            : base(session)
        {
        }

        #region Persistent properties

        [Persistent("Scope"), Size(3)]
        public string Scope
        {
            get { return scope; }
            set { SetPropertyValue(nameof(Scope), ref scope, value); }
        }

        [Persistent("Kuerzel"), Size(10)]
        public string Kurzbezeichung
        {
            get { return kurzbezeichung; }
            set { SetPropertyValue(nameof(Kurzbezeichung), ref kurzbezeichung, value); }
        }

        [Persistent("Name_1"), Size(35)]
        public string Bezeichnung
        {
            get { return bezeichnung; }
            set { SetPropertyValue(nameof(Bezeichnung), ref bezeichnung, value); }
        }

        /// <summary>
        /// The color is a string in code and is stored in the Name_3 column through
        /// ColorStringIntStringValueConverter, not in a column named for color.
        /// </summary>
        [Persistent("Name_3"), ValueConverter(typeof(ColorStringIntStringValueConverter))]
        public string Color
        {
            get { return color; }
            set { SetPropertyValue(nameof(Color), ref color, value); }
        }

        /// <summary>
        /// Paired with an association on SonderzeichenTermin; GetCollection returns the entries
        /// linked to this row.
        /// </summary>
        [Association]
        public XPCollection<SonderzeichenTermin> Termine
        {
            get { return GetCollection<SonderzeichenTermin>(nameof(Termine)); }
        }

        #endregion Persistent properties
    }
}
