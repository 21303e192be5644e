/*
 * Defines a transit invoice case that can't be scheduled and defaults its Verarbeitungskennzeichen
 * to Regelabrechnung. It links back to an originating invoice case through Ursprungsbeleg. Its
 * deadline check applies only to Zuzahlungsforderung cases whose origin is an
 * InsurancePrescription2020 of kind Erstverordnung or Folgeverordnung. The deadline comes from
 * that prescription's last appointment. The check throws when the clearing date lies past the
 * deadline, or today's date if the case is not yet cleared.
 */
using DevExpress.Xpo;
using NLog;
using sytevel.Common.Extensions;
using sytevel.Core.bl.XPO.TZalravia.Attributes;
using sytevel.Core.bl.XPO.TZalravia.DI;
using sytevel.Core.bl.XPO.TZalravia.IC.Enumerations;
using sytevel.Model.Data.Abstractions.Kartei.Enumerations;
using System;

namespace sytevel.Core.bl.XPO.TZalravia.IC
{
    [MapInheritance(MapInheritanceType.ParentTable)]
    [DBObjectType(ClassID = "514")]
    public class SimpleTransitCase : _InvoiceCase
    {
        public SimpleTransitCase(DevExpress.Xpo.Session session)
            : base(session)
        {
            // Scheduling is switched off from construction on, for every instance of this type.
            this.allowScheduling = false;
        }

        protected override void Default()
        {
            base.Default();
            this.Verarbeitungskennzeichen = Verarbeitungskennzeichen.Regelabrechnung;
        }

        /// <summary>
        /// Delegates to the base check only when the pay master is an Insurance; any other pay
        /// master, or none, gives false.
        /// </summary>
        public override bool IsCaseOfAbrechnungsdienst()
        {
            bool bResult = false;

            if ((this.PayMaster != null) && this.PayMaster.IsInstanceOf(typeof(Insurance)))
                bResult = base.IsCaseOfAbrechnungsdienst();

            return bResult;
        }

        /// <summary>
        /// Reference to the originating case; PruefeVerjaehrungsfrist reads it to find the
        /// prescription whose appointments set the deadline.
        /// </summary>
        [Association]
        public _InvoiceCase Ursprungsbeleg
        {
            get
            {
                return this.ursprungsbeleg;
            }
            set
            {
                base.SetPropertyValue<_InvoiceCase>("Ursprungsbeleg", ref this.ursprungsbeleg, value);
            }
        }

        private _InvoiceCase ursprungsbeleg;

        private static readonly NLog.Logger logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Returns without any check when the Verarbeitungskennzeichen differs or when the origin
        /// is not an InsurancePrescription2020.
        /// </summary>
        public override void PruefeVerjaehrungsfrist()
        {
            if (this.Verarbeitungskennzeichen == Verarbeitungskennzeichen.Zuzahlungsforderung && this.Ursprungsbeleg.IsInstanceOf<InsurancePrescription2020>())
            {
                var hmrCase = (InsurancePrescription2020)this.Ursprungsbeleg;
                if ((hmrCase.Verordnungsart == Verordnungsart.Erstverordnung) ||
                    (hmrCase.Verordnungsart == Verordnungsart.Folgeverordnung))
                {
                    DateTime? lastTreatmentDate = hmrCase.GetLetzterTermin();
                    // The deadline is the month end of the last appointment, moved nine months on
                    // and snapped to month end again. For example, 14 April gives 30 April, which
                    // becomes 30 January and then 31 January. The second EndOfMonth covers months
                    // that are longer than the starting one.
                    DateTime? deadline = (!lastTreatmentDate.HasValue ? null : new DateTime?((lastTreatmentDate.GetValueOrDefault().EndOfMonth().AddMonths(9).EndOfMonth())));

                    logger.Debug("PruefeVerjaehrungsfrist - Fallnummer: '{0}', Verarbeitungskennzeichen: '{1}, 'Vergleichsdatum: '{2}', Letzter Termin: '{3}'",
                                 this.UserKey,
                                 this.Verarbeitungskennzeichen,
                                 deadline,
                                 lastTreatmentDate);

                    // A prescription without any appointment has no deadline, so the check passes.
                    if (deadline != null)
                    {
                        // A cleared case is judged by its clearing date. An uncleared one is
                        // judged by today, so it fails as soon as the deadline has passed, even
                        // before clearing.
                        if (this.ClearingDate != null)
                        {
                            // The comparison is strictly greater, so clearing on the deadline
                            // itself is accepted.
                            if (this.ClearingDate > deadline)
                                throw new InvalidOperationException("Die Verordnung muss vor der Verjährungsfrist '" + (deadline == null ? null : deadline.Value.ToString("dd.MM.yyyy")) + "' abgerechnet werden." + Environment.NewLine + Environment.NewLine + "Betroffene Vo: " + base.DisplayCaption + ".");
                        }
                        else
                        {
                            if (DateTime.Today > deadline)
                                throw new InvalidOperationException("Die Verordnung muss vor der Verjährungsfrist '" + (deadline == null ? null : deadline.Value.ToString("dd.MM.yyyy")) + "' abgerechnet werden." + Environment.NewLine + Environment.NewLine + "Betroffene Vo: " + base.DisplayCaption + ".");
                        }
                    }
                }
            }
        }
    }
}
