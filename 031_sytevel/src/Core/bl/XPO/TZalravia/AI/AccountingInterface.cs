/*
 * Provides a non-persistent helper that prepares accounting records for one company. Call
 * SetTransactionNo first, so that records get a transaction number. AddRecord then calls
 * CreateHeader, which finds or commits the open header for the direction in a separate unit of
 * work. It then creates an uncommitted record in this object's own session.
 */
using sytevel.Common.Core.Xpo;
using sytevel.Core.bl.XPO.TZalravia.AI.Enumerations;
using sytevel.Core.bl.XPO.TZalravia.DB;
using sytevel.Core.bl.XPO.TZalravia.DI;
using System;
using System.Collections.Generic;
using System.Linq;
using DevExpress.Xpo;

namespace sytevel.Core.bl.XPO.TZalravia.AI
{
    /// <summary>
    /// Instances are never saved. They exist only to carry the company and transaction number
    /// through one batch of records.
    /// </summary>
    [NonPersistent]

    public class AccountingInterface : DB.DBEntity
    {
        #region private
        private NumberRange numberRange;
        private string description;
        /// <summary>
        /// This stays null until SetTransactionNo runs, and every record from AddRecord copies the
        /// value that holds at that moment.
        /// </summary>
        private int? transactionNo;
        private Company company;
        #endregion

        #region constructor
        public AccountingInterface(Session session)
            : base(session)
        {

        }
        #endregion

        #region properties
        [NonPersistent]
        public NumberRange NumberRange
        {
            get { return numberRange; }
            set { SetPropertyValue("NumberRange", ref numberRange, value); }
        }
        [NonPersistent]
        public string Description
        {
            get { return description; }
            set { SetPropertyValue("Description", ref description, value); }
        }
        [NonPersistent]
        public int? TransactionNo
        {
            get { return transactionNo; }
            private set { SetPropertyValue("TransactionNo", ref transactionNo, value); }
        }
        [NonPersistent]
        public Company Company
        {
            get { return company; }
            set { SetPropertyValue("Company", ref company, value); }
        }

        #endregion

        #region methods
        public void SetTransactionNo()
        {
            try
            {
                // The number comes from the Preferences of the current Company, so Company must be
                // set before this call.
                this.TransactionNo = Preferences.GetPreferences(this.Session,this.Company).GetNextTransactionNo();


            }
            catch (Exception ex)
            {
                throw;
            }
        }

        public AccountingHeader CreateHeader(Direction direction)
        {
            AccountingHeader accountingHeader = null;

            try
            {
                // A separate unit of work on the same data layer lets the new header be committed
                // at once, independent of anything pending in this.Session.
                using (var uow = new XPUnitOfWork(this.GetDataLayer()))
                {

                    #region prepare
                    // The company must be reloaded into the unit of work before the query and the
                    // association can use it. If Company is null, this line throws.
                    var company = uow.GetObjectByKey<Company>(Company.UOID);

                    #endregion

                    // This reuses the first untransferred header for the direction and company.
                    // Repeated calls return the same header until its IsTransferred changes.
                    AccountingHeader header = uow.Query<AccountingHeader>().Where(w => w.IsTransferred == false && w.Direction == direction && w.Company == company).FirstOrDefault();

                    if (header == null)
                    {
                        header = new AccountingHeader(uow);

                        header.Direction = direction;

                        header.AccRecords = 0;

                        header.DateFrom = default(DateTime?);

                        header.DateUntil = default(DateTime?);

                        header.TransferDate = default(DateTime?);

                        header.IsTransferred = false;

                        // The header number is drawn only when a new header is created. Reusing an
                        // existing header consumes no number.
                        header.HeaderNumber = Preferences.GetPreferences(uow, company).GetNextHeaderNo(direction);

                        header.Company = company;

                        // The commit makes the header permanent even if the caller later discards
                        // its own session.
                        uow.CommitChanges();
                    }
                    // The header is loaded again by key into this.Session, so the caller gets an
                    // object from its own session rather than from the disposed unit of work.
                    accountingHeader = this.Session.GetObjectByKey<AccountingHeader>(header.UOID);
                }
            }
            catch (Exception ex)
            {
                throw;
            }

            return accountingHeader;
        }

        public AccountingRecord AddRecord()
        {
            // Without an argument, the record is created for Direction.Export.
            return AddRecord(Direction.Export);
        }

        public AccountingRecord AddRecord(Direction direction)
        {
            AccountingRecord accountingRecord = null;

            try
            {

                AccountingHeader accountingHeader = this.CreateHeader(direction);

                if (accountingHeader == null)
                {
                    throw new InvalidOperationException(String.Format("Es wurde kein Header für die Fibu-Schnittstelle erstellt."));
                }

                if (accountingHeader != null)
                {
                    // The record lives in this.Session and is not committed here. The caller has
                    // to commit that session.
                    accountingRecord = new AccountingRecord(this.Session);

                    accountingRecord.AccountingHeader = accountingHeader;

                    accountingRecord.Direction = direction;

                    // The transaction number is copied as it stands now. It is null if
                    // SetTransactionNo was never called.
                    accountingRecord.TransactionNo = this.TransactionNo;
                }
            }
            catch (Exception ex)
            {
                throw;
            }

            return accountingRecord;
        }
        #endregion

        #region overrides
        #region protected
        protected override void Default()
        {
            try
            {
                base.Default();
                this.Company = Company.GetDefaultCompany(this.Session, false);
            }
            catch (Exception ex)
            {
                throw;
            }
        }
        #endregion
        #endregion
        #region public
        public Preferences SetCompany(Session session, Company company)
        {
            Preferences preferences = null;

            try
            {
                // The company is stored as this session's own copy, looked up by key.
                this.Company = this.Session.GetObjectByKey<Company>(company.UOID);
                // Preferences are read through the session that was passed in and the company
                // object as given, not through the reloaded copy.
                preferences = Preferences.GetPreferences(session, company);

            }
            catch (Exception ex)
            {
                throw;
            }

            return preferences;
        }
        #endregion

        public List<AccountingHelperRecord> Map(List<AccountingHelperRecord> accountingHelperRecords)
        {
            List<AccountingHelperRecord> records = new List<AccountingHelperRecord>();

            try
            {
                // ToList returns a new list that holds the same element instances. A null argument
                // throws ArgumentNullException.
                records = accountingHelperRecords.ToList();
            }
            catch (Exception ex)
            {
                throw;
            }

            return records;
        }
    }
}
