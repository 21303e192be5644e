/*
 * Abstract prescription base that adds a persisted InsuranceNo and a check on the first
 * Einzelfallnachweis record. The check runs as a validation rule in flow state 1, unless 1 is also
 * the final state. It reports when that first record lies further after the issue date than its
 * price list allows and has no Begruendung.
 */
using sytevel.Common;
using sytevel.Common.Core.Xpo;
using DevExpress.Xpo;
using System.Linq;
using sytevel.Common.Data.Enumerations;
using sytevel.Common.Data.Abstractions;
using sytevel.Common.Extensions;
using sytevel.Core.bl.XPO.TZalravia.RS;
using sytevel.Core.bl.XPO.TZalravia.Attributes;
using sytevel.Core.bl.XPO.TZalravia.RS.Enumerations;

namespace sytevel.Core.bl.XPO.TZalravia.IC
{
    [MapInheritance(MapInheritanceType.ParentTable)]
    [DBObjectType(ClassID = "5113")]
    public abstract class _AccidentInsurancePrescription : _Prescription
    {
        string insuranceNo;

        /// <summary>
        /// The rule is added only for the intermediate state 1, so a flow whose maximum state is 1
        /// never gets it.
        /// </summary>
        protected override void OnBuildVerifyCaseRules(int flowState)
        {
            base.OnBuildVerifyCaseRules(flowState);

            if (flowState == 1 && flowState != FlowMaxState)
                this.AddValidationRule("Einzelfallnachweise", () => VerifyEinzelfallnachweis());
        }
        public _AccidentInsurancePrescription(Session session)
            : base(session)
        {
        }
        #region Persistent Properties

        [Persistent("InsuranceNo")]
        [Size(20)]
        public string InsuranceNo
        {
            get => insuranceNo;
            set => SetPropertyValue(nameof(InsuranceNo), ref insuranceNo, value);
        }

        #endregion

        /// <summary>
        /// Records are required exactly when IsCaseOfAbrechnungsdienst returns true.
        /// </summary>
        public override bool IsEinzelfallnachweiseErforderlich()
            => IsCaseOfAbrechnungsdienst();


        /// <summary>
        /// Returns string.Empty when there are no records or the check passes, and returns the
        /// message text otherwise.
        /// </summary>
        string VerifyEinzelfallnachweis()
        {
            if (!Einzelfallnachweise.Any())
                return string.Empty;

            var firstEinzelfallnachweis = Einzelfallnachweise.OrderBy(e => e.Datum).FirstOrDefault();
            // Only the earliest record by Datum is checked. With no Preisliste, both values are
            // null, the lifted comparison is false, and the check passes.
            var daysBetweenPlanAndTherapyStart = firstEinzelfallnachweis.Preisliste?.DayCalculator.Calculate(Company, CreationDate.Value, firstEinzelfallnachweis.Datum.Value);
            int? maxDaysAfterTherapyStart = firstEinzelfallnachweis.Preisliste?.MaxDaysAfterTherapyStart;

            // For example, with a maximum of 14 days, a gap of 20 days and an empty Begruendung,
            // the message is returned. Filling in Begruendung lets the same gap pass.
            if (daysBetweenPlanAndTherapyStart > maxDaysAfterTherapyStart && maxDaysAfterTherapyStart != null && string.IsNullOrEmpty(firstEinzelfallnachweis.Begruendung))
            {
                return string.Format("Der Abstand zwischen Ausstellungsdatum '{0}' und dem ersten Einzelfallnachweis '{1}' ist größer als '{2}' Tage.", CreationDate?.ToShortDateString(), firstEinzelfallnachweis?.DisplayCaption, firstEinzelfallnachweis?.Preisliste?.MaxDaysAfterTherapyStart);
            }
            else
                return string.Empty;
        }
    }
}
