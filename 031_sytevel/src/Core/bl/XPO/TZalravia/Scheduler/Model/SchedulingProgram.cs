/*
 * Maps table PLANPROG to an XPO object that pairs a plan code with a service key and an assignment
 * type. Each property is one string column, and changes are tracked through SetPropertyValue.
 */
using DevExpress.Xpo;
using sytevel.Core.bl.XPO.TZalravia.Scheduler.Database;

namespace sytevel.Core.bl.XPO.TZalravia.Scheduler.Model
{
    /// <summary>
    /// This attribute supplies the table name; the class name plays no part in the mapping.
    /// </summary>
    [Persistent("PLANPROG")]
    public class SchedulingProgram : SchedulerEntity
    {
        private string planCode;
        private string serviceUserKey;
        private string qualification;


        /// <summary>
        /// XPO creates and loads instances through this session constructor.
        /// </summary>
        public SchedulingProgram(Session session) : base(session)
        {
        }


        /// <summary>
        ///     PlanCode
        /// </summary>
        [Persistent("PLAN_CODE")]
        [Size(12)]
        public string PlanCode { get { return planCode; } set { SetPropertyValue("PlanCode", ref planCode, value); } }


        /// <summary>
        ///     Leistung
        /// </summary>
        [Persistent("LEISTUNG")]
        [Size(5)]
        public string ServiceUserKey { get { return serviceUserKey; } set { SetPropertyValue("ServiceUserKey", ref serviceUserKey, value); } }


        /// <summary>
        ///     Einsatztyp
        /// </summary>
        [Persistent("TYPE")]
        [Size(5)]
        public string Qualification { get { return qualification; } set { SetPropertyValue("Qualification", ref qualification, value); } }
    }
}
