/*
 * Runs a cash-register closing as a wizard object that is never saved. Assigning a Closing gathers
 * the periphery items of all its receipts into per-type ClosingResultItems, totals them and
 * proposes the cash on hand. The user then enters the counted cash and either a drawing or the new
 * cash amount, which OnPropertyChanged keeps in step. Validate checks the three input steps in
 * order. Execute commits the difference and drawing receipts in one transaction, then books the
 * new cash amount as its own receipt in a second transaction.
 */
namespace sytevel.Core.bl.XPO.TZalravia.CR
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    using DevExpress.Xpo;

    using global::sytevel.Common.Core.Xpo;
    using global::sytevel.Common.Extensions;

    [NonPersistent]
    public class ClosingAssistant : NonPersistentEntity
    {
        #region Private Fields

        /// <summary>
        /// Counted cash entered by the user; Calculate first sets it to the computed CashAmount as
        /// a proposal.
        /// </summary>
        private decimal? currentCashAmount;
        /// <summary>
        /// Signed sum of the Cash-type result items, i.e. the cash the receipts account for.
        /// </summary>
        private decimal? cashAmount;
        /// <summary>
        /// CurrentCashAmount minus CashAmount; Execute books a nonzero value as a difference
        /// receipt.
        /// </summary>
        private decimal? remainingAmount;
        /// <summary>
        /// Cash to take out; Execute books it as a negative periphery item.
        /// </summary>
        private decimal? cashDrawingAmount;
        /// <summary>
        /// Cash left after the drawing; Execute books it as a positive periphery item in a separate
        /// transaction.
        /// </summary>
        private decimal? newCashAmount;
        /// <summary>
        /// Signed sum of the totals of all result items, across all item types.
        /// </summary>
        private decimal? totalAmount;

        /// <summary>
        /// Filled once by Calculate; Calculate uses its emptiness to decide whether to aggregate.
        /// </summary>
        private XPCollection<ClosingResultItem> closingResultItems;

        private Closing closing;

        #endregion

        #region C-Tors

        public ClosingAssistant(Session session)
            : base(session)
        {
        }

        #endregion

        #region Public Properties

        [NonPersistent]
        public decimal? CurrentCashAmount
        {
            get
            {
                return this.currentCashAmount;
            }
            set
            {
                SetPropertyValue("CurrentCashAmount", ref this.currentCashAmount, value);
            }
        }

        [NonPersistent]
        public decimal? CashAmount
        {
            get
            {
                return this.cashAmount;
            }
            set
            {
                SetPropertyValue("CashAmount", ref this.cashAmount, value);
            }
        }

        [NonPersistent]
        public decimal? RemainingAmount
        {
            get
            {
                return this.remainingAmount;
            }
            set
            {
                SetPropertyValue("RemainingAmount", ref this.remainingAmount, value);
            }
        }

        [NonPersistent]
        public decimal? CashDrawingAmount
        {
            get
            {
                return this.cashDrawingAmount;
            }
            set
            {
                SetPropertyValue("CashDrawingAmount", ref this.cashDrawingAmount, value);
            }
        }

        [NonPersistent]
        public decimal? NewCashAmount
        {
            get
            {
                return this.newCashAmount;
            }
            set
            {
                SetPropertyValue("NewCashAmount", ref this.newCashAmount, value);
            }
        }

        [NonPersistent]
        public decimal? TotalAmount
        {
            get
            {
                return this.totalAmount;
            }
            set
            {
                SetPropertyValue("TotalAmount", ref this.totalAmount, value);
            }
        }

        /// <summary>
        /// Created on first access with loading disabled (the false argument), so it holds only the
        /// items Calculate adds and nothing read from the database.
        /// </summary>
        public XPCollection<ClosingResultItem> ClosingResultItems
        {
            get
            {
                if (this.closingResultItems == null)
                {
                    this.closingResultItems = new XPCollection<ClosingResultItem>(this.Session, false);
                }

                return this.closingResultItems;
            }
        }

        [NonPersistent]
        public Closing Closing
        {
            get
            {
                return this.closing;
            }
            set
            {
                SetPropertyValue("Closing", ref this.closing, value);
            }
        }

        #endregion

        #region Protected Methods

        /// <summary>
        /// CashDrawingAmount and NewCashAmount derive each other from CurrentCashAmount. Example:
        /// current 500, drawing 300 gives new 200, and entering new 200 gives drawing 300; a new
        /// current amount keeps the drawing and derives the new cash again. The
        /// echoed assignment sets the value that just raised the event, which SetPropertyValue is
        /// expected to ignore as unchanged, so the pair does not loop.
        /// </summary>
        protected override void OnPropertyChanged(string propertyName, object oldValue, object newValue)
        {
            base.OnPropertyChanged(propertyName, oldValue, newValue);

            switch (propertyName)
            {
                case "Closing":
                case "CurrentCashAmount":
                    // Calculate runs first because it may set CurrentCashAmount from the receipts,
                    // and the new cash is then derived from that value.
                    Calculate();
                    this.NewCashAmount = this.CurrentCashAmount - this.CashDrawingAmount;
                    break;
                case "CashDrawingAmount":
                    this.NewCashAmount = this.CurrentCashAmount - this.CashDrawingAmount;
                    break;
                case "NewCashAmount":
                    this.CashDrawingAmount = this.CurrentCashAmount - this.NewCashAmount;
                    break;
                default:
                    break;
            }
        }

        #endregion

        #region Private Methods

        private void Calculate()
        {
            try
            {
                // Aggregation runs only while the collection is empty. Once it has items, only
                // RemainingAmount is recomputed. This covers the re-entrant call from the
                // CurrentCashAmount assignment below, and it also means that choosing another
                // Closing does not rebuild the list.
                if (this.Closing != null && 
                    this.ClosingResultItems.Count() == 0)
                {
                    List<ClosingResultItem> closingResultItems = new List<ClosingResultItem>();

                    foreach (Receipt receipt in this.Closing.ReceiptSet)
                    {
                        foreach (_Item item in receipt.ItemSet)
                        {
                            // Only periphery items are summed; items of other types on the
                            // receipts are skipped.
                            if (item.IsInstanceOf(typeof(PeripheryItem)))
                            {
                                // Groups by ItemType with a linear search. TaxRate comes from the
                                // first item of each type, and later items only add to the sums.
                                // Amounts are multiplied by SigningFactor, so with PeripheryItem's
                                // default factor 1, cash items of 100 and -30 give a Cash total of
                                // 70.
                                ClosingResultItem resultItem = closingResultItems.Where(i => i.ItemType == item.ItemType).FirstOrDefault();
                                if (resultItem == null)
                                {
                                    ClosingResultItem closingResultItem = new ClosingResultItem(this.Session)
                                    {
                                        ItemType = item.ItemType,
                                        Total = item.Total * item.SigningFactor,
                                        Tax = item.Tax * item.SigningFactor,
                                        TotalExclusiveTax = item.TotalExclusiveTax * item.SigningFactor,
                                        TaxRate = item.TaxRate,
                                    };
                                    closingResultItems.Add(closingResultItem);
                                }
                                else
                                {
                                    // Lifted decimal arithmetic: if either operand is null, the
                                    // running sum becomes null.
                                    resultItem.Total += (item.Total * item.SigningFactor);
                                    resultItem.Tax += (item.Tax * item.SigningFactor);
                                    resultItem.TotalExclusiveTax += (item.TotalExclusiveTax * item.SigningFactor);
                                }
                            }
                        }
                    }

                    // Sorted by the ItemType enum value before being added. Each row is locked
                    // read-only so the summary cannot be edited.
                    List<ClosingResultItem> orderedClosingResultItems = closingResultItems.OrderBy(i => i.ItemType).ToList();
                    foreach (ClosingResultItem i in orderedClosingResultItems)
                    {
                        i.SetReadOnly(true);
                        this.ClosingResultItems.Add(i);
                    }

                    // Enumerable.Sum over decimal? skips null totals and gives 0 for an empty
                    // collection.
                    this.TotalAmount = this.ClosingResultItems.Sum(i => i.Total);
                    this.CashAmount = this.ClosingResultItems.Where(i => i.ItemType == Enumerations.ItemType.Cash).Sum(i => i.Total);
                    // This assignment re-enters OnPropertyChanged and Calculate. By then the
                    // collection is filled, so RemainingAmount becomes 0. For example, cash of 500
                    // proposes a counted 500, and entering 480 later gives -20.
                    this.CurrentCashAmount = this.CashAmount;
                }

                // Null if either amount is null; positive when more cash was counted than the
                // receipts account for.
                this.RemainingAmount = this.CurrentCashAmount - this.CashAmount;
            }
            catch (Exception)
            {
                throw;
            }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Runs the three step checks in order after the base checks, so the first failing step
        /// throws.
        /// </summary>
        public override void ValidateLegacy()
        {
            base.ValidateLegacy();
            this.Validate(1);
            this.Validate(2);
            this.Validate(3);
        }

        /// <summary>
        /// Step 1 needs a Closing and a computed cash amount. Step 2 needs a counted amount and a
        /// difference. Step 3 needs both the drawing and the new amount. Other step numbers check
        /// nothing. Missing user input in steps 2 and 3 throws ArgumentException; the other
        /// failures throw InvalidOperationException.
        /// </summary>
        public void Validate(int step)
        {
            try
            {
                switch (step)
                {
                    case 1:
                        if (this.Closing == null)
                        {
                            throw new InvalidOperationException($"Es wurde kein Abschluss ausgewählt.");
                        }

                        if (!this.CashAmount.HasValue)
                        {
                            throw new InvalidOperationException($"Der Bargeldbestand konnte nicht ermittelt werden.");
                        }

                        break;
                    case 2:
                        if (!this.CurrentCashAmount.HasValue)
                        {
                            throw new ArgumentException($"Bitte geben Sie den aktuellen Bargeldbestand ein.");
                        }

                        if (!this.RemainingAmount.HasValue)
                        {
                            throw new ArgumentException($"Der Differenzbetrag konnte nicht ermittelt werden.");
                        }

                        break;
                    case 3:
                        if (!this.CashDrawingAmount.HasValue || !this.NewCashAmount.HasValue)
                        {
                            throw new ArgumentException($"Bitte geben Sie einen Entnahmebetrag oder den neuen Bargeldbestand ein.");
                        }

                        // Both sides are rounded to cents first, so a drawing of 500.004 against
                        // 500.00 passes while 500.01 fails. The comparison relies on step 2 having
                        // confirmed that CurrentCashAmount has a value.
                        if (Math.Round(this.CashDrawingAmount.Value, 2) > Math.Round(this.CurrentCashAmount.Value, 2))
                        {
                            throw new InvalidOperationException($"Der Entnahmebetrag kann nicht größer als der Bargeldbestand sein.");
                        }

                        if (Math.Round(this.NewCashAmount.Value, 2) > Math.Round(this.CurrentCashAmount.Value, 2))
                        {
                            throw new InvalidOperationException($"Der neue Bargeldbestand kann nicht größer als der aktuelle Bargeldbestand sein.");
                        }

                        break;
                    default:
                        break;
                }
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Starts a transaction only when none is open. On any exception it rolls back the open
        /// transaction and rethrows.
        /// </summary>
        public void Execute()
        {
            try
            {
                if (!this.Session.InTransaction)
                {
                    this.Session.BeginTransaction();
                }

                // Validation runs before the nested unit of work is opened, so a failing check
                // throws before any receipt is created.
                base.Validate();

                #region Sicherer Bestandteil

                // Receipts are created in a nested unit of work and reach the session only through
                // CommitChanges. Objects from the outer session are brought in with
                // GetNestedObject, so the receipts reference objects of the same unit of work.
                using (NestedUnitOfWork unitOfWork = this.Session.BeginNestedUnitOfWork())
                {
                    Closing closing = unitOfWork.GetNestedObject<Closing>(this.Closing);

                    // A nonzero difference, for example counted 480 against 500, is booked as one
                    // Item priced at the difference.
                    if (this.RemainingAmount != 0)
                    {
                        // Reuses an inactive item source with this key, or creates one in this
                        // unit of work if none is found. Its price is overwritten with the current
                        // difference each time.
                        ItemSource itemSource = new XPQuery<ItemSource>(unitOfWork).Where(i => i.UserKey == "DIFF%" && i.IsInactive == true).FirstOrDefault();
                        if (itemSource == null)
                        {
                            itemSource = new ItemSource(unitOfWork)
                            {
                                UserKey = "DIFF%",
                                Caption = "Differenzbetrag",
                                IsPriceEditable = true,
                                IsInactive = true,
                            };
                        }

                        itemSource.PricePerUnit = this.RemainingAmount;

                        Receipt receipt = new Receipt(unitOfWork);
                        if (this.Closing.Company != null)
                        {
                            receipt.Company = unitOfWork.GetNestedObject(this.Closing.Company);
                        }
                        if (this.Closing.User != null && receipt.User == null)
                        {
                            receipt.User = (global::sytevel.Core.bl.XPO.TZalravia.DI.Provider)unitOfWork.GetNestedObject(this.Closing.User);
                        }

                        // When the added Item gets this source, Item copies its caption, price and
                        // tax rate and computes its totals.
                        receipt.AddItem<Item>(itemSource);
                        receipt.Propagate(1);
                        receipt.Propagate(1);
                    }

                    // A drawing is booked with its amount negated. PeripheryItem then captions it
                    // as a withdrawal, because its signed total is negative.
                    if (this.CashDrawingAmount.HasValue && this.CashDrawingAmount != 0)
                    {
                        Receipt receipt = new Receipt(unitOfWork);
                        if (this.Closing.Company != null)
                        {
                            receipt.Company = unitOfWork.GetNestedObject(this.Closing.Company);
                        }
                        if (this.Closing.User != null && receipt.User == null)
                        {
                            receipt.User = (global::sytevel.Core.bl.XPO.TZalravia.DI.Provider)unitOfWork.GetNestedObject(this.Closing.User);
                        }

                        receipt.Propagate(1);
                        // Uses a periphery item the receipt already has after Propagate, and
                        // otherwise adds one, so the amount is set on that first periphery item.
                        PeripheryItem periheryItem = receipt.PeripheryItemSet.FirstOrDefault() as PeripheryItem;
                        if (periheryItem == null)
                        {
                            periheryItem = receipt.AddItem<PeripheryItem>();
                        }
                        periheryItem.Total = -this.CashDrawingAmount;
                        receipt.Propagate(1);
                    }

                    // The closing is propagated after both receipts exist in the nested unit of
                    // work.
                    closing.Propagate(1);

                    unitOfWork.CommitChanges();
                }

                // The first transaction commits before the new cash receipt is built, so a failure
                // in the second part cannot undo the difference and drawing receipts.
                this.Session.CommitTransaction();

                #endregion

                // The new cash is booked with a positive total, which PeripheryItem captions as a
                // deposit. For example, current 500 with drawing 300 books -300 in the first part
                // and +200 here.
                if (!this.NewCashAmount.IsNull())
                {
                    if (!this.Session.InTransaction)
                    {
                        this.Session.BeginTransaction();
                    }

                    using (NestedUnitOfWork unitOfWork = this.Session.BeginNestedUnitOfWork())
                    {
                        Receipt receipt = new Receipt(unitOfWork);
                        if (this.Closing.Company != null)
                        {
                            receipt.Company = unitOfWork.GetNestedObject(this.Closing.Company);
                        }
                        if (this.Closing.User != null && receipt.User == null)
                        {
                            receipt.User = (global::sytevel.Core.bl.XPO.TZalravia.DI.Provider)unitOfWork.GetNestedObject(this.Closing.User);
                        }

                        receipt.Propagate(1);
                        PeripheryItem periheryItem = receipt.PeripheryItemSet.FirstOrDefault() as PeripheryItem;
                        if (periheryItem == null)
                        {
                            periheryItem = receipt.AddItem<PeripheryItem>();
                        }
                        periheryItem.Total = this.NewCashAmount;
                        receipt.Propagate(1);

                        unitOfWork.CommitChanges();
                    }

                    this.Session.CommitTransaction();
                }
            }
            catch (Exception)
            {
                this.Session.RollbackTransaction();
                throw;
            }
        }

        #endregion
    }
}
