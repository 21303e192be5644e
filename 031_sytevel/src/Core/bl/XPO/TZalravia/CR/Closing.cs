/*
 * Models a cash-register closing that groups receipts, sums their amounts and, when moved to the
 * closed state, turns them into accounting records. Propagate is the entry point. It checks the
 * step and the owner, validates the receipts, calls Calculate, assigns a number and date, calls
 * ExportClosing and only then advances Flowstate. ExportClosing works in a nested unit of work, so
 * its records reach the outer session's transaction, which Propagate commits or rolls back.
 * Default seeds the initial values and ValidateLegacy rejects a closed closing that has no number.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using DevExpress.Xpo;
using sytevel.Core.bl.XPO.TZalravia.Attributes;
using sytevel.Core.bl.XPO.TZalravia.CR.Enumerations;
using sytevel.Core.bl.XPO.TZalravia.Enumerations;
using sytevel.Core.bl.XPO.TZalravia.DI;
using sytevel.Core.bl.XPO.TZalravia.UM;
using sytevel.Core.bl.XPO.TZalravia.AI;
using sytevel.Core.bl.XPO.TZalravia.AI.Enumerations;
using sytevel.Common.Extensions;

namespace sytevel.Core.bl.XPO.TZalravia.CR
{
    /// <summary>
    /// Persisted by XPO in a table of its own rather than sharing the base class table.
    /// </summary>
    [MapInheritance(MapInheritanceType.OwnTable)]
    [DBObjectType(ClassID = "31")]
    public class Closing : _Closing
    {
        /// <summary>
        /// XPO needs this session constructor to create and load instances.
        /// </summary>
        public Closing(Session session)
            : base(session)
        {
        }

        /// <summary>
        /// Each persistent property stores through SetPropertyValue, so XPO raises change
        /// notifications and tracks the object as modified for the next commit.
        /// </summary>
        private int? closingNo;
        [Persistent("ClosingNo")]
        public int? ClosingNo
        {
            get { return closingNo; }
            set { SetPropertyValue("ClosingNo", ref closingNo, value); }
        }

        /// <summary>
        /// Gross amount: Calculate sets it to the sum of all receipt totals.
        /// </summary>
        private decimal? total;
        [Persistent("Total")]
        public decimal? Total
        {
            get { return total; }
            set { SetPropertyValue("Total", ref total, value); }
        }

        /// <summary>
        /// Calculate sets this to the receipt totals minus the receipt taxes.
        /// </summary>
        private decimal? totalExclusiveTax;
        [Persistent("TotalExclusiveTax")]
        public decimal? TotalExclusiveTax
        {
            get { return totalExclusiveTax; }
            set { SetPropertyValue("TotalExclusiveTax", ref totalExclusiveTax, value); }
        }

        /// <summary>
        /// Stored in the column named "Closed", not "IsClosed"; Default sets it to false.
        /// </summary>
        private bool? isClosed;
        /// <summary>
        /// Geschlossen?
        /// </summary>
        [Persistent("Closed")]
        public bool? IsClosed
        {
            get { return isClosed; }
            set { SetPropertyValue("IsClosed", ref isClosed, value); }
        }

        /// <summary>
        /// Current step in the closing's lifecycle; Propagate moves it by exactly one step at a
        /// time.
        /// </summary>
        private ClosingFlowstate flowstate;
        [Persistent("Flowstate")]
        public ClosingFlowstate Flowstate
        {
            get { return flowstate; }
            set { SetPropertyValue("Flowstate", ref flowstate, value); }
        }

        /// <summary>
        /// Upper bound for Propagate; a subclass can override it to change how far the lifecycle
        /// may advance.
        /// </summary>
        [NonPersistent]
        public virtual ClosingFlowstate MaxFlowstate
        {
            get { return ClosingFlowstate.Closed; }
        }

        private DateTime? closingDate;
        /// <summary>
        /// Stored as a date-only column; Propagate sets it to today's date when closing.
        /// </summary>
        [Persistent("ClosingDate"), DbType("date")]
        public DateTime? ClosingDate
        {
            get { return closingDate; }
            set { SetPropertyValue("ClosingDate", ref closingDate, value); }
        }

        /// <summary>
        /// Mehrwertsteuer = Endbetrag - Endbetrag_ohne_MWST
        /// </summary>
        [NonPersistent]
        public decimal? Tax
        {
            // Derived on each read and not stored: with Total 119 and TotalExclusiveTax 100 it
            // returns 19; if either value is null it returns null.
            get
            {
                if (Total == null)
                    return null;
                else
                {
                    decimal? temp = Total;
                    if (temp != null && TotalExclusiveTax != null)
                        return temp - TotalExclusiveTax;
                    else
                        return null;
                }
            }
        }

        /// <summary>
        /// Set by Calculate from each receipt's periphery items, weighted by their signing factor.
        /// </summary>
        private decimal? balance;
        /// <summary>
        /// Saldo
        /// </summary>
        [Persistent("Balance")]
        public decimal? Balance
        {
            get { return balance; }
            set { SetPropertyValue("Balance", ref balance, value); }
        }

        /// <summary>
        /// Receipts belonging to this closing; Calculate and ExportClosing iterate it, and
        /// Propagate validates each entry before closing.
        /// </summary>
        [Association, DBSet("RECEIPTSET", 0)]
        public XPCollection<Receipt> ReceiptSet
        {
            get { return GetCollection<Receipt>("ReceiptSet"); }
        }

        private Provider cashAssistant;
        /// <summary>
        /// Kassenassistent
        /// </summary>
        [Association("CRClosing-CashAssistant")]
        public Provider CashAssistant
        {
            // When preferences require a user, Propagate compares this owner with the current
            // user's individual.
            get { return cashAssistant; }
            set { SetPropertyValue("CashAssistant", ref cashAssistant, value); }
        }

        private Provider user;
        /// <summary>
        /// Benutzer / Besitzer der Kasse
        /// </summary>
        [Association("CRClosing-User")]
        public Provider User
        {
            get { return user; }
            set { SetPropertyValue("User", ref user, value); }
        }

        /// <summary>
        /// Company used to look up the accounting settings; when null, ExportClosing falls back to
        /// the default company.
        /// </summary>
        private Company company;
        /// <summary>
        /// Firma
        /// </summary>
        [Association]
        public Company Company
        {
            get { return company; }
            set { SetPropertyValue("Company", ref company, value); }
        }

        /// <summary>
        /// Liefert das Objekt mit den Benutzereinstellungen
        /// </summary>
        protected Preferences GetPreferences()
        {
            // Any exception from the lookup propagates unchanged to the caller.
            Preferences retPreferences = null;

            try
            {
                retPreferences = Preferences.GetPreferences(Session);
            }
            catch (Exception)
            {
                throw;
            }

            return retPreferences;
        }

        /// <summary>
        /// Advances or reverts the lifecycle by step, which must be +1 or -1. Any failure rolls
        /// back the session transaction and rethrows.
        /// </summary>
        public void Propagate(int step)
        {
            try
            {
                // Opens a transaction only if none is running, so a caller's surrounding
                // transaction is reused.
                if (!Session.InTransaction)
                    Session.BeginTransaction();

                // Sind wir innerhalb des Intervalls?
                if (((int)Flowstate + step) > (int)MaxFlowstate || ((int)Flowstate + step) < (int)ClosingFlowstate.Opened || Math.Abs(step) != 1)
                    throw new InvalidOperationException(string.Format("Propagationsintervall überschritten."));

                // falsche Position ?
                Preferences preferences = GetPreferences();
                // The ownership check only applies when preferences exist, require a user and the
                // closing has an owner; an Admin may always proceed.
                if (preferences != null)
                {
                    if (preferences.IsUserRequired.GetValueOrDefault() && User != null)
                    {
                        _User currentUser = GetDataLayer().CurrentUser;
                        if (!User.Equals(currentUser.Individual) && !(currentUser.IsInstanceOf(typeof(Admin))))
                            throw new InvalidOperationException("Sie sind nicht Besitzer dieses Abschlusses.");
                    }
                }

                // Stepping down into Opened is refused, so a closing can never be reverted once it
                // has left that state.
                if (((int)Flowstate + step) == (int)ClosingFlowstate.Opened)
                    throw new InvalidOperationException(string.Format("EIn Kassenabschluß kann nicht storniert werden."));

                // Reaching Closed validates the receipts first, then calculates from them. A
                // number and today's date are set before export because each exported record uses
                // both.
                if (((int)Flowstate + step) == (int)ClosingFlowstate.Closed)
                {
                    // Besonderheiten...
                    foreach (Receipt receipt in ReceiptSet)
                        receipt.Validate();

                    Calculate();

                    // Wurde noch keine Nummer vergeben, muß sie jetzt vergeben werden.
                    if (ClosingNo == null || ClosingNo == 0)
                        ClosingNo = preferences.GetNextClosingNo();

                    ClosingDate = DateTime.Today;

                    ExportClosing();

                    // Flowstate changes only after a successful export; if an exception is thrown
                    // before this, the rollback leaves the closing in its previous state.
                    Flowstate = flowstate + step;

                    Session.CommitTransaction();
                }
            }
            catch (Exception)
            {
                Session.RollbackTransaction();

                throw;
            }
        }

        /// <summary>
        /// Builds compound accounting entries in a nested unit of work and commits them into the
        /// parent session. An exception disposes the nested work without committing it.
        /// </summary>
        protected void ExportClosing()
        {
            try
            {
                using (var session = Session.BeginNestedUnitOfWork())
                {
                    AccountingInterface ai = new AccountingInterface(session);
                    Company company = null;

                    if (Company == null)
                        company = Company.GetDefaultCompany(session, true);
                    else
                        company = session.GetNestedObject<Company>(Company);

                    // Accounting settings are read per company; without them, or unless the
                    // transfer mode is CompoundEntry, nothing is exported.
                    AI.Preferences preferences = AI.Preferences.GetPreferences(session, company);

                    if (preferences == null || preferences.CRTransferMode != AI.Enumerations.CRTransferMode.CompoundEntry)
                        return;

                    string costCenterNo = string.Empty;

                    // All records carry the owner's cost center; without an owner it stays empty.
                    if (User != null)
                        costCenterNo = User.CostCenterNo;

                    // One helper record per distinct pair of account and tax code; matching items
                    // are summed into it.
                    List<AccountingHelperRecord> records = new List<AccountingHelperRecord>();

                    foreach (Receipt receipt in ReceiptSet)
                    {
                        foreach (_Item itemSource in receipt.ItemSet)
                        {
                            // Each item is validated, but only those of type Item are exported;
                            // other items are skipped.
                            itemSource.Validate();

                            if (itemSource.IsInstanceOf(typeof(Item)))
                            {
                                Item item = itemSource as Item;

                                // seekAccount muß ermittelt werden
                                // Jeder Artikel, der mit Buchhaltungsschnittstelle verwendet werden soll, muß entweder vom Typ Auslage oder Rücklage sein.
                                // Ist der Artikel als Auslage definiert und das Konto leer, dann muß das Konto aus den Einstellungen RevenueAccountNo verwendet werden.
                                // Ist der Artikel als Rücklage definiert und das Konto leer, dann muß das Konto aus den Einstellungen ExpenseAccountNo verwendet werden.
                                // Sofern der Artikel ein eigenes Konto hat, darf das aus den Einstellungen RevenueAccountNo oder ExpenseAccountNo vorhandene Konto nicht beachtet werden.
                                // Sollte die verwendete Schnittstellealso den Export von Merkmalen erlauben, so kann die Konntenangabe auch den Steuerschlüssel enthalten. In diesem Fall muß das @ Zeichen umd der Steuerschlüssel
                                // beginnen z. B. 4966@8 = Konto 4966 und Steuerschlüssel 8

                                string seekAccount = item.AccountNo;
                                string seekTax = string.Empty;

                                // Only items without their own account number take one from the
                                // settings.
                                if (string.IsNullOrEmpty(seekAccount))
                                {
                                    // A positive total prefers the revenue account and a zero or
                                    // negative total prefers the expense account; each falls back
                                    // to the other setting when its own is empty.
                                    if (item.Total > 0)
                                    {
                                        seekAccount = preferences.CRRevenueAccountNo;
                                        if (string.IsNullOrEmpty(seekAccount))
                                            seekAccount = preferences.CRExpenseAccountNo;
                                    }
                                    else
                                    {
                                        seekAccount = preferences.CRExpenseAccountNo;
                                        if (string.IsNullOrEmpty(seekAccount))
                                            seekAccount = preferences.CRRevenueAccountNo;
                                    }
                                }

                                    // Splitting on "@" makes the part after it the tax code, so
                                    // the same account with different tax codes yields separate
                                    // records.
                                    if (!string.IsNullOrEmpty(seekAccount) && seekAccount.Contains("@"))
                                    {
                                        seekTax = seekAccount.SubstringAfter("@");
                                        seekAccount = seekAccount.SubstringBefore("@");
                                    }

                                    // Items that end up with no account are left out of the
                                    // export.
                                    if (!string.IsNullOrEmpty(seekAccount))
                                    {
                                        AccountingHelperRecord record = records.Where(r => r.AccountNo2 == seekAccount && r.TaxCode == seekTax).FirstOrDefault();
                                        if (record == null)
                                        {
                                            // The new record starts at zero and takes its tax rate
                                            // from the first item in the group; later items only
                                            // add their amounts.
                                            record = new AccountingHelperRecord
                                            {
                                                AccountNo1 = preferences.CRCashAccountNo,
                                                AccountNo2 = seekAccount,
                                                TaxCode = seekTax,
                                                Total = 0,
                                                TotalExclusiveTax = 0,
                                                Tax = 0,
                                                TaxRate = item.TaxRate,
                                                CostCenterNo = costCenterNo,
                                                CostObjectNo = ""
                                            };
                                            records.Add(record);
                                        }
                                        // For example, items of 50 and 30 on the same account and
                                        // tax code give one record with Total 80.
                                        record.Total = record.Total + item.Total;
                                        record.TotalExclusiveTax = record.TotalExclusiveTax + item.TotalExclusiveTax;
                                        record.Tax = record.Tax + item.Tax;
                                    }

                            }
                        }
                    }

                    // The transaction number is set before any record is added.
                    ai.SetTransactionNo();

                    // The list returned by Map replaces the grouped list and is what gets written.
                    records = ai.Map(records);

                    foreach (AccountingHelperRecord item in records)
                    {
                        AccountingRecord newRecord = ai.AddRecord();
                        // The source points to this closing as loaded in the nested session.
                        newRecord.Source = session.GetNestedObject<Closing>(this);
                        newRecord.DocumentDate = ClosingDate;
                        newRecord.Currency = Currency.EUR;
                        // The closing number is padded to six digits, so 42 becomes "000042".
                        newRecord.Reference = ClosingNo.Value.ToString().PadLeft(6, '0');
                        newRecord.DocumentNumber = ClosingNo.Value.ToString().PadLeft(6, '0');
                        // Amounts are written as absolute values; the direction comes from which
                        // account is debited.
                        newRecord.Amount = Math.Abs(item.Total.Value);
                        newRecord.AmountExclusiveTax = Math.Abs(item.TotalExclusiveTax.Value);
                        newRecord.TaxAmount = Math.Abs(item.Tax.Value);
                        newRecord.TaxRate = item.TaxRate;
                        // With a positive total the cash account is debited and the item account
                        // credited with the tax code. Otherwise, for example Total -20, Amount is
                        // 20, the item account is debited with the tax code, cash is credited and
                        // the signing factor is -1.
                        if (item.Total > 0)
                        {
                            newRecord.DebitAccount = item.AccountNo1;
                            newRecord.CreditAccount = item.AccountNo2;
                            newRecord.CreditTaxKey = item.TaxCode;
                            newRecord.CostSigningFactor = 1;
                        }
                        else
                        {
                            newRecord.DebitAccount = item.AccountNo2;
                            newRecord.DebitTaxKey = item.TaxCode;
                            newRecord.CreditAccount = item.AccountNo1;
                            newRecord.CostSigningFactor = -1;
                        }
                        newRecord.DescriptionNumber = DescriptionNumber.ReceiptClosing;
                        newRecord.CostCenter = item.CostCenterNo;
                        newRecord.CostObject = item.CostObjectNo;
                        newRecord.Description = newRecord.DescriptionNumber.GetEnumCaption();
                        newRecord.DocumentNumberRange = NumberRange.ReceiptClosing;
                    }

                    // Pushes the new records into the parent session; they are stored only when
                    // Propagate commits its transaction.
                    session.CommitChanges();
                }
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Diese Funktion berechnet alle Betragsfelder
        /// </summary>
        public void Calculate()
        {
            // Exceptions from the sums propagate unchanged.
            try
            {
                decimal? total = 0;
                decimal? taxAmount = 0;
                decimal? balance = 0;

                // For example, receipts of 119 and 59.50 with taxes of 19 and 9.50 give Total
                // 178.50 and TotalExclusiveTax 150.
                total = ReceiptSet.Sum<Receipt>(receipt => receipt.Total);
                taxAmount = ReceiptSet.Sum(receipt => receipt.Tax);
                // Each periphery item's total is multiplied by its signing factor, so items with a
                // factor of -1 reduce the balance.
                balance = ReceiptSet.Sum(receipt => receipt.PeripheryItemSet.Sum(item => item.Total * item.SigningFactor));

                Total = total;
                TotalExclusiveTax = total - taxAmount;
                Balance = balance;
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Runs the base checks first, then rejects a closing in state Closed whose number is null
        /// or 0.
        /// </summary>
        public override void ValidateLegacy()
        {
            base.ValidateLegacy();

            if ((ClosingNo == null || ClosingNo == 0) && Flowstate == ClosingFlowstate.Closed)
            {
                throw new InvalidOperationException(string.Format("Abschluß - Nr fehlt."));
            }
        }

        /// <summary>
        /// Calls the base defaults first, then starts the closing as Opened with all amounts at
        /// zero. ClosingNo 0 counts as "no number yet", so Propagate assigns one when closing.
        /// </summary>
        protected override void Default()
        {
            try
            {
                base.Default();

                ClosingNo = 0;
                Flowstate = ClosingFlowstate.Opened;
                Total = 0;
                TotalExclusiveTax = 0;
                Balance = 0;
                IsClosed = false;
            }
            catch (Exception)
            {
                throw;
            }
        }
    }
}
