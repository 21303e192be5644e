/*
 * Maps a row of table BEHJAHR that holds only the three-character provider key.
 * Provider.OnUserKeyChanged rewrites that BEHANDLER column when a provider's key changes, and
 * Default adds nothing to the base defaults.
 */
using DevExpress.Xpo;
using sytevel.Core.bl.XPO.TZalravia.Scheduler.Database;
using System;

namespace sytevel.Core.bl.XPO.TZalravia.Scheduler.Model
{
    [Persistent("BEHJAHR")]
    public class ProviderAnnualPlan : SchedulerEntity
    {
        /// <summary>
        /// Konstruktor für ProviderAnnualPlan
        /// </summary>
        /// <param name="session"></param>
        public ProviderAnnualPlan(Session session)
            : base(session)
        {
        }

        #region Persistent Properties

        string providerUserKey;

        /// <summary>
        /// Must equal a Provider.UserKey exactly to be rewritten by the rename update.
        /// </summary>
        [Persistent("BEHANDLER")]
        [Size(3)]
        public string ProviderUserKey
        {
            get { return providerUserKey; }
            set { SetPropertyValue<string>("ProviderUserKey", ref providerUserKey, value); }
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
