/*
 * Insurance EAP record whose IsZuzahlungErforderlich always returns true, and whose Calculate sets
 * the copayment total, balance and code after the base calculation has run. The total is the
 * percentage copayment, the balance is the total minus the amount received, and the code is chosen
 * from the total. The results are logged at debug level.
 */
using sytevel.Core.bl.XPO.TZalravia.Attributes;
using sytevel.Core.bl.XPO.TZalravia.Enumerations;
using DevExpress.Xpo;
using DevExpress.Data.Filtering;

using NLog;

namespace sytevel.Core.bl.XPO.TZalravia.IC
{
    [MapInheritance(MapInheritanceType.ParentTable)]
    [DBObjectType(ClassID = "511121")]
    public class InsuranceEAP : _InsuranceEAP
    {
        private static readonly Logger _logger = LogManager.GetCurrentClassLogger();

        public InsuranceEAP(DevExpress.Xpo.Session session) : base(session) { }

        public override bool IsZuzahlungErforderlich()
        {
            return true;
        }

        public override void Calculate(bool isCallback)
        {
            base.Calculate(isCallback);

            var copayment = default(decimal);

            // Berechnung der Zuzahlung
            copayment = this.GetProzentualeZuzahlung();
            // The total has to be set before the balance below is derived from it. For example,
            // 12.50 due with 5.00 received leaves a balance of 7.50.
            this.CoPaymentTotal = copayment;

            // Zuzahlung noch zu bezahlen
            this.CoPaymentBalance = this.CoPaymentTotal - this.CoPaymentReceived;

            // A positive total raises only codes whose integer value is below 2 to Obligatory, and
            // leaves higher codes as they are. A zero or negative total always becomes
            // Unnecessary.
            if (copayment > decimal.Zero && (int)this.CoPaymentCode < 2)
            {
                this.CoPaymentCode = Enumerations.CoPaymentCode.Obligatory;
            }
            else if (copayment <= decimal.Zero)
            {
                this.CoPaymentCode = Enumerations.CoPaymentCode.Unnecessary;
            }

            _logger.Debug("{0} Calculate -> CoPaymentTotal: '{1}', CoPaymentReceived: '{2}', CoPaymentBalance: '{3}'", this, CoPaymentTotal, CoPaymentReceived, CoPaymentBalance);
        }
    }
}
