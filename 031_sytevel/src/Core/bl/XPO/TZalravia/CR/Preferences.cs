/*
 * Preferences is a persisted settings record holding several nullable flags and two running
 * counters, one for closing numbers and one for receipt numbers. Each counter is advanced and
 * committed in its own UnitOfWork opened on the data layer, after which the calling instance is
 * reloaded so it shows the stored value. GetPreferences finds a stored record and returns it as an
 * object of the caller's session, or null when none exists.
 */
using System.Linq;
using DevExpress.Xpo;
using DevExpress.Data.Filtering;
using sytevel.Core.bl.XPO.TZalravia.CR;
using sytevel.Core.bl.XPO.TZalravia.Attributes;
using NLog;

namespace sytevel.Core.bl.XPO.TZalravia.CR
{
    [MapInheritance(MapInheritanceType.OwnTable)]
    [DBObjectType(ClassID = "35")]
    public class Preferences : _Preferences
    {
        private static readonly Logger logger = LogManager.GetCurrentClassLogger();

        public Preferences(Session session) : base(session) { }

        #region persistent properties

        /// <summary>
        /// Every persistent property is nullable and maps to a column named in its Persistent
        /// attribute, which can differ from the property name; setters go through SetPropertyValue
        /// so XPO tracks the change.
        /// </summary>
        private bool? isBoxForced;
        [Persistent("ForceBox")]
        public bool? IsBoxForced
        {
            get { return isBoxForced; }
            set { SetPropertyValue("IsBoxForced", ref isBoxForced, value); }
        }

        private bool? isReceiptForced;
        [Persistent("ForceReceipt")]
        public bool? IsReceiptForced
        {
            get { return isReceiptForced; }
            set { SetPropertyValue("IsReceiptForced", ref isReceiptForced, value); }
        }

        private bool? isOpenClosureBeforeBookingForced;
        [Persistent("ForceOpenClosureBeforeBooking")]
        public bool? IsOpenClosureBeforeBookingForced
        {
            get { return isOpenClosureBeforeBookingForced; }
            set { SetPropertyValue("IsOpenClosureBeforeBookingForced", ref isOpenClosureBeforeBookingForced, value); }
        }

        private int? nextClosingNo;
        [Persistent("NextClosingNo")]
        public int? NextClosingNo
        {
            get { return nextClosingNo; }
            set { SetPropertyValue("NextClosingNo", ref nextClosingNo, value); }
        }

        private int? nextReceiptNo;
        [Persistent("NextReceiptNo")]
        public int? NextReceiptNo
        {
            get { return nextReceiptNo; }
            set { SetPropertyValue("NextReceiptNo", ref nextReceiptNo, value); }
        }

        private bool? isUserRequired;
        [Persistent("UserRequired")]
        public bool? IsUserRequired
        {
            get { return isUserRequired; }
            set { SetPropertyValue("IsUserRequired", ref isUserRequired, value); }
        }

        private bool? isDefiniteCompanyReceiptRequired;
        [Persistent("DefiniteCompanyReceiptRequired")]
        public bool? IsDefiniteCompanyReceiptRequired
        {
            get { return isDefiniteCompanyReceiptRequired; }
            set { SetPropertyValue("IsDefiniteCompanyReceiptRequired", ref isDefiniteCompanyReceiptRequired, value); }
        }

        #endregion persistent properties


        protected override void Default()
        {
            base.Default();

            // With both counters starting at 0, the first call to GetNextClosingNo or
            // GetNextReceiptNo returns 1.
            NextClosingNo = 0;
            NextReceiptNo = 0;
        }

        public int GetNextClosingNo()
        {
            Preferences preferences;

            // A separate UnitOfWork on the same data layer commits the increment on its own,
            // without committing other pending changes in this object's session.
            using (UnitOfWork unitOfWork = new UnitOfWork(this.Session.DataLayer))
            {
                // Loads the record from the data store by key, so the increment starts from the
                // stored counter rather than the value cached in this instance.
                preferences = unitOfWork.GetObjectByKey<Preferences>(this.UOID);
                int? nextClosingNoTmp = preferences.NextClosingNo;

                // The counter wraps: 999999 becomes 1, any other value is incremented, e.g. 41
                // becomes 42. A null counter stays null, because null + 1 is null in C#.
                if (nextClosingNoTmp == 999999)
                {
                    preferences.NextClosingNo = 1;
                }
                else
                {
                    preferences.NextClosingNo = preferences.NextClosingNo + 1;
                }

                // The new number is persisted before it is handed out.
                unitOfWork.CommitChanges();
            }

            // This instance still holds the value loaded before the separate UnitOfWork ran, so it
            // is reloaded; the number itself is taken from the committed object.
            this.Reload();

            // Throws when the counter was null in the store, since the increment above left it
            // null.
            ExceptionFactory.ThrowIf(!preferences.NextClosingNo.HasValue, "Der Zähler für die Abschlussnummer hat keinen gültigen Wert.");

            // The value is read from the committed object, which is still usable after its
            // UnitOfWork is disposed.
            int tmp = (int)preferences.NextClosingNo;

            // Logs the value of this instance after Reload, which should match the returned
            // number.
            logger.Info("GetNextClosingNo() : '{0}', NextClosingNo: '{1}'", this.UOID, this.NextClosingNo);

            return tmp;
        }

        /// <summary>
        /// Same scheme as GetNextClosingNo for receipt numbers: separate committed UnitOfWork,
        /// 1..999999 with wrap to 1, number taken from the committed value.
        /// </summary>
        public int GetNextReceiptNo()
        {
            Preferences preferences;

            using (UnitOfWork unitOfWork = new UnitOfWork(this.Session.DataLayer))
            {
                preferences = unitOfWork.GetObjectByKey<Preferences>(this.UOID);
                int? nextReceiptNoTmp = preferences.NextReceiptNo;

                // Same wrap rule: 999999 becomes 1, a null counter stays null and fails the check
                // below.
                if (nextReceiptNoTmp == 999999)
                {
                    preferences.NextReceiptNo = 1;
                }
                else
                {
                    preferences.NextReceiptNo = preferences.NextReceiptNo + 1;
                }


                unitOfWork.CommitChanges();
            }

            // Brings this instance's cached counter up to date with the committed value.
            this.Reload();

            ExceptionFactory.ThrowIf(!preferences.NextReceiptNo.HasValue, "Der Zähler für die Bonnummer hat keinen gültigen Wert.");

            int tmp = (int)preferences.NextReceiptNo;

            logger.Info("GetNextReceiptNo() : '{0}', NextReceiptNo: '{1}'", this.UOID, this.NextReceiptNo);

            return tmp;
        }

        public static Preferences GetPreferences(Session session)
        {
            Preferences preferences = null;

            // The query runs in a nested unit of work, and the match is mapped back to the
            // caller's session before that unit is disposed.
            using (NestedUnitOfWork nestedUnitOfWork = session.BeginNestedUnitOfWork())
            {
                // No ordering is applied, so if several records exist, the one returned depends on
                // the query result.
                Preferences preferencesTemp = (new XPQuery<Preferences>(nestedUnitOfWork).FirstOrDefault());

                if (preferencesTemp != null)
                {
                    // GetParentObject returns the object of the outer session that corresponds to
                    // the nested copy.
                    preferences = nestedUnitOfWork.GetParentObject<Preferences>(preferencesTemp);
                }
            }

            return preferences;
        }
    }
}
