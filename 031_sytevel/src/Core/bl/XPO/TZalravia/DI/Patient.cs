using System;
using System.Linq;
using System.Drawing;
using System.Linq.Expressions;

using DevExpress.Xpo;
using DevExpress.Data.Filtering;

using NLog;

using sytevel.Common.Core.Xpo;
using sytevel.Common.Core.Xpo.Converters;
using sytevel.Core.bl.XPO.TZalravia.Attributes;
using sytevel.Core.bl.XPO.TZalravia.IC;
using sytevel.Core.bl.XPO.TZalravia.DI.Enumerations;
using sytevel.Core.bl.XPO.TZalravia.IN;
using sytevel.Core.bl.XPO.TZalravia.CR;
using System.Data.SqlTypes;

namespace sytevel.Core.bl.XPO.TZalravia.DI
{
    /// <summary>
    /// Patient lookup over active patients; the initial empty Identity filter shows nothing until
    /// any filter update clears it.
    /// </summary>
    [NonPersistent]
    public class PatientContext : FilteredEntityContext<Patient>
    {
        public PatientContext(Session session)
            : base(session)
        {
            Query = (from p in new XPQuery<Patient>(Session)
                     where p.IsInactive == false
                     select p);

            AllowNew = false;
            ContextType = typeof(Patient);
            FilterCriteria = CriteriaOperator.Parse("Identity = ?", string.Empty);
        }

        protected override void OnUpdateFilter()
        {
            FilterCriteria = null;
        }
    }

    /// <summary>
    /// Links a patient to a file with check-in and check-out times.
    /// </summary>
    [Persistent("PatientFileLink")]
    public class PatientFileLink : DBEntity
    {
        string fileID;
        DateTime? checkInDate;
        DateTime? checkOutDate;
        bool? isActive;
        Patient patient;
        
        public PatientFileLink(Session session)
            : base(session)
        {

        }

        [Persistent("FileID"), Size(10)]
        public string FileID
        {
            get { return fileID; }
            set { SetPropertyValue<string>("FileID", ref fileID, value); }
        }

        [Persistent("CheckInDate")]
        public DateTime? CheckInDate
        {
            get { return checkInDate; }
            set { SetPropertyValue<DateTime?>("CheckInDate", ref checkInDate, value); }
        }

        [Persistent("CheckOutDate")]
        public DateTime? CheckOutDate
        {
            get { return checkOutDate; }
            set { SetPropertyValue<DateTime?>("CheckOutDate", ref checkOutDate, value); }
        }

        [Persistent("IsActive")]
        public bool? IsActive
        {
            get { return isActive; }
            set { SetPropertyValue<bool?>("IsActive", ref isActive, value); }
        }

        [Association]
        public Patient Patient
        {
            get { return patient; }
            set { SetPropertyValue<Patient>("Patient", ref patient, value); }
        }

        protected override void Default()
        {
            try
            {
                base.Default();

                // A new link is active by default.
                IsActive = true;
            }
            catch (Exception)
            {
                throw;
            }
        }

        protected override void OnLoaded()
        {
            try
            {
                base.OnLoaded();

                // Once loaded from the database, FileID can no longer be edited; new links can
                // still set it.
                SetPropertyReadOnly("FileID", true);
            }
            catch (Exception)
            {
                throw;
            }
        }
    }
}
