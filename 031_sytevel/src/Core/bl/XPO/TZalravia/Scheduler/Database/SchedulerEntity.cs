/*
 * Non-persistent base for scheduler objects that need data about the current location. StandortID
 * and StandortKurzbezeichnung are read from the session's LocationDataLayer, which also supplies
 * the TZalravia unit of work. Standort is loaded through that unit of work by StandortID. Each
 * value is fetched on first read and then cached in a field. All of these members require the
 * session's data layer to be a LocationDataLayer.
 */
using sytevel.Common.Core.Xpo;
using sytevel.Common.Core.Xpo.Extensions;
using sytevel.Core.bl.XPO.TZalravia.DB;
using DevExpress.Xpo;

namespace sytevel.Core.bl.XPO.TZalravia.Scheduler.Database
{
    [NonPersistent]
    public class SchedulerEntity : sytevel.Common.Core.Xpo.DBEntity
    {
        private string standortID = null;
        private string standortKurzbezeichnung = null;
        private Location standort = null;
        private DevExpress.Xpo.UnitOfWork tpbclUnitOfWorK = null;

        public SchedulerEntity(Session session) : base(session) 
        {
            // Turns off XPO record locking for this session, so saves through it do not check for
            // concurrent changes.
            base.Session.LockingOption = LockingOption.None;
        }

        [NonPersistent]
        public string StandortID
        {
            get
            {
                // An empty value counts as unset, so an empty Identity is read again on every
                // access.
                if (string.IsNullOrEmpty(standortID))
                {
                    var dataLayer = base.Session.DataLayer as LocationDataLayer;
                    standortID = dataLayer.Identity;
                }
                return standortID;
            }
        }

        [NonPersistent]
        public string StandortKurzbezeichnung
        {
            get
            {
                if (string.IsNullOrEmpty(standortKurzbezeichnung))
                {
                    var dataLayer = base.Session.DataLayer as LocationDataLayer;
                    standortKurzbezeichnung = dataLayer.UserKey;
                }
                return standortKurzbezeichnung;
            }
        }

        [NonPersistent]
        public Location Standort
        {
            get
            {
                // Loads through TZalraviaUnitOfWork rather than this entity's session, so the
                // Location belongs to that unit of work.
                if (standort == null)
                {
                    standort = this.TZalraviaUnitOfWork.GetEntityByKey<Location>(StandortID);
                }
                return standort;
            }
        }

        [NonPersistent]
        public DevExpress.Xpo.UnitOfWork TZalraviaUnitOfWork
        {
            get
            {
                if (tpbclUnitOfWorK == null)
                {
                    var dataLayer = base.Session.DataLayer as LocationDataLayer;
                    tpbclUnitOfWorK = dataLayer.GetTZalraviaUnitOfWork();
                }
                return tpbclUnitOfWorK;
            }
        }

        protected override void OnSessionDisposed()
        {
            base.OnSessionDisposed();
        }
    }
}
