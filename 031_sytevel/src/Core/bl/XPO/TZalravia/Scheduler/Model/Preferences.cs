/*
 * Maps one settings row of table SONSTIGE: practice name and address, phone and fax, opening-time
 * strings, a default slot interval and length, workdays, three appointment slip notes, a mail
 * sender, subject and message, and two numeric counters. GetNextPatientCode and
 * GetNextPlanningCode each advance one counter in a separate UnitOfWork on this session's data
 * layer and commit it. They then reload this instance so its counters match the stored values.
 * Default seeds both counters with zero for a new record.
 */
using DevExpress.Xpo;
using sytevel.Core.bl.XPO.TZalravia.Scheduler.Database;
using System;

namespace sytevel.Core.bl.XPO.TZalravia.Scheduler.Model
{
    [Persistent("SONSTIGE")]
    public class Preferences : SchedulerEntity
    {
        /// <summary>
        /// Konstruktor für Preferences
        /// </summary>
        /// <param name="session"></param>
        public Preferences(Session session)
            : base(session)
        {
        }

        #region Persistent properties

        /// <summary>
        /// Held as double? and formatted as twelve zero-padded digits by the code generators below;
        /// null means no counter value is stored.
        /// </summary>
        private double? patientCounter;

        [Persistent("PAT_COUNT")]
        public double? PatientCounter
        {
            get { return patientCounter; }
            set { SetPropertyValue("PatientCounter", ref patientCounter, value); }
        }

        private double? planningCounter;

        [Persistent("PLAN_COUNT")]
        public double? PlanningCounter
        {
            get { return planningCounter; }
            set { SetPropertyValue("PlanningCounter", ref planningCounter, value); }
        }

        private string name1;

        [Persistent("NAME_1")]
        [Size(35)]
        public string Name1
        {
            get { return name1; }
            set { SetPropertyValue("Name1", ref name1, value); }
        }

        private string name2;

        [Persistent("NAME_2")]
        [Size(35)]
        public string Name2
        {
            get { return name2; }
            set { SetPropertyValue("Name2", ref name2, value); }
        }

        private string street;

        [Persistent("NAME_3")]
        [Size(35)]
        public string Street
        {
            get { return street; }
            set { SetPropertyValue("Street", ref street, value); }
        }

        private string zip;

        [Persistent("BPLZ")]
        [Size(5)]
        public string Zip
        {
            get { return zip; }
            set { SetPropertyValue("Zip", ref zip, value); }
        }

        private string city;

        [Persistent("ORT")]
        [Size(29)]
        public string City
        {
            get { return city; }
            set { SetPropertyValue("City", ref city, value); }
        }

        private string telephone;

        [Persistent("NAME_5")]
        [Size(35)]
        public string Telephone
        {
            get { return telephone; }
            set { SetPropertyValue("Telephone", ref telephone, value); }
        }

        private string telefax;

        [Persistent("NAME_6")]
        [Size(35)]
        public string Telefax
        {
            get { return telefax; }
            set { SetPropertyValue("Telefax", ref telefax, value); }
        }

        private string openFrom;

        [Persistent("REGEL_VON")]
        [Size(5)]
        public string OpenFrom
        {
            get { return openFrom; }
            set { SetPropertyValue("OpenFrom", ref openFrom, value); }
        }

        private string openThrough;

        [Persistent("REGEL_BIS")]
        [Size(5)]
        public string OpenThrough
        {
            get { return openThrough; }
            set { SetPropertyValue("OpenThrough", ref openThrough, value); }
        }

        /// <summary>
        /// Stored as text of up to 17 characters; Standardtakt below is its integer reading.
        /// </summary>
        private string defaultInterval;

        [Persistent("REGEL_TAKT")]
        [Size(17)]
        public string DefaultInterval
        {
            get { return defaultInterval; }
            set { SetPropertyValue("DefaultInterval", ref defaultInterval, value); }
        }

        [NonPersistent]
        public int? Standardtakt
        {
            get
            {
                // Returns 0 for a null or empty DefaultInterval, otherwise int.Parse of the text,
                // e.g. "15" gives 15. Text that is not an integer makes int.Parse throw
                // FormatException, and the result is never null despite the int? type.
                return string.IsNullOrEmpty(DefaultInterval) ? 0 : int.Parse(DefaultInterval);
            }
        }

        private int? defaultLength;

        [Persistent("REGEL_LEN")]
        public int? DefaultLength
        {
            get { return defaultLength; }
            set { SetPropertyValue("DefaultLength", ref defaultLength, value); }
        }

        private string workDays;

        [Persistent("WORKDAYS")]
        [Size(20)]
        public string WorkDays
        {
            get { return workDays; }
            set { SetPropertyValue("WorkDays", ref workDays, value); }
        }

        private string appointmentSlipNote1;

        [Persistent("TZETTEL1")]
        [Size(115)]
        public string AppointmentSlipNote1
        {
            get { return appointmentSlipNote1; }
            set { SetPropertyValue("AppointmentSlipNote1", ref appointmentSlipNote1, value); }
        }

        private string appointmentSlipNote2;

        [Persistent("TZETTEL2")]
        [Size(115)]
        public string AppointmentSlipNote2
        {
            get { return appointmentSlipNote2; }
            set { SetPropertyValue("AppointmentSlipNote2", ref appointmentSlipNote2, value); }
        }

        private string appointmentSlipNote3;

        [Persistent("TZETTEL3")]
        [Size(115)]
        public string AppointmentSlipNote3
        {
            get { return appointmentSlipNote3; }
            set { SetPropertyValue("AppointmentSlipNote3", ref appointmentSlipNote3, value); }
        }

        private string _absender;
        [Persistent("Absender")]
        [Size(255)]
        public string Absender
        {
            get { return _absender; }
            set { SetPropertyValue<string>("Absender", ref _absender, value); }
        }

        private string _betreff;
        [Persistent("Betreff")]
        [Size(255)]
        public string Betreff
        {
            get { return _betreff; }
            set { SetPropertyValue<string>("Betreff", ref _betreff, value); }
        }

        private string _nachricht;
        [Persistent("Nachricht")]
        [Size(SizeAttribute.Unlimited)]
        public string Nachricht
        {
            get { return _nachricht; }
            set { SetPropertyValue<string>("Nachricht", ref _nachricht, value); }
        }

        #endregion Persistent properties

        #region Override
        protected override void Default()
        {
            try
            {
                base.Default();
                // Both counters start at zero, so on a new record the first GetNextPatientCode or
                // GetNextPlanningCode call returns 000000000001.
                PatientCounter = 0;
                PlanningCounter = 0;
            }
            catch (Exception)
            {
                throw;
            }
        }
        #endregion Override

        #region Public methods

        /// <summary>
        /// Holt nächste PatientenNr
        /// </summary>
        /// <returns></returns>
        public string GetNextPatientCode()
        {
            // Returns the counter value after the increment, not before: with a stored 41 the
            // result is 000000000042. At 999999999999 the counter wraps to 0 and 000000000000 is
            // returned.
            string patientCode = string.Empty;
            try
            {
                // A separate UnitOfWork on the same data layer commits only the counter change,
                // apart from any pending edits in this object's own session.
                using (var unit = new UnitOfWork(this.Session.DataLayer))
                {
                    // Loads the stored row by Identity, so the increment starts from the database
                    // value rather than from this instance's possibly older copy.
                    var preferences = unit.GetObjectByKey<Preferences>(base.Identity);
                    // This first formatting serves only the wrap check below. A null counter
                    // formats as an empty string, so it neither wraps nor changes, because null +=
                    // 1 stays null, and the method then returns an empty string.
                    patientCode = $"{preferences.PatientCounter:000000000000}";
                    if (patientCode.Equals("999999999999"))
                    {
                        preferences.PatientCounter = 0;
                    }
                    else
                    {
                        preferences.PatientCounter += 1;
                    }
                    unit.CommitChanges();
                    // The returned code is built from the committed counter, as a reload can
                    // already hold another caller's increment.
                    patientCode = $"{preferences.PatientCounter:000000000000}";
                }
                // Without this reload, this instance would keep the counter it held before the
                // call, since the change was made on another object in another unit of work.
                base.Reload();
            }
            catch (Exception)
            {

                throw;
            }
            return patientCode;
        }

        /// <summary>
        /// Holt nächste TerminNr
        /// </summary>
        /// <returns></returns>
        public string GetNextPlanningCode()
        {
            // Works like GetNextPatientCode on PlanningCounter: stored 7 yields 000000000008, and
            // stored 999999999999 wraps to 0 and yields 000000000000.
            string planningCode = string.Empty;
            try
            {
                using (var unit = new UnitOfWork(this.Session.DataLayer))
                {
                    var preferences = unit.GetObjectByKey<Preferences>(base.Identity);
                    // Formatted here only to test for the twelve-nines limit; the returned code is
                    // formatted again after the commit.
                    planningCode = $"{preferences.PlanningCounter:000000000000}";
                    if (planningCode.Equals("999999999999"))
                    {
                        preferences.PlanningCounter = 0;
                    }
                    else
                    {
                        preferences.PlanningCounter += 1;
                    }
                    // If the commit fails, the exception propagates, so neither the reload nor the
                    // return is reached.
                    unit.CommitChanges();
                    planningCode = $"{preferences.PlanningCounter:000000000000}";
                }
                // Reloads this instance so PlanningCounter matches the committed value.
                base.Reload();
            }
            catch (Exception)
            {

                throw;
            }
            return planningCode;
        }

        #endregion Public methods

    }
}
