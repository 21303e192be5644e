/*
 * Maps the WebMitarbeiter table: a three-character short name, a name of up to 21 characters and
 * an integer Takt. The caption shown for a row is built from the short name and the name.
 */
using DevExpress.Xpo;
using sytevel.Common.Core.Xpo.DataAnnotations.MetadataBuilders;
using sytevel.Common.Extensions;
using sytevel.Core.bl.XPO.TZalravia.Scheduler.Database;

namespace sytevel.Core.bl.XPO.TZalravia.Scheduler.Model
{
    [Persistent("WebMitarbeiter")]
    public class WebMitarbeiter : SchedulerEntity
    {
        private string kurzbezeichnung;
        private string bezeichnung;
        private int takt;

        public WebMitarbeiter(Session session)
            : base(session)
        {
        }

        #region Static methods

        public static void BuildMetadata(XPMetadataBuilder<WebMitarbeiter> builder)
        {
        }

        #endregion Static methods

        #region Persistent properties

        [Persistent("Kurzbezeichnung"), Size(3)]
        public string Kurzbezeichnung
        {
            get { return kurzbezeichnung; }
            set { SetPropertyValue(nameof(Kurzbezeichnung), ref kurzbezeichnung, value); }
        }

        [Persistent("bezeichnung"), Size(21)]
        public string Bezeichnung
        {
            get { return bezeichnung; }
            set { SetPropertyValue(nameof(Bezeichnung), ref bezeichnung, value); }
        }

        protected override string GetCaption()
        {
            // For Kurzbezeichnung "AB" and Bezeichnung "Front desk" the caption is "AB - Front
            // desk". A null part formats as empty, giving "AB - ".
            return string.Format("{0} - {1}", Kurzbezeichnung, Bezeichnung);
        }

        /// <summary>
        /// Takt is a non-nullable int, so a new row holds 0 unless it is set.
        /// </summary>
        [Persistent("Takt")]
        public int Takt
        {
            get { return takt; }
            set { SetPropertyValue(nameof(Takt), ref takt, value); }
        }
        #endregion
    }
}
