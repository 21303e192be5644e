/*
 * Maps a row of table BEHINFO for one provider, identified by the three-character provider key: a
 * day, a weekday, a from time, a through time and an info text. All values are kept as short
 * strings, and nothing here parses or validates them. Provider.OnUserKeyChanged rewrites the
 * BEHANDLER column when a provider's key changes, and Default adds nothing to the base defaults.
 */
using DevExpress.Xpo;
using sytevel.Core.bl.XPO.TZalravia.Scheduler.Database;
using System;

namespace sytevel.Core.bl.XPO.TZalravia.Scheduler.Model
{
    [Persistent("BEHINFO")]
    public class ProviderInfo : SchedulerEntity
    {
        /// <summary>
        /// Konstruktor für ProviderInfo
        /// </summary>
        /// <param name="session"></param>
        public ProviderInfo(Session session)
            : base(session)
        {
        }

        #region Persistent Properties

        string providerUserKey;

        /// <summary>
        /// Matched exactly by the rename UPDATE in Provider.OnUserKeyChanged, which sets it to the
        /// new key.
        /// </summary>
        [Persistent("BEHANDLER")]
        [Size(3)]
        public string ProviderUserKey
        {
            get { return providerUserKey; }
            set { SetPropertyValue<string>("ProviderUserKey", ref providerUserKey, value); }
        }

        string day;

        /// <summary>
        /// Two-character day value stored as text.
        /// </summary>
        [Persistent("TAG")]
        [Size(2)]
        public string Day
        {
            get { return day; }
            set { SetPropertyValue<string>("Day", ref day, value); }
        }

        string dayOfWeek;

        /// <summary>
        /// One-character weekday value stored as text.
        /// </summary>
        [Persistent("WTAG")]
        [Size(1)]
        public string DayOfWeek
        {
            get { return dayOfWeek; }
            set { SetPropertyValue<string>("DayOfWeek", ref dayOfWeek, value); }
        }

        string fromTime;

        /// <summary>
        /// From and through times are five-character strings; no order between them is checked
        /// here.
        /// </summary>
        [Persistent("ZEIT_VON")]
        [Size(5)]
        public string FromTime
        {
            get { return fromTime; }
            set { SetPropertyValue<string>("FromTime", ref fromTime, value); }
        }

        string throughTime;

        [Persistent("ZEIT_BIS")]
        [Size(5)]
        public string ThroughTime
        {
            get { return throughTime; }
            set { SetPropertyValue<string>("ThroughTime", ref throughTime, value); }
        }

        string info;

        [Persistent("INFO")]
        [Size(30)]
        public string Info
        {
            get { return info; }
            set { SetPropertyValue<string>("Info", ref info, value); }
        }

        #endregion Persistent Properties

        #region Override

        protected override void Default()
        {
            try
            {
                base.Default();
            }
            catch (Exception)
            {
                throw;
            }
        }
        #endregion Override
    }
}
