/*
 * Persistent preferences row that holds the case-number and record-number counters and the
 * AgentActive flag, and hands out the next six-digit number from each counter. Each GetNext method
 * loads this same row by UOID in its own UnitOfWork, advances the counter, commits, and then
 * reloads this instance. Case numbers skip any number ending in four zeros, and record numbers
 * skip any number already used by an invoice case. GetPreferences finds the row for a session.
 */
using DevExpress.Xpo;
using NLog;
using System;
using System.Linq;
using sytevel.Common.Extensions;
using sytevel.Core.bl.XPO.TZalravia.Attributes;

namespace sytevel.Core.bl.XPO.TZalravia.IC
{
    [MapInheritance(MapInheritanceType.ParentTable)]
    [DBObjectType(ClassID = "54")]
    public class Preferences : _Preferences
    {
        private static readonly Logger logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Each counter holds the last number handed out. A GetNext call advances its counter and
        /// returns the new value formatted to six digits.
        /// </summary>
        private Nullable<Int32> caseNoCounter;
        private Nullable<Int32> recordNoCounter;
        private Nullable<Boolean> isAgentActive;
        
        #region Constructors

        public Preferences(DevExpress.Xpo.Session session) : base(session) { }

        #endregion

        #region Properties

        [Persistent("CaseNoCounter")]
        public Nullable<Int32> CaseNoCounter
        {
            get { return this.caseNoCounter; }
            set { this.SetPropertyValue(nameof(CaseNoCounter), ref this.caseNoCounter, value); }
        }

        [Persistent("RecordNoCounter")]
        public Nullable<Int32> RecordNoCounter
        {
            get
            {
                return this.recordNoCounter;
            }
            set
            {
                this.SetPropertyValue(nameof(RecordNoCounter), ref this.recordNoCounter, value);
            }
        }

        [Persistent("AgentActive")]
        public Nullable<Boolean> IsAgentActive
        {
            get { return this.isAgentActive; }
            set { this.SetPropertyValue(nameof(IsAgentActive), ref this.isAgentActive, value); }
        }

        #endregion

        #region public Methods

        public String GetNextCaseNo()
        {
            String nextCaseNoAsString = "";

            // A separate UnitOfWork on the same data layer lets the counter be read, changed and
            // committed on its own, without committing other pending changes in this object's
            // session.
            using (var uow = new UnitOfWork(this.Session.DataLayer))
            {
                Preferences pPrefs = uow.GetObjectByKey<Preferences>(this.UOID);

                // Wraps from 999999 back to 1, so numbers stay at six digits.
                if (pPrefs.CaseNoCounter == 999999)
                {
                    pPrefs.CaseNoCounter = 1;
                }
                else
                {
                    pPrefs.CaseNoCounter++;
                }

                // Skips numbers whose last four digits are zero. For example, 9999 advances to
                // 10000, formatted as 010000, which ends in 0000 and so becomes 10001.
                while ((string.Format("{0:000000}", pPrefs.CaseNoCounter).Right(4) == "0000"))
                {
                    pPrefs.CaseNoCounter++;
                }

                uow.CommitChanges();
                // Taken from the committed object, as a reload can already hold another caller's
                // increment.
                nextCaseNoAsString = string.Format("{0:000000}", pPrefs.CaseNoCounter);
            }

            // Reloads this instance so it shows the counter just committed instead of its stale
            // copy.
            this.Reload();

            logger.Info("GetNextCaseNo() : '{0}', CaseNoCounter: '{1}'", UOID, CaseNoCounter);

            return nextCaseNoAsString;
        }

        public String GetNextRecordNo()
        {
            String recordNoAsString = string.Empty;

            using (var uow = new UnitOfWork(this.Session.DataLayer))
            {
                // Query over invoice cases in the same unit of work, used below to test whether a
                // record number is already taken.
                var query = uow.Query<_InvoiceCase>();
                Preferences pPrefs = uow.GetObjectByKey<Preferences>(this.UOID);

                if (pPrefs.RecordNoCounter == 999999)
                {
                    pPrefs.RecordNoCounter = 1;
                }
                else
                {
                    pPrefs.RecordNoCounter++;
                }

                recordNoAsString = string.Format("{0:000000}", pPrefs.RecordNoCounter);

                // Increments the counter until no invoice case has that RecordNo. For example,
                // counter 41 gives 000042, and if 000042 already exists it moves on to 000043.
                while (query.Where(ic => ic.RecordNo == recordNoAsString).Count() > 0)
                {
                    recordNoAsString = string.Format("{0:000000}", ++pPrefs.RecordNoCounter);

                    logger.Info("GetNextRecordNo() : '{0}', RecordNoCounter: '{1}', Duplicate increment Counter'", UOID, RecordNoCounter);
                }

                uow.CommitChanges();
            }

            // Reloads so this instance holds the committed counter, not a stale copy. The number
            // returned is the one committed above.
            this.Reload();

            logger.Info("GetNextRecordNo() : '{0}', RecordNoCounter: '{1}'", UOID, RecordNoCounter);

            return recordNoAsString;
        }

        /// <summary>
        /// Returns the first Preferences row in the session, or null when there is none.
        /// </summary>
        public static Preferences GetPreferences(DevExpress.Xpo.Session session)
        {
            return session.Query<Preferences>().FirstOrDefault();
        }

        #endregion
    }
}
