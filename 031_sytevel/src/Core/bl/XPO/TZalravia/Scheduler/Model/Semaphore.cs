/*
 * Maps table TPXSMPHR to an XPO object, pairing an object code of up to 12 characters with a
 * semaphore entry of up to 65.
 */
using DevExpress.Xpo;
using sytevel.Core.bl.XPO.TZalravia.Scheduler.Database;

namespace sytevel.Core.bl.XPO.TZalravia.Scheduler.Model
{
    [Persistent("TPXSMPHR")]
    public class Semaphore : SchedulerEntity
    {
        private string objectCode;
        private string semaphoreEntry;


        /// <summary>
        /// XPO creates and loads instances through this session constructor.
        /// </summary>
        public Semaphore(Session session) : base(session)
        {
        }


        /// <summary>
        ///     Code des zu bearbeitenden Objekts.
        /// </summary>
        [Persistent("OBJ_CODE")]
        [Size(12)]
        public string ObjectCode { get { return objectCode; } set { SetPropertyValue("ObjectCode", ref objectCode, value); } }


        /// <summary>
        ///     Eintrag des Semaphors.
        /// </summary>
        [Persistent("SEMAPHORE")]
        [Size(65)]
        public string SemaphoreEntry { get { return semaphoreEntry; } set { SetPropertyValue("SemaphoreEntry", ref semaphoreEntry, value); } }


        /// <summary>
        /// Adds nothing to the base defaults; throw; passes any exception on with its original
        /// stack trace.
        /// </summary>
        protected override void Default()
        {
            try
            {
                base.Default();
            }
            catch (System.Exception)
            {
                throw;
            }
        }
    }
}
