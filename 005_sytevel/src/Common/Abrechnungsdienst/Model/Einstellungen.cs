using DevExpress.Xpo;
using NLog;
using sytevel.Common.Core.Xpo;
using sytevel.Common.Core.Xpo.DataAnnotations;
using sytevel.Common.Core.Xpo.DataAnnotations.MetadataBuilders;
using System;
using System.Linq;

namespace sytevel.Common.Abrechnungsdienst.Model
{
    # region Einstellungen

    /// <summary>
    /// Holds the counter for booking numbers. GetEinstellungen reads the first record found, so
    /// only one row is expected.
    /// </summary>
    [Persistent("Einstellungen")]
    public class Einstellungen : Core.Xpo.DBEntity
    {
        private static readonly Logger logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Kept as a double and turned into a string when handed out.
        /// </summary>
        private double nextBuchungsId;

        public static void BuildMetadata(XPMetadataBuilder<Einstellungen> builder)
        {
        }

        public Einstellungen(Session session) : base(session) { }

        [Persistent("NextBuchungsId")]
        public double NextBuchungsId
        {
            get { return nextBuchungsId; }
            set { SetPropertyValue(nameof(NextBuchungsId), ref nextBuchungsId, value); }
        }

        protected override void Default()
        {
            base.Default();
        }

        /// <summary>
        /// Methode gibt die nächste NextId zurück und erhöht die Basis NextId um 1
        /// </summary>
        /// <returns></returns>
        public string GetNextBuchungsId()
        {
            // Hands out the counter value after it has been raised by one. For example, a stored
            // 100 becomes 101, and "101" is returned.
            double i = 0;

            // A separate unit of work on the same data layer commits the increment at once.
            // Another caller therefore sees the raised value without waiting for the commit of the
            // caller's session.
            using (var uow = new UnitOfWork(Session.DataLayer))
            {
                // Ich muss die NextBuchungsId UoW abhängig beziehen, um sie dann zu erhöhen
                // Die Daten müssen sofort in die DB geschrieben werden, ich darf nicht bis zum Commit warten
                // da dies einen Fehler produziert bei der Generierung der Ids

                Einstellungen einstellungen = uow.GetObjectByKey<Einstellungen>(Identity);
                i = einstellungen.NextBuchungsId + 1;
                einstellungen.NextBuchungsId = i;
                uow.CommitChanges();
            }
            // Reload pulls the committed value into this instance.
            Reload();


            return i.ToString().Trim();
        }

        public static Einstellungen GetEinstellungen(Session session)
        {
            Einstellungen e = null;

            // The query runs in a nested unit of work, and the object is then mapped back to the
            // caller's session. The returned instance therefore belongs to that session. The
            // method returns null when no record exists.
            using (var subUow = session.BeginNestedUnitOfWork())
            {
                Einstellungen cet = new XPQuery<Einstellungen>(subUow).FirstOrDefault();
                if (cet != null)
                {
                    e = subUow.GetParentObject<Einstellungen>(cet);
                }
            }

            return e;
        }
    }

    # endregion
}
