/*
 * Models a persisted cash-register receipt whose lines (sales items, subtotal lines and
 * payment/cash lines) live in one association and are told apart by exact runtime type. Lines are
 * created through AddItem, and Calculate derives the receipt's Total, Tax, net amount and Balance
 * from them. Propagate moves the receipt one state at a time between Opened, Payed and Booked
 * inside a session transaction. Booking assigns a receipt number, attaches the receipt to an open
 * Closing and updates that closing's running totals, then exports grouped journal records to
 * accounting and commits. Work done in nested units of work is committed back into this receipt's
 * session and becomes permanent only with the outer commit.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using DevExpress.Xpo;
using sytevel.Common.Core.RemoteDesktopServices;
using sytevel.Common.Extensions;
using sytevel.Core.bl.XPO.TZalravia.AI;
using sytevel.Core.bl.XPO.TZalravia.AI.Enumerations;
using sytevel.Core.bl.XPO.TZalravia.Attributes;
using sytevel.Core.bl.XPO.TZalravia.CR.Enumerations;
using sytevel.Core.bl.XPO.TZalravia.DI;
using sytevel.Core.bl.XPO.TZalravia.Enumerations;
using ReceiptFlowstate = sytevel.Core.bl.XPO.TZalravia.CR.Enumerations.ReceiptFlowstate;

namespace sytevel.Core.bl.XPO.TZalravia.CR
{
    /// <summary>
    /// Stores this class's own fields in a separate table under XPO's OwnTable inheritance mapping,
    /// while inherited fields stay with the base class.
    /// </summary>
    [MapInheritance(MapInheritanceType.OwnTable)]
    [DBObjectType(ClassID = "32")]
    public class Receipt : _Receipt
    {
        #region fields

        private DateTime? _CreationDate;
        /// <summary>
        /// Holds the creation time as text; Default writes it in "HH:mm" form, which fits the
        /// five-character column.
        /// </summary>
        private String _CreationTime;
        private int? _ReceiptNo;
        private decimal? _Balance;
        private decimal? _Total;
        private decimal? _Tax;
        private decimal? _TotalExclusiveTax;
        private String _Netname;
        private bool? _IsBooked;
        /// <summary>
        /// Only Default and Propagate assign this in the shown code; Propagate moves it by exactly
        /// one state per call.
        /// </summary>
        private ReceiptFlowstate _Flowstate;
        private Provider _User;
        private Company _Company;
        /// <summary>
        /// Set while booking, by AddClosing. ValidateLegacy requires it as soon as a receipt number
        /// exists.
        /// </summary>
        private Closing _Closing;

        #endregion

        #region ctor

        /// <summary>
        /// Binds the receipt to a session. The nested units of work opened by AddClosing,
        /// DeleteItems and ExportReceipt all start from this session.
        /// </summary>
        public Receipt(Session session)
            : base(session)
        {
        }

        #endregion

        #region properties

        [Persistent("CreationDate"),
         DbType("date")]
        public DateTime? CreationDate
        {
            get => _CreationDate;
            // SetPropertyValue records the change for XPO. The name string must match the property
            // name for change tracking to work.
            set => SetPropertyValue("CreationDate", ref _CreationDate, value);
        }

        [Persistent("CreationTime"),
         Size(5)]
        public String CreationTime
        {
            get => _CreationTime;
            set => SetPropertyValue("CreationTime", ref _CreationTime, value);
        }

        /// <summary>
        ///     Die Bon- nummer
        /// </summary>
        /// <value></value>
        [Persistent("ReceiptNo")]
        public int? ReceiptNo
        {
            // A value of 0 or null means "not numbered yet". Booking draws the next number from
            // Preferences only in that case. AddClosing resets it to 0 when booking would drive
            // the closing's balance or cash negative.
            get => _ReceiptNo;
            set => SetPropertyValue("ReceiptNo", ref _ReceiptNo, value);
        }

        /// <summary>
        ///     Der Bonsaldo
        /// </summary>
        /// <value></value>
        [Persistent("Balance")]
        public decimal? Balance
        {
            // Calculate sets this to the signed sum of sales lines plus the signed sum of
            // periphery lines. A negative value blocks booking of a receipt that has sales lines,
            // and a positive value is booked as change.
            get => _Balance;
            set => SetPropertyValue("Balance", ref _Balance, value);
        }

        /// <summary>
        ///     Die Bonsumme
        /// </summary>
        /// <value></value>
        [Persistent("Total")]
        public decimal? Total
        {
            // Calculate stores the negated signed sum of the sales lines, so line totals and
            // receipt totals carry opposite signs.
            get => _Total;
            set => SetPropertyValue("Total", ref _Total, value);
        }

        /// <summary>
        ///     Die Steuersumme
        /// </summary>
        /// <value></value>
        [Persistent("Tax")]
        public decimal? Tax
        {
            get => _Tax;
            set => SetPropertyValue("Tax", ref _Tax, value);
        }

        /// <summary>
        ///     Der Nettoumsatz ohne Steuer
        /// </summary>
        /// <value></value>
        [Persistent("TotalExclusiveTax")]
        public decimal? TotalExclusiveTax
        {
            get => _TotalExclusiveTax;
            set => SetPropertyValue("TotalExclusiveTax", ref _TotalExclusiveTax, value);
        }

        /// <summary>
        ///     Der Name des Rechners auf dem der Vorgang gebucht wurde
        /// </summary>
        /// <value></value>
        [Persistent("Netname"),
         Size(255)]
        public String Netname
        {
            get => _Netname;
            set => SetPropertyValue("Netname", ref _Netname, value);
        }

        /// <summary>
        ///     Wurde der Vorgang verbucht
        /// </summary>
        /// <value></value>
        [Persistent("Booked")]
        public bool? IsBooked
        {
            get => _IsBooked;
            set => SetPropertyValue("IsBooked", ref _IsBooked, value);
        }

        /// <summary>
        ///     Der Status des Vorgangs
        /// </summary>
        /// <value></value>
        [Persistent("Flowstate")]
        public ReceiptFlowstate Flowstate
        {
            get => _Flowstate;
            set => SetPropertyValue("Flowstate", ref _Flowstate, value);
        }

        /// <summary>
        /// Sets the upper bound that Propagate checks before each step. A subclass can override it
        /// to stop earlier.
        /// </summary>
        [NonPersistent]
        public virtual ReceiptFlowstate MaxFlowstate => ReceiptFlowstate.Booked;

        /// <summary>
        /// Holds every line kind. The filtered views below compare exact types, so subclasses of
        /// Item, CalculatedItem or PeripheryItem do not appear in them.
        /// </summary>
        [Association,
         DBSet("ITEMSET", 0)]
        public XPCollection<_Item> ItemSet => GetCollection<_Item>("ItemSet");

        /// <summary>
        /// Default fills this from the logged-in provider when preferences require a user.
        /// AddClosing uses it to pick or create a per-user closing.
        /// </summary>
        [Association("CRReceipt-User")]
        public Provider User
        {
            get => _User;
            set => SetPropertyValue("User", ref _User, value);
        }

        [Association]
        public Company Company
        {
            get => _Company;
            set => SetPropertyValue("Company", ref _Company, value);
        }

        [Association]
        public Closing Closing
        {
            get => _Closing;
            set => SetPropertyValue("Closing", ref _Closing, value);
        }

        [NonPersistent]
        public IQueryable<_Item> SalesItemSet
        {
            get
            {
                // Starts with the plain sales lines only; the exact-type comparison leaves out
                // derived line types.
                var salesItemSet = ItemSet
                    .Where(item => item.GetType() == typeof(Item))
                    .AsQueryable();
                // Relies on the enum order: from Payed onward the subtotal line created in the
                // Payed step joins the sales view.
                if (Flowstate >= ReceiptFlowstate.Payed)
                {
                    var calculatedItemSet = ItemSet
                        .Where(item => item.GetType() == typeof(CalculatedItem))
                        .AsQueryable();
                    // Union also removes duplicate entries, so each line object appears at most
                    // once.
                    salesItemSet = salesItemSet.Union(calculatedItemSet);
                }

                return salesItemSet;
            }
        }

        /// <summary>
        /// Shows the payment, change and cash in/out lines, of exact type PeripheryItem. AddClosing
        /// and the Booked checks sum them with their SigningFactor.
        /// </summary>
        [NonPersistent]
        public IQueryable<_Item> PeripheryItemSet =>
            ItemSet
                .Where(item => item.GetType() == typeof(PeripheryItem))
                .AsQueryable();

        #endregion

        #region methods

        #region level 1

        /// <summary>
        /// Runs the base checks first, then requires a creation date and time. It requires a
        /// receipt number only in state Booked, a closing once a number is set, and a company once
        /// any line exists.
        /// </summary>
        public override void ValidateLegacy()
        {
            try
            {
                base.ValidateLegacy();

                if (!CreationDate.HasValue)
                    throw new InvalidOperationException(string.Format("Kein Erstellungsdatum angegeben."));

                if (string.IsNullOrEmpty(CreationTime))
                    throw new InvalidOperationException(string.Format("Keine Erstellungszeit angegeben."));

                if ((!ReceiptNo.HasValue || ReceiptNo == 0) && Flowstate == ReceiptFlowstate.Booked)
                    throw new InvalidOperationException(string.Format("Bon - Nr fehlt."));

                // For a null ReceiptNo the lifted comparison yields false, so an unnumbered
                // receipt passes without a closing.
                if (ReceiptNo > 0 && Closing == null)
                    throw new InvalidOperationException(string.Format("Kein Abschluß angegeben."));

                if (ItemSet.Count() > 0 && Company == null)
                    throw new InvalidOperationException(string.Format("Kein Betrieb angegeben."));
            }
            catch (Exception ex)
            {
                // Rethrows the original exception unchanged, keeping its stack trace; the same
                // pattern recurs in the other methods.
                throw;
            }
        }

        /// <summary>
        /// Starts a new receipt as Opened and unnumbered, stamped with today's date, the current
        /// time and the client machine name, with all amounts at zero.
        /// </summary>
        protected override void Default()
        {
            try
            {
                base.Default();

                ReceiptNo = 0;
                Flowstate = ReceiptFlowstate.Opened;
                CreationDate = DateTime.Today;
                CreationTime = DateTime.Now.ToString("HH:mm");
                Netname = RemoteDesktopServicesHelper.GetClientMachineName(false);

                // Assigns a user only when preferences demand one and the current individual is a
                // Provider. The provider is loaded by key through this session so the association
                // refers to an object of the same session.
                if (GetPreferences().IsUserRequired == true && GetDataLayer().CurrentUser != null &&
                    GetDataLayer().CurrentUser.Individual != null &&
                    GetDataLayer().CurrentUser.Individual.IsInstanceOf(typeof(Provider)))
                    User = Session.GetObjectByKey<Provider>(GetDataLayer().CurrentUser.Individual.UOID);

                // Amounts start at zero rather than null. Lifted decimal? arithmetic would
                // otherwise turn every later sum that uses them into null.
                Total = default(decimal);
                Tax = default(decimal);
                TotalExclusiveTax = default(decimal);
                Balance = default(decimal);
                IsBooked = false;
            }
            catch (Exception ex)
            {
                throw;
            }
        }

        /// <summary>
        /// Moves the state by step, which must be +1 or -1 and must keep the state between 0 and
        /// MaxFlowstate. The transaction commits only on the path into Booked. Any exception rolls
        /// back the session's transaction, whether it was started here or by the caller, and is
        /// rethrown.
        /// </summary>
        public void Propagate(int step)
        {
            try
            {
                // Joins a transaction the caller already started instead of opening a second one.
                if (!Session.InTransaction)
                    Session.BeginTransaction();

                //BEGIN data validation
                Validate();

                //try to propagate to next flowstate
                if ((int) Flowstate + step > (int) MaxFlowstate ||
                    (int) Flowstate + step < 0 ||
                    step != 1 && step != -1)
                    throw new InvalidOperationException(string.Format("Propagationsintervall überschritten."));

                // The state changes before the branch work runs. If that work throws, the state
                // change is undone only by the rollback in the catch block.
                Flowstate = (ReceiptFlowstate) ((int) Flowstate + step);

                // Entering Opened discards the subtotal and payment lines created for Payed and
                // recalculates, so paying again starts from the sales lines alone.
                if (Flowstate == ReceiptFlowstate.Opened)
                {
                    //remove CalculatedItem and calculate again
                    DeleteItems<CalculatedItem>();
                    DeleteItems<PeripheryItem>();
                    Calculate();
                }
                else if (Flowstate == ReceiptFlowstate.Payed)
                {
                    // Payment needs a company. Without one, the default company is fetched,
                    // passing true as the second argument.
                    if (Company == null) //default company
                        Company = Company.GetDefaultCompany(Session, true);

                    // Calculates first so that Balance is current before the "gegeben" line below
                    // is derived from it.
                    Calculate();

                    //validate linked items first
                    foreach (var item in ItemSet)
                    {
                        // Validates every line before anything is added. A line with a source
                        // blocks a backward step, and in strict mode a source belonging to another
                        // company blocks the step.
                        item.Validate();

                        // Storno für Bons nicht ausgelegt
                        if (item.IsInstanceOf(typeof(Item)) && item.ItemSource != null && step < 0)
                            throw new NotImplementedException("Ein Stornovorgang für einen Bon ist nicht möglich!");

                        //in a strict mode only take items with the same company name
                        if (GetPreferences().IsDefiniteCompanyReceiptRequired == true && item.ItemSource?.Company != null &&
                            !Company.Equals(item.ItemSource.Company))
                            throw new InvalidOperationException(string.Format(
                                "Bonpositionen von mehreren Betrieben, obwohl strikte Betriebstrennung."));
                    }

                    // Any backward step into Payed, that is, from Booked, is refused here even
                    // when no line has a source.
                    if (step < 0)
                        throw new NotImplementedException("Ein Stornovorgang für einen Bon ist nicht möglich!");

                    // Adds the subtotal and the tendered-payment line only once, so repeated
                    // passes through Payed do not duplicate them.
                    if (ItemSet.Where(i => i.GetType() == typeof(CalculatedItem)).Count() == 0)
                    {
                        // The subtotal line has quantity 0; Calculate later fills its amounts with
                        // the negated sums of the sales lines.
                        var calculatedItem = AddItem<CalculatedItem>();
                        calculatedItem.Caption = "Zwischensumme";
                        calculatedItem.Quantity = 0;
                        //set nominal cash balance                   
                        var item = AddItem<PeripheryItem>();
                        // Pre-fills the tendered amount with the negated balance; for example, a
                        // balance of -10 gives a tendered total of 10. A null balance leaves it
                        // null.
                        item.Total = !Balance.HasValue ? default(decimal?) : -Balance;
                        item.Caption = "gegeben";
                    }

                    // Recalculates after the lines are added so that the subtotal line and Balance
                    // reflect them.
                    Calculate();
                }
                else if (Flowstate == ReceiptFlowstate.Booked)
                {
                    Calculate();

                    // A receipt without plain sales lines is treated as a cash withdrawal or
                    // deposit. Every negative periphery line must be of type Cash, and every
                    // periphery line needs a caption. Otherwise a negative Balance blocks booking;
                    // a null Balance passes.
                    if (ItemSet.Where(i => i.GetType() == typeof(Item)).Count() == 0)
                    {
                        //Entnahmen, Einlagen prüfen
                        foreach (var peripheryItem in PeripheryItemSet)
                        {
                            if (peripheryItem.Total < 0 && peripheryItem.ItemType != ItemType.Cash)
                                throw new InvalidOperationException(string.Format(
                                    "Eine Entnahme muss als Zahlungsart 'bar' verwenden."));

                            if (string.IsNullOrEmpty(peripheryItem.Caption))
                                throw new InvalidOperationException(string.Format("Keine Bezeichnung angegeben."));
                        }
                    }
                    //1. Kassenbon muss ausgeglichen sein
                    else if (Balance < 0)
                        throw new InvalidOperationException(string.Format("Bon nicht ausgeglichen."));


                    //2. Rückgeldposition buchen
                    if (ItemSet.Where(i => i.GetType() == typeof(Item)).Count() != 0 && Balance != 0)
                    {
                        //record exceeding paymen
                        var item = AddItem<PeripheryItem>();
                        // Books overpayment as change, with a signing factor of -1. For example,
                        // sales of 10 against 12 tendered gives a Balance of 2. Adding a change
                        // line of 2 lowers the periphery sum by 2, so the following Calculate
                        // yields a Balance of 0.
                        item.ItemType = ItemType.Cash;
                        item.SigningFactor = -1;
                        item.Total = Balance;
                        item.Caption = "Rückgeld";
                        Calculate();
                    }

                    //3. Kassenbon mit laufender Nummer versehen
                    if (!ReceiptNo.HasValue || ReceiptNo == 0)
                        ReceiptNo = GetPreferences().GetNextReceiptNo();

                    //4. Abschluß anlegen oder Existierenden Abschluß verwenden
                    AddClosing();

                    // Runs after the receipt number and the closing are set. For each sourced
                    // sales line it fills a missing account number from the source's revenue
                    // account and hands the sale over to the source's reference object.
                    foreach (var item in ItemSet)
                        if (item.IsInstanceOf(typeof(Item)) && item.ItemSource != null)
                        {
                            if (string.IsNullOrEmpty(item.AccountNo))
                                item.AccountNo = item.ItemSource.RevenueAccountNo;

                            if (item.ItemSource.Reference != null)
                            {
                                var reference = item.ItemSource.Reference;
                                // Writes the price actually charged back to the source and records
                                // the reference on the line as its cargo before notifying the
                                // reference.
                                item.ItemSource.PricePerUnit = item.PricePerUnit;
                                item.ItemCargo = item.ItemSource.Reference;
                                // Calls the public instance method PaymentReceived only if the
                                // reference's runtime type declares one, passing the line's source
                                // as its single argument.
                                if (reference.GetType().GetMethod("PaymentReceived", BindingFlags.Public | BindingFlags.Instance) != null)
                                    reference.GetType().InvokeMember(
                                        "PaymentReceived",  //Methodenname
                                        BindingFlags.InvokeMethod | BindingFlags.Public | BindingFlags.Instance,
                                        null,
                                        reference, //Instanz
                                        new object[] {item.ItemSource}
                                    );
                            }
                        }

                    //5. Datenübergabe an Hauptbuchhaltung
                    ExportReceipt();

                    // Reached after the receipt is numbered, attached to its closing, its lines
                    // are passed to their references and its journal records are exported. All of
                    // that, including nested commits, becomes permanent here.
                    Session.CommitTransaction();
                }
            }
            catch (Exception ex)
            {
                // Undoes the state change and all nested-unit commits in this transaction before
                // the exception propagates.
                Session.RollbackTransaction();
                throw;
            }
        }

        #endregion

        #region level 2

        /// <summary>
        /// Finds the first open closing that matches the preference filters, or creates one, in a
        /// nested unit of work. It then adds this receipt's totals and signed periphery sums to the
        /// closing's running figures. It throws, after resetting ReceiptNo to 0, when the resulting
        /// balance or cash stock would be negative.
        /// </summary>
        protected Closing AddClosing()
        {
            Closing result = null;
            try
            {
                // The lookup and any new closing happen in a nested unit of work so that the new
                // closing is committed into this session before it is used.
                using (var nestedUnitOfWork = Session.BeginNestedUnitOfWork())
                {
                    Closing closing = null;

                    var select = from cl in new XPQuery<Closing>(nestedUnitOfWork)
                        where cl.Flowstate == ClosingFlowstate.Opened
                        select cl;

                    // In strict company mode only closings of this receipt's company match;
                    // otherwise only closings without a company match.
                    if (GetPreferences().IsDefiniteCompanyReceiptRequired == true)
                        select = from cl in @select
                            where cl.Company == Company
                            select cl;
                    else
                        select = from cl in @select
                            where cl.Company == null
                            select cl;

                    // A per-user closing cannot be found or created for a receipt without a user,
                    // so this fails early.
                    if (GetPreferences().IsUserRequired == true && User == null)
                        throw new InvalidOperationException(string.Format(
                            "Es kann kein neuer benutzerbezogener Abschluss erstellt werden. Der aktuelle Kassenbon wurde keinem Benutzer zugeordnet."));

                    if (GetPreferences().IsUserRequired == true)
                        select = from cl in @select
                            where cl.User == User
                            select cl;

                    // Takes the first match when several open closings fit; no ordering is
                    // applied.
                    closing = select.FirstOrDefault();

                    if (closing == null)
                    {
                        // New closings get company and user only in the modes that filter on them,
                        // and both are translated into the nested unit of work first.
                        closing = new Closing(nestedUnitOfWork);

                        if (GetPreferences().IsDefiniteCompanyReceiptRequired == true)
                            closing.Company = nestedUnitOfWork.GetNestedObject<Company>(Company);

                        if (GetPreferences().IsUserRequired == true)
                            closing.User = nestedUnitOfWork.GetNestedObject<Provider>(User);
                    }

                    //---//---//---
                    nestedUnitOfWork.CommitChanges();

                    // Maps the closing back to this receipt's session so that the following
                    // updates and the Closing assignment use the parent copy.
                    result = nestedUnitOfWork.GetParentObject<Closing>(closing);
                }

                //1. Abschlußsumme
                decimal? total = default(decimal);
                decimal? tax = default(decimal);
                decimal? balance = default(decimal);
                decimal? accTotal = default(decimal);
                // Lifted arithmetic: if either the closing's Total or this receipt's Total is
                // null, the new total is null.
                total = result.Total;
                total = total + Total;
                // Tax is guarded separately, so a null closing tax or receipt tax counts as zero.
                if (result.Tax != null)
                    tax = result.Tax;
                if (Tax != null)
                    tax = tax + Tax;
                balance = result.Balance;

                // Uses the signed periphery lines of this receipt as its balance change. For
                // example, tendered 12 with factor 1 and change 2 with factor -1 gives 10.
                var balanceCorrection = PeripheryItemSet.Sum(item => item.Total * item.SigningFactor);
                balance = balance + balanceCorrection;
                // Cash stock is recomputed from the cash periphery lines of every receipt already
                // attached to the closing, plus this receipt's cash lines. Enumerable.Sum over
                // decimal? skips nulls and returns 0 for no elements.
                accTotal = result.ReceiptSet.Sum(receipt =>
                    receipt
                        .PeripheryItemSet.Where(item => item.ItemType == ItemType.Cash)
                        .Sum(item => item.Total * item.SigningFactor)
                );

                accTotal = accTotal + PeripheryItemSet.Where(item => item.ItemType == ItemType.Cash)
                               .Sum(item => item.Total * item.SigningFactor);

                // A negative result first triggers a full recalculation of the closing from its
                // own data. This receipt's figures are then added again, so a stale running total
                // does not wrongly block booking.
                if (balance < 0)
                {
                    result.Calculate();
                    total = result.Total;
                    tax = result.Tax;
                    balance = result.Balance;


                    total = total + Total;
                    tax = tax + Tax;
                    balance = balance + balanceCorrection;
                }


                // The net total is derived from the combined figures, not from the closing's
                // stored net value.
                var netTotal = total - tax;

                if (balance < 0 && !NumericExtensions.IsNull(balance))
                {
                    // Clears the number drawn for this booking before failing.
                    ReceiptNo = 0;
                    throw new InvalidOperationException(string.Format(
                        "Der Kassenbestand für den aktuellen Abschluß beträgt nach der Buchung '{0}'. Ein negativer Kassenbestand ist nicht möglich.",
                        balance));
                }

                // Checks the cash-only stock the same way, independent of the overall balance
                // check.
                if (accTotal < 0 && !NumericExtensions.IsNull(accTotal))
                {
                    ReceiptNo = 0;

                    throw new InvalidOperationException(string.Format(
                        "Der Bargeldbestand für den aktuellen Abschluß beträgt nach der Buchung '{0}'. Ein negativer Bargeldbestand ist nicht möglich.",
                        accTotal));
                }

                if (result != null)
                {
                    result.Total = total;
                    result.TotalExclusiveTax = netTotal;
                    result.Balance = balance;
                }

                // Links the receipt to the closing only after both checks pass.
                Closing = result;
            }
            catch (Exception ex)
            {
                throw;
            }

            return result;
        }

        /// <summary>
        /// Deletes this receipt's lines of exactly type TItem inside a nested unit of work and
        /// commits them back into this session. Subclasses of TItem are kept.
        /// </summary>
        protected void DeleteItems<TItem>()
            where TItem : _Item
        {
            try
            {
                using (var nestedUnitOfWork = Session.BeginNestedUnitOfWork())
                {
                    // The matching lines are copied to a list first, so the collection is not
                    // changed while it is being enumerated.
                    foreach (var item in nestedUnitOfWork.GetNestedObject<Receipt>(this).ItemSet
                                 .Where(item => item.GetType() == typeof(TItem)).ToList())
                        item.Delete();

                    //---//---//---
                    nestedUnitOfWork.CommitChanges();
                }
            }
            catch (Exception ex)
            {
                throw;
            }
        }

        /// <summary>
        ///     Hilfsmethode zum erstellen und initalisieren einer Bonposition
        /// </summary>
        /// <param name="itemSource"></param>
        /// <typeparam name="TItem"></typeparam>
        /// <returns></returns>
        public TItem AddItem<TItem>(ItemSource itemSource = null) where TItem : _Item
        {
            TItem result = default(TItem);
            try
            {
                // Requires TItem to have a public constructor taking a Session. The line is
                // created in this receipt's session and attached before any company checks run.
                result = (TItem) Activator.CreateInstance(typeof(TItem), Session);
                result.Receipt = this;

                if (itemSource != null)
                {
                    // In strict mode the first sourced line fixes the receipt's company, which may
                    // stay null if the source has none. Sources without a company, or with the
                    // same company, are linked. A different company throws, and the already
                    // attached line stays on the receipt.
                    if (GetPreferences().IsDefiniteCompanyReceiptRequired == true)
                    {
                        if (Company == null)
                        {
                            Company = itemSource.Company;
                            result.ItemSource = itemSource;
                        }
                        else if (itemSource.Company == null || Company.Equals(itemSource.Company))
                        {
                            result.ItemSource = itemSource;
                        }
                        else
                            throw new InvalidOperationException(
                                string.Format(
                                    "Bonpositionen von mehreren Betrieben, obwohl strikte Betriebstrennung."));
                    }
                    else
                    {
                        // Outside strict mode only a missing receipt company is filled in, from
                        // the source or else from the default company. The source is always
                        // linked.
                        if (Company == null)
                            if (itemSource.Company != null)
                                Company = itemSource.Company; //assign company name
                            else
                                Company = Company.GetDefaultCompany(Session, true);

                        result.ItemSource = itemSource;
                    }
                }
            }
            catch (Exception ex)
            {
                throw;
            }

            return result;
        }

        /// <summary>
        /// Reads the preferences for this session on every call; callers evaluate it again for each
        /// rule.
        /// </summary>
        protected Preferences GetPreferences()
        {
            Preferences result = null;
            try
            {
                result = Preferences.GetPreferences(Session);
            }
            catch (Exception ex)
            {
                throw;
            }

            return result;
        }

        #endregion

        #region level 3

        /// <summary>
        /// Sums Total and Tax times SigningFactor over sales lines and Total times SigningFactor
        /// over periphery lines. It writes the negated sales sums to the receipt and to the first
        /// subtotal line found. Balance is the sales sum plus the periphery sum. Any null amount
        /// turns its sum null.
        /// </summary>
        public void Calculate()
        {
            try
            {
                decimal? total = default(decimal);
                decimal? tax = default(decimal);
                decimal? peripheryTotal = default(decimal);
                CalculatedItem calculatedItem = null;

                foreach (var item in ItemSet)
                    if (item.IsInstanceOf(typeof(Item)))
                    {
                        // Sales lines drive Total and Tax; subtotal lines other than the first are
                        // ignored.
                        total = total + item.Total * Convert.ToDecimal(item.SigningFactor);
                        tax = tax + item.Tax * Convert.ToDecimal(item.SigningFactor);
                    }
                    else if (item.IsInstanceOf(typeof(PeripheryItem)))
                    {
                        peripheryTotal = peripheryTotal + item.Total * Convert.ToDecimal(item.SigningFactor);
                    }
                    else if (calculatedItem == null && item.IsInstanceOf(typeof(CalculatedItem)))
                    {
                        // Only the first subtotal line receives the calculated amounts.
                        calculatedItem = item as CalculatedItem;
                    }

                if (calculatedItem != null)
                {
                    calculatedItem.Total = !total.HasValue ? default(decimal?) : -total;
                    calculatedItem.Tax = !tax.HasValue ? default(decimal?) : -tax;
                    calculatedItem.TotalExclusiveTax = !total.HasValue || !tax.HasValue
                        ? default(decimal?)
                        : -total - -tax;
                }

                // For example, one sales line with Total 10, Tax 1.6 and SigningFactor -1 gives
                // total -10 and tax -1.6. The receipt then gets Total 10, Tax 1.6 and
                // TotalExclusiveTax 8.4.
                Total = !total.HasValue ? default(decimal?) : -total;
                Tax = !tax.HasValue ? default(decimal?) : -tax;
                TotalExclusiveTax = !total.HasValue || !tax.HasValue ? default(decimal?) : -total - -tax;
                // Continuing the example, a tendered line of 12 with factor 1 gives a Balance of
                // -10 + 12 = 2, the amount of change due.
                Balance = !total.HasValue || !peripheryTotal.HasValue ? default(decimal?) : total + peripheryTotal;
            }
            catch (Exception ex)
            {
                throw;
            }
        }

        /// <summary>
        /// Builds one journal record per target account and tax code from the sales lines, with the
        /// cash account on the other side. This happens only when the company's accounting
        /// preferences request single entries. The records are committed into this session through
        /// a nested unit of work.
        /// </summary>
        protected void ExportReceipt()
        {
            try
            {
                using (var nestedUnitOfWork = Session.BeginNestedUnitOfWork())
                {
                    var ai = new AccountingInterface(nestedUnitOfWork);

                    var company = nestedUnitOfWork.GetNestedObject<Company>(Company);

                    // SetCompany returns the accounting preferences of the receipt's company.
                    // Without them, or in any other transfer mode, nothing is exported and the
                    // nested unit of work is disposed uncommitted.
                    var preferences = ai.SetCompany(nestedUnitOfWork, company);

                    if (preferences == null || preferences.CRTransferMode != CRTransferMode.SingleEntries)
                        return;

                    var costCenterNo = string.Empty;

                    // The user's cost center is applied to every record of this receipt.
                    if (User != null)
                        costCenterNo = User.CostCenterNo;

                    var helperRecords = new List<AccountingHelperRecord>();

                    foreach (var item in ItemSet)
                    {
                        // Validates every line, including periphery lines, though only sales lines
                        // produce records.
                        item.Validate();

                        if (item.IsInstanceOf(typeof(Item)))
                        {
                            var itemSource = item.ItemSource;

                            var seekAccount = string.Empty;
                            var seekTax = string.Empty;

                            // The account comes from the item source first, choosing by sign:
                            // revenue for positive totals and expense for negative ones, with the
                            // other account as fallback. If the line has no source or the source
                            // has neither, the cash settings are used in the same order.
                            if (item.Total > 0 && !string.IsNullOrEmpty(itemSource?.RevenueAccountNo))
                                seekAccount = itemSource.RevenueAccountNo;
                            else if (item.Total < 0 && !string.IsNullOrEmpty(itemSource?.ExpenseAccountNo))
                                seekAccount = itemSource.ExpenseAccountNo;
                            else if (item.Total < 0 && !string.IsNullOrEmpty(itemSource?.RevenueAccountNo))
                                seekAccount = itemSource.RevenueAccountNo;
                            else if (item.Total > 0 && !string.IsNullOrEmpty(itemSource?.ExpenseAccountNo))
                                seekAccount = itemSource.ExpenseAccountNo;

                            // A total of zero or null skips all source accounts and lands in the
                            // else branch, trying the expense account first.
                            if (string.IsNullOrEmpty(seekAccount))
                            {
                                if (item.Total > 0)
                                {
                                    seekAccount = preferences.CRRevenueAccountNo;
                                    if (string.IsNullOrEmpty(seekAccount)) seekAccount = preferences.CRExpenseAccountNo;
                                }
                                else
                                {
                                    seekAccount = preferences.CRExpenseAccountNo;
                                    if (string.IsNullOrEmpty(seekAccount)) seekAccount = preferences.CRRevenueAccountNo;
                                }
                            }

                            // An account of the form account@taxcode is split into its account
                            // part and a tax code used for grouping and as the tax key.
                            if (seekAccount.Contains("@"))
                            {
                                seekTax = seekAccount.SubstringAfter("@", StringComparison.Ordinal);
                                seekAccount = seekAccount.SubstringBefore("@", StringComparison.Ordinal);
                            }

                            if (!string.IsNullOrEmpty(seekAccount))
                            {
                                // Groups by account and tax code. The first line of each group
                                // sets the tax rate and cost center. For example, lines of 10 and
                                // 5 on the same account form one record of 15.
                                var helperRecord = helperRecords.Where(r =>
                                    r.AccountNo2 == seekAccount && r.TaxCode == seekTax).FirstOrDefault();

                                if (helperRecord == null)
                                {
                                    helperRecord = new AccountingHelperRecord
                                    {
                                        AccountNo1 = preferences.CRCashAccountNo,
                                        AccountNo2 = seekAccount,
                                        TaxCode = seekTax,
                                        Total = default(decimal),
                                        TotalExclusiveTax = default(decimal),
                                        Tax = default(decimal),
                                        TaxRate = itemSource?.TaxRate,
                                        CostCenterNo = costCenterNo,
                                        CostObjectNo = ""
                                    };

                                    helperRecords.Add(helperRecord);
                                }

                                helperRecord.Total = helperRecord.Total + item.Total;
                                helperRecord.TotalExclusiveTax = helperRecord.TotalExclusiveTax + item.TotalExclusiveTax;
                                helperRecord.Tax = helperRecord.Tax + item.Tax;
                            }
                        }
                    }

                    // The transaction number is set before Map and before any record is added.
                    ai.SetTransactionNo();

                    // Map may reshape the grouped list; records are created from its result.
                    helperRecords = ai.Map(helperRecords);

                    foreach (var helperRecord in helperRecords)
                    {
                        var record = ai.AddRecord();

                        record.Source = nestedUnitOfWork.GetNestedObject<Receipt>(this);
                        record.DocumentDate = CreationDate;
                        record.Currency = Currency.EUR;
                        // The receipt number, zero-padded to six digits (42 becomes "000042"),
                        // serves as both reference and document number. It must be set before
                        // export.
                        record.Reference = ReceiptNo.Value.ToString().PadLeft(6, '0');
                        record.DocumentNumber = record.Reference;

                        //behavior: signing using debit/credit, therefore: unsigned values
                        record.Amount = Math.Abs(helperRecord.Total.Value);
                        record.AmountExclusiveTax = Math.Abs(helperRecord.TotalExclusiveTax.Value);
                        record.TaxAmount = Math.Abs(helperRecord.Tax.Value);
                        record.TaxRate = helperRecord.TaxRate;

                        // A positive group debits the cash account and credits the target account,
                        // which carries the tax key. A zero or negative group swaps the sides,
                        // puts the tax key on the debit side and sets the cost signing factor to
                        // -1.
                        if (helperRecord.Total > 0)
                        {
                            record.DebitAccount = helperRecord.AccountNo1;
                            record.CreditAccount = helperRecord.AccountNo2;
                            record.CreditTaxKey = helperRecord.TaxCode;
                            record.CostSigningFactor = 1;
                        }
                        else
                        {
                            record.DebitAccount = helperRecord.AccountNo2;
                            record.DebitTaxKey = helperRecord.TaxCode;
                            record.CreditAccount = helperRecord.AccountNo1;
                            record.CostSigningFactor = -1;
                        }

                        record.DescriptionNumber = DescriptionNumber.Receipt;
                        record.CostCenter = helperRecord.CostCenterNo;
                        record.CostObject = helperRecord.CostObjectNo;
                        record.Description = record.DescriptionNumber.GetEnumCaption();
                        record.DocumentNumberRange = NumberRange.Receipt;
                    }

                    // Commits the records into this session; they are saved only with the outer
                    // transaction commit in Propagate.
                    nestedUnitOfWork.CommitChanges();
                }
            }
            catch (Exception ex)
            {
                throw;
            }
        }

        #endregion

        #endregion
    }
}
