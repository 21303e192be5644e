/*
 * Holds patient settings under ClassID 1952, including the counter for the next register number.
 * GetPreferences finds the first stored preferences object through a nested unit of work.
 * GetNextRegisterNo advances the counter in a separate unit of work and then refreshes this
 * instance.
 */
using System;
using System.Linq;

using DevExpress.Xpo;

using NLog;

using sytevel.Core.bl.XPO.TZalravia.Attributes;

namespace sytevel.Core.bl.XPO.TZalravia.DI
{
    [MapInheritance(MapInheritanceType.ParentTable)]
    [DBObjectType(ClassID = "1952")]
    public class PatientPreferences : _Preferences
    {
        int? nextRegisterNo;

        private static readonly Logger logger = LogManager.GetCurrentClassLogger();

        public PatientPreferences(Session session)
            : base(session)
        {

        }

        [Persistent("NextRegisterNo")]
        public int? NextRegisterNo
        {
            get { return nextRegisterNo; }
            set { SetPropertyValue<int?>("NextRegisterNo", ref nextRegisterNo, value); }
        }

        public string GetNextRegisterNo()
        {
            string registerNo = string.Empty;
            
            // A separate UnitOfWork on the same data layer loads this row by UOID and commits the
            // increment independently of this object's session.
            using (UnitOfWork unitOfWork = new UnitOfWork(Session.DataLayer))
            {
                PatientPreferences preferences = unitOfWork.GetObjectByKey<PatientPreferences>(UOID);
                int? nextRegisterNo = preferences.NextRegisterNo;
                // A null counter stays null, and the returned text is then empty. Otherwise 41
                // becomes 42 and "42", the value after the increment, is returned.
                preferences.NextRegisterNo = ((nextRegisterNo != null) ? nextRegisterNo + 1 : null);

                unitOfWork.CommitChanges();
                // Taken from the committed object, as a reload can already hold another caller's
                // increment.
                registerNo = preferences.NextRegisterNo.ToString().Trim();
            }
            
            // Reload aligns this instance with the committed counter before it is logged.
            Reload();
            logger.Info("GetNextRegisterNo() : '{0}', NextRegisterNo: '{1}'", UOID, NextRegisterNo);

            return (registerNo);
        }

        public static PatientPreferences GetPreferences(Session session)
        {
            PatientPreferences preferences = null;

            using (NestedUnitOfWork nestedUnitOfWork = session.BeginNestedUnitOfWork())
            {
                XPQuery<PatientPreferences> query = new XPQuery<PatientPreferences>(nestedUnitOfWork);
                // The first row found is mapped back to the caller's session by GetParentObject;
                // null is returned when no row exists.
                PatientPreferences patientPreferences = query.FirstOrDefault();

                if (patientPreferences != null)
                {
                    preferences = nestedUnitOfWork.GetParentObject<PatientPreferences>(patientPreferences);
                }
            }

            return (preferences);
        }
    }
}
