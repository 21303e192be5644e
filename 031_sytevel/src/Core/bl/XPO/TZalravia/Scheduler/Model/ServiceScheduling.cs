/*
 * Maps the LSTGPLAN table, where each row is a scheduling rule tied to a service by key and by
 * LPOSUOID. Default fills a new rule from the location's Preferences row, read through a nested
 * unit of work, and requires the session to run on a LocationDataLayer. Service.OnDeleting removes
 * these rows by ServiceUOID, and the key rename in Service rewrites their LEISTUNG column.
 */
using System;
using System.Linq;
using DevExpress.Xpo;
using sytevel.Common.Core;
using sytevel.Common.Core.Xpo.Converters;
using sytevel.Common.Extensions;
using sytevel.Core.bl.XPO.TZalravia.Scheduler.Database;
using sytevel.Core.bl.XPO.TZalravia.Scheduler.Model.Enumerations;

namespace sytevel.Core.bl.XPO.TZalravia.Scheduler.Model
{
    [Persistent("LSTGPLAN")]
    public class ServiceScheduling : SchedulerEntity
    {
        private string serviceUserKey;
        private SchedulingLogic schedulingLogic;
        private int? interval;
        private int? length;
        private string serviceUOID;

        public ServiceScheduling(Session session)
            : base(session)
        {
        }

        #region Persistent properties

        [Persistent("LEISTUNG"), Size(5)]
        public string ServiceUserKey
        {
            get { return serviceUserKey; }
            set { SetPropertyValue(nameof(ServiceUserKey), ref serviceUserKey, value); }
        }

        /// <summary>
        /// Stored through EnumStringValueConverter in a 15-character column.
        /// </summary>
        [Persistent("PLAN_LOG"), ValueConverter(typeof(EnumStringValueConverter<SchedulingLogic>)), Size(15)]
        public SchedulingLogic SchedulingLogic
        {
            get { return schedulingLogic; }
            set { SetPropertyValue(nameof(SchedulingLogic), ref schedulingLogic, value); }
        }

        [Persistent("TAKT_LEN")]
        public int? Interval
        {
            get { return interval; }
            set { SetPropertyValue(nameof(Interval), ref interval, value); }
        }

        [Persistent("DAUER")]
        public int? Length
        {
            get { return length; }
            set { SetPropertyValue(nameof(Length), ref length, value); }
        }

        [Persistent("LPOSUOID"), Size(12)]
        public string ServiceUOID
        {
            get { return serviceUOID; }
            set { SetPropertyValue(nameof(ServiceUOID), ref serviceUOID, value); }
        }

        #endregion Persistent properties

        #region Overrides

        protected override void Default()
        {
            try
            {
                base.Default();

                // Setze defaults
                SchedulingLogic = SchedulingLogic.Single;

                using (NestedUnitOfWork uow = Session.BeginNestedUnitOfWork())
                {
                    // Only the first Preferences row is read. The query runs before the data-layer
                    // check, and the layer is used only for the Identity in the error message.
                    Preferences location = new XPQuery<Preferences>(uow).FirstOrDefault();

                    // The check compares exact types, so a class derived from LocationDataLayer is
                    // rejected too.
                    if (Session.DataLayer.GetType() != typeof(LocationDataLayer))
                        throw new InvalidOperationException(string.Format("Der Datenbanklayer vom Typ '{0} 'ist ungültig.", Session.DataLayer.GetType()));

                    LocationDataLayer dataLayer = Session.DataLayer as LocationDataLayer;

                    if (location == null)
                        throw new InvalidOperationException(string.Format("Die Grundeinstellungen für den Standort '{0}' wurden nicht gefunden.", dataLayer.Identity));

                    if (location != null)
                        if (string.IsNullOrEmpty(location.DefaultInterval) == false && location.DefaultInterval.IsNumeric() == true)
                        {
                            Interval = int.Parse(location.DefaultInterval);
                            Length = location.DefaultLength;
                        }
                }
            }
            catch (Exception)
            {
                throw;
            }
        }

        #endregion Overrides
    }
}
