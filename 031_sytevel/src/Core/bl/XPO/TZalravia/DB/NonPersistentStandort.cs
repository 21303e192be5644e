/*
 * A non-persistent IStandort whose location lookups are keyed by Kurzbezeichnung, not by a stored
 * UOID. Staff, working hours and working days each open a unit of work on the location database
 * for that key and read Provider or Preferences rows. The Identity property hides the base one and
 * is filled with a fixed value at construction when empty. The file also declares DBEntityContext,
 * an abstract EntityContext restricted to DBEntity types.
 */
using DevExpress.Xpo;
using sytevel.Common.Core.Xpo;
using sytevel.Common.Core.Xpo.Extensions;
using sytevel.Common.Extensions;
using sytevel.Common.SYREVAN.Daten.Stammdaten;
using sytevel.Core.bl.XPO.TZalravia.Database;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

namespace sytevel.Core.bl.XPO.TZalravia.DB
{
    [NonPersistent]
    public class NonPersistentStandort : NonPersistentBaseEntity, IStandort, sytevel.Common.Core.Daten.IEntity
    {
        #region Konstruktoren

        public NonPersistentStandort(Session session)
            : base(session)
        {
        }

        #endregion

        #region IEntity

        string sytevel.Common.Core.Daten.IEntity.ID => Identity;

        #endregion

        #region Identity

        /// <summary>
        /// This new Identity hides the base property and is the XPO key. It has a private setter,
        /// so outside code cannot reassign it.
        /// </summary>
        private string identity;
        [XmlIgnore]
        [Persistent("Identity")]
        [Size(32)]
        [Key]
        public new string Identity
        {
            get
            {
                return identity;
            }
            private set
            {
                SetPropertyValue(nameof(Identity), ref identity, value);
            }
        }

        /// <summary>
        /// Returns the hiding Identity, not the base one, so the IEntity ID and GetIdentity agree.
        /// </summary>
        public override string GetIdentity()
        {
            return Identity;
        }

        #endregion

        #region AfterConstruction

        public override void AfterConstruction()
        {
            // Identity setzen, bevor Session.Save() überhaupt aufgerufen wird!
            if (string.IsNullOrEmpty(identity))
            {
                // The value is written to the field directly, not through SetPropertyValue, so no
                // change notification fires. This happens before base.AfterConstruction runs.
                identity = "XMIG";
            }
            
            base.AfterConstruction();
        }

        #endregion

        #region Kurzbezeichnung

        private string kurzbezeichnung;
        /// <summary>
        /// Not stored, so it must be set again on every new instance before any location lookup is
        /// made.
        /// </summary>
        [NonPersistent]
        public string Kurzbezeichnung
        {
            get
            {
                return kurzbezeichnung;
            }
            set
            {
                SetPropertyValue(nameof(Kurzbezeichnung), ref kurzbezeichnung, value);
            }
        }

        #endregion

        #region ISchedulerLocation

        [NonPersistent]
        public IEnumerable<DI.Provider> Mitarbeiter
        {
            get
            {
                var providerUOIDList = new List<string>();
                // Staff are taken from the location database by Kurzbezeichnung and limited to providers
                // with UseDienstplan set, then matched against active providers of this session.
                using (var unitOfWork = this.GetDataLayer<TZalraviaDataLayer>().GetLocationUnitOfWorkById(Kurzbezeichnung))
                {
                    // ToList runs inside the using block, so the IDs are read before the unit of
                    // work is disposed.
                    providerUOIDList = unitOfWork.Query<Scheduler.Model.Provider>().Where(m => m.QualifikationInfo.UseDienstplan == true).Select(m => m.UOID).ToList();
                }
                // The provider query is deferred, like the one in Location, and runs against this
                // object's own session.
                return Session.Query<DI.Provider>().Where(p => p.IsInactive == false && providerUOIDList.Contains(p.UOID));
            }
        }

        public int GetArbeitsBeginn()
        {
            int result = 0;
            // Like Mitarbeiter, the hours and working days look up the location by
            // Kurzbezeichnung, so that value must be set first.
            using (var unitOfWork = this.GetDataLayer<TZalraviaDataLayer>().GetLocationUnitOfWorkById(Kurzbezeichnung))
            {
                var openFrom = unitOfWork.Query<Scheduler.Model.Preferences>().FirstOrDefault()?.OpenFrom;
                if (!string.IsNullOrEmpty(openFrom))
                {
                    result = int.Parse(openFrom.SubstringBefore(":", System.StringComparison.OrdinalIgnoreCase));
                }
            }

            return result;
        }

        public int GetArbeitsEnde()
        {
            int result = 0;
            using (var unitOfWork = this.GetDataLayer<TZalraviaDataLayer>().GetLocationUnitOfWorkById(Kurzbezeichnung))
            {
                var openTo = unitOfWork.Query<Scheduler.Model.Preferences>().FirstOrDefault()?.OpenThrough;
                if (!string.IsNullOrEmpty(openTo))
                {
                    // Uses the same hour rounding as Location: "18:15" gives 19, and "18:00" gives
                    // 18.
                    result = int.Parse(openTo.SubstringBefore(":", System.StringComparison.OrdinalIgnoreCase));
                    if (openTo.SubstringAfter(":", System.StringComparison.OrdinalIgnoreCase) != "00")
                    {
                        result += 1;
                    }
                }
            }

            return result;
        }

        public string GetArbeitstage()
        {
            string result = string.Empty;
            using (var unitOfWork = this.GetDataLayer<TZalraviaDataLayer>().GetLocationUnitOfWorkById(Kurzbezeichnung))
            {
                // Returns null, not the initial empty string, when no Preferences row exists.
                result = unitOfWork.Query<Scheduler.Model.Preferences>().FirstOrDefault()?.WorkDays;
            }

            return result;
        }

        #endregion

        #region IStandort

        string IStandort.Kurzbezeichnung
        {
            get
            {
                return Kurzbezeichnung;
            }
            set
            {
                Kurzbezeichnung = value;
            }
        }

        IEnumerable<IMitarbeiter> IStandort.Mitarbeiter => Mitarbeiter;

        int IStandort.ArbeitszeitBeginn => GetArbeitsBeginn();

        int IStandort.ArbeitszeitEnde => GetArbeitsEnde();

        string IStandort.Arbeitstage => GetArbeitstage();

        #endregion
    }

    /// <summary>
    /// Abstract generic context that adds nothing to EntityContext except limiting TEntity to
    /// DBEntity subclasses.
    /// </summary>
    [NonPersistent]
    public abstract class DBEntityContext<TEntity> : EntityContext<TEntity>
        where TEntity : DBEntity
    {
        #region Konstruktoren

        public DBEntityContext(Session session)
            : base(session)
        {
        }

        #endregion
    }
}
