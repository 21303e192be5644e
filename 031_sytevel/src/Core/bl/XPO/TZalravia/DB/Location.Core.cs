/*
 * XPO location entity stored in its parent's table under class ID ZL0. It adds a connection
 * string, a user key, a cluster class symbol and a default flag. Its IStandort members map
 * Kurzbezeichnung onto UserKey and read staff, working hours and working days. Hours and days come
 * from the first Preferences row of the location's own database, opened as a unit of work by this
 * location's UOID. Staff are matched through active LocationMapping rows.
 */
using DevExpress.Xpo;
using sytevel.Common.Core.Daten;
using sytevel.Common.Extensions;
using sytevel.Common.SYREVAN.Daten.Stammdaten;
using sytevel.Core.bl.XPO.TZalravia.Attributes;
using System;
using System.Collections.Generic;
using System.Linq;

namespace sytevel.Core.bl.XPO.TZalravia.DB
{
    [MapInheritance(MapInheritanceType.ParentTable)]
    [DBObjectType(ClassID = "ZL0")]
    public class Location : _Location, IStandort
    {
        #region Konstruktoren

        public Location(Session session)
            : base(session)
        {
        }

        #endregion

        #region LOCATION_CONNECTIONSTRING

        private string connectionString;
        [Persistent("ConnectionString")]
        [Size(260)]
        public string ConnectionString
        {
            get
            {
                return connectionString;
            }
            set
            {
                SetPropertyValue("ConnectionString", ref connectionString, value);
            }
        }

        #endregion

        #region LOCATION_KEY/UserKey

        private string userKey;
        [Persistent("UserKey")]
        [Size(10)]
        public string UserKey
        {
            get
            {
                return userKey;
            }
            set
            {
                SetPropertyValue("UserKey", ref userKey, value);
            }
        }

        #endregion

        #region LOCATION_CLUSTERCLASSSYM

        private string clusterClassSym;
        [Persistent("ClusterClassSym")]
        [Size(128)]
        public string ClusterClassSym
        {
            get
            {
                return clusterClassSym;
            }
            set
            {
                SetPropertyValue("ClusterClassSym", ref clusterClassSym, value);
            }
        }

        #endregion

        #region LOCATION_ISDEFAULTLOCATION
        private bool? isDefaultLocation;
        /// <summary>
        /// Stored in the Default column; null and false both count as not default only where
        /// callers treat them that way.
        /// </summary>
        [Persistent("Default")]
        public bool? IsDefaultLocation
        {
            get
            {
                return isDefaultLocation;
            }
            set
            {
                SetPropertyValue("IsDefaultLocation", ref isDefaultLocation, value);
            }
        }
        #endregion

        #region IStandort
        /// <summary>
        /// Kurzbezeichnung has no storage of its own: reads and writes go to UserKey.
        /// </summary>
        string IStandort.Kurzbezeichnung
        {
            get
            {
                return UserKey;
            }
            set
            {
                UserKey = value;
            }
        }

        IEnumerable<IMitarbeiter> IStandort.Mitarbeiter
        {
            get
            {
                return Mitarbeiter;
            }
        }

        int IStandort.ArbeitszeitBeginn
        {
            get
            {
                return GetArbeitsBeginn();
            }
        }

        int IStandort.ArbeitszeitEnde
        {
            get
            {
                return GetArbeitsEnde();
            }
        }
        string IStandort.Arbeitstage
        {
            get
            {
                return GetArbeitstage();
            }
        }

        #endregion

        #region ISchedulerLocation

        [NonPersistent]
        public IQueryable<DI.Provider> Mitarbeiter
        {
            get
            {
                // The mapped source IDs are loaded into a local list first, so the provider query
                // below filters on an in-memory list. The filter keeps rows of this location with
                // the fixed source class ID shown and IsActive exactly true.
                var providerUOIDList = Session.Query<LocationMapping>().Where(lm => lm.Location == this && lm.SourceClassID == "1113" && lm.IsActive == true).Select(lm => lm.SourceID).ToList();
                // Returns a deferred query: only providers that are not inactive and whose UOID is
                // in the list are returned when it is enumerated.
                return Session.Query<DI.Provider>().Where(p => p.IsInactive == false && providerUOIDList.Contains(p.UOID));
            }
        }

        /// <summary>
        /// The hour is taken from OpenFrom and any minutes are dropped, so "08:30" gives 8. If
        /// there is no Preferences row or OpenFrom is empty, the result is 0.
        /// </summary>
        public int GetArbeitsBeginn()
        {
            int result = 0;
            using (var unitOfWork = GetDataLayer().GetLocationUnitOfWorkById(this.UOID))
            {
                var openFrom = unitOfWork.Query<Scheduler.Model.Preferences>().FirstOrDefault()?.OpenFrom;
                if (!string.IsNullOrEmpty(openFrom))
                {
                    result = int.Parse(openFrom.SubstringBefore(":", StringComparison.OrdinalIgnoreCase));
                }
            }

            return result;
        }

        public int GetArbeitsEnde()
        {
            int result = 0;
            using (var unitOfWork = GetDataLayer().GetLocationUnitOfWorkById(this.UOID))
            {
                var openTo = unitOfWork.Query<Scheduler.Model.Preferences>().FirstOrDefault()?.OpenThrough;
                if (!string.IsNullOrEmpty(openTo))
                {
                    // The closing hour is rounded up to the next full hour. For "17:30", 17 is
                    // taken, and because the minutes part "30" is not "00", the result is 18.
                    // "17:00" stays 17.
                    result = int.Parse(openTo.SubstringBefore(":", StringComparison.OrdinalIgnoreCase));
                    if (openTo.SubstringAfter(":", StringComparison.OrdinalIgnoreCase) != "00")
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
            using (var unitOfWork = GetDataLayer().GetLocationUnitOfWorkById(this.UOID))
            {
                // The result starts as string.Empty, but the null-conditional overwrites it with
                // null when no Preferences row exists.
                result = unitOfWork.Query<Scheduler.Model.Preferences>().FirstOrDefault()?.WorkDays;
            }

            return result;
        }

        #endregion

        #region ObjectServiceClient

        /// <summary>
        /// The private collection gives the association with LocationMapping.Location its
        /// collection side; GetCollection keys it by the property name.
        /// </summary>
        [Association]
        private XPCollection<LocationMapping> LocationMappingsCollection
        {
            get { return GetCollection<LocationMapping>(nameof(LocationMappingsCollection)); }
        }

        /// <summary>
        /// The same pattern is used for the associations with invoice cases and companies: they are
        /// linked to a location but are not exposed publicly here.
        /// </summary>
        [Association]
        private XPCollection<IC._InvoiceCase> _InvoiceCases
        {
            get { return GetCollection<IC._InvoiceCase>(nameof(_InvoiceCases)); }
        }

        [Association]
        private XPCollection<DI.Company> _Companies
        {
            get { return GetCollection<DI.Company>(nameof(_Companies)); }
        }

        #endregion
    }
}
