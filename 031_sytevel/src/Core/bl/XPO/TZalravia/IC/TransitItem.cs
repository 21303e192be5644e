/*
 * Holds one persisted money line of an _InvoiceCase, stored in the parent table. Its amounts are
 * derived by Calculate from CalculationMode. Calculate sets Total and a SigningFactor of +1 or -1
 * for each known mode, then always sets Balance = Total - Received. Carry moves this item's open
 * Balance into a child item of a follow-up case and recalculates both; the child links back
 * through CarriedFrom. CalculateFromTZalravia only forwards to Calculate.
 */
using System.Linq;
using DevExpress.Xpo;
using NLog;
using sytevel.Common.Core.Xpo.Attributes;
using sytevel.Common.Extensions;
using sytevel.Core.bl.XPO.TZalravia.Attributes;
using DBObjectTypeAttribute = sytevel.Core.bl.XPO.TZalravia.Attributes.DBObjectTypeAttribute;
using sytevel.Core.bl.XPO.TZalravia.IC.Enumerations;

namespace sytevel.Core.bl.XPO.TZalravia.IC
{
    [EntityChild(typeof(_InvoiceCase), "InvoiceCase")]
    [MapInheritance(MapInheritanceType.ParentTable)]
    [DBObjectType(ClassID = "55")]
    public class TransitItem : _TransitItem
    {
        /// <summary>
        /// Calculate and Carry write debug traces of the computed values and of the carried item
        /// ids.
        /// </summary>
        private static readonly Logger _logger = LogManager.GetCurrentClassLogger();

        public void CalculateFromTZalravia()
        {
            Calculate();
        }

        public TransitItem(Session session) : base(session)
        {
        }

        #region Persistent Properties

        TransitItemCalculationMode calculationMode;

        [Persistent("CalculationMode")]
        public TransitItemCalculationMode CalculationMode
        {
            get => calculationMode;
            set => SetPropertyValue(nameof(CalculationMode), ref calculationMode, value);
        }

        string description;

        [Persistent("Description")]
        [Size(35)]
        public string Description
        {
            get => description;
            set => SetPropertyValue(nameof(Description), ref description, value);
        }

        int? signingFactor;

        [Persistent("SigningFactor")]
        public int? SigningFactor
        {
            get => signingFactor;
            set => SetPropertyValue(nameof(SigningFactor), ref signingFactor, value);
        }

        double? percentage;

        [Persistent("Percentage")]
        public double? Percentage
        {
            get => percentage;
            set => SetPropertyValue(nameof(Percentage), ref percentage, value);
        }

        decimal? amount;

        [Persistent("Amount")]
        public decimal? Amount
        {
            get => amount;
            set => SetPropertyValue(nameof(Amount), ref amount, value);
        }

        double? quantity;

        [Persistent("Quantity")]
        public double? Quantity
        {
            get => quantity;
            set => SetPropertyValue(nameof(Quantity), ref quantity, value);
        }

        decimal? total;

        [Persistent("Total")]
        public decimal? Total
        {
            get => total;
            set => SetPropertyValue(nameof(Total), ref total, value);
        }

        decimal? received;

        [Persistent("Received")]
        public decimal? Received
        {
            get => received;
            set => SetPropertyValue(nameof(Received), ref received, value);
        }

        decimal? balance;

        [Persistent("Balance")]
        public decimal? Balance
        {
            get => balance;
            set => SetPropertyValue(nameof(Balance), ref balance, value);
        }

        /// <summary>
        /// Eigenanteil_ambulant mode reads its co-payment figures from this case, so Calculate in
        /// that mode needs it to be set.
        /// </summary>
        _InvoiceCase invoiceCase;

        [Association]
        public _InvoiceCase InvoiceCase
        {
            get => invoiceCase;
            set => SetPropertyValue(nameof(InvoiceCase), ref invoiceCase, value);
        }

        /// <summary>
        /// Points to the item whose balance was carried into this one; Carry searches the target
        /// case by this link to reuse an earlier child.
        /// </summary>
        TransitItem carriedFrom;

        [Association]
        public TransitItem CarriedFrom
        {
            get => carriedFrom;
            set => SetPropertyValue(nameof(CarriedFrom), ref carriedFrom, value);
        }

        /// <summary>
        /// Reverse side of the CarriedFrom association: the items that were carried from this one.
        /// </summary>
        [Association]
        private XPCollection<TransitItem> _CarriedByCollection => GetCollection<TransitItem>(nameof(_CarriedByCollection));


        #endregion


        /// <summary>
        /// Zeroes every numeric field after the base defaults. Lifted decimal arithmetic turns any
        /// null operand into null, so without this a new item would get a null Total or Balance in
        /// Calculate and Carry.
        /// </summary>
        protected override void Default()
        {
            base.Default();
            Quantity = 0;
            SigningFactor = 0;
            Percentage = 0;
            Amount = 0;
            Total = 0;
            Received = 0;
            Balance = 0;


        }

        public void Calculate()
        {
            if (CalculationMode == TransitItemCalculationMode.Eigenanteil_AHB || CalculationMode == TransitItemCalculationMode.Eigenanteil_HV)
            {
                // Null, zero or negative Quantity counts as 1, since null > 0 is false. For
                // example, Quantity null with Amount 12 gives Total 12, and Quantity 2.5 gives 30.
                var quantity = 1m;

                if (Quantity > 0)
                    quantity = (decimal)Quantity;

                Total = quantity * Amount;
                SigningFactor = -1;
            }
            else if (CalculationMode == TransitItemCalculationMode.Eigenanteil_ambulant)
            {

                // A prescription case forces Quantity to 0, and an EAP case copies its multiplier
                // and amount. In both cases Received and Total then come from the case's
                // co-payment totals, not from Amount.
                if (InvoiceCase is _InsurancePrescription)
                {
                    Quantity = 0;
                }
                else if (InvoiceCase is _InsuranceEAP prescription)
                {
                    Quantity = prescription.CoPaymentMultiplier == null ? (double?)null : prescription.CoPaymentMultiplier.Value;
                    Percentage = 0;
                    Amount = prescription.CoPaymentAmount;
                }

                Received = InvoiceCase.CoPaymentReceived;
                Total = InvoiceCase.CoPaymentTotal;
                        
                SigningFactor = -1;
            }
            else if (CalculationMode == TransitItemCalculationMode.Auslagen)
            {
                var quantity = 1m;

                if (Quantity > 0)
                    quantity = (decimal)Quantity;

                Total = quantity * Amount;
                SigningFactor = 1;
            }
            else if (CalculationMode == TransitItemCalculationMode.Reisekosten)
            {
                // Travel costs and carried amounts ignore Quantity and differ only in sign.
                Total = Amount;
                SigningFactor = 1;
            }
            else if (CalculationMode == TransitItemCalculationMode.Uebertrag)
            {
                Total = Amount;
                SigningFactor = -1;
            }
            // Runs for every mode; a mode not listed above keeps its previous Total. For example,
            // Total 25 and Received 5 give Balance 20.
            Balance = Total - Received;

            _logger.Debug($"{this} Calculate -> Total: '{Total}', Amount: '{Amount}', Quantity: '{Quantity}', Received: '{Received}', SigningFactor: '{SigningFactor}, Percentage: '{Percentage}', CalculationMode: '{CalculationMode.GetEnumCaption()}'");
        }

        public void Carry(SimpleTransitCase transitCase)
        {
            // Reuses the item already carried from this one to the follow-up case, so carrying again
            // adds to it instead of creating a duplicate.
            var child = transitCase.TransitItemSet.Where(t => t.CarriedFrom == this).FirstOrDefault();

            if (child == null)
            {
                // A new child gets mode Auslagen and this Description, or the caption of this
                // item's mode when the Description is empty, and it takes the opposite sign.
                child = transitCase.AddTransitItem(TransitItemCalculationMode.Auslagen, Description);

                if (string.IsNullOrEmpty(child.Description))
                    child.Description = CalculationMode.GetEnumCaption();

                child.CarriedFrom = this;
                child.SigningFactor = -SigningFactor;

                _logger.Debug($"Carry -> '{UOID}', neues TransitItem erstellt: '{child.UOID}'");
            }
            else
                _logger.Debug($"Carry -> '{UOID}', bestehendes TransitItem gefunden: '{child.UOID}'");


            // Moves the open balance. With Total 30 and Received 10, Balance is 20: the child's
            // Amount grows by 20 and Received becomes 30, so this item's Calculate then yields
            // Balance 0. In Eigenanteil_ambulant mode, however, Calculate reloads Received from
            // the invoice case. A repeated Carry adds only the newly opened balance to the same
            // child.
            child.Amount = child.Amount + Balance;
            Received = Received + Balance;
            child.Calculate();
            Calculate();
        }
    }
}
