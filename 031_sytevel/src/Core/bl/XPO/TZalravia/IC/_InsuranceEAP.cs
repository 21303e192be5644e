/*
 * Abstract base for insurance cases. It persists a permission type plus a co-payment amount and
 * multiplier, and defaults them to 0, 1 and an unknown prescription level. GetProzentualeZuzahlung
 * weights the quantities of all Leistungsvorlagen and charges the amount, rounded to cents, once
 * per unit. The multiplier caps the number of units charged.
 */
using System;
using System.Linq;
using DevExpress.Xpo;
using NLog;
using sytevel.Common.Core.Xpo.Converters;
using sytevel.Common.Core.Xpo.Extensions;
using sytevel.Core.bl.XPO.TZalravia.Attributes;
using sytevel.Core.bl.XPO.TZalravia.DI;
using sytevel.Core.bl.XPO.TZalravia.IC.Enumerations;
using sytevel.Core.bl.XPO.TZalravia.RS;

namespace sytevel.Core.bl.XPO.TZalravia.IC
{
    [MapInheritance(MapInheritanceType.ParentTable)]
    [DBObjectType(ClassID = "51112")]
    public abstract class _InsuranceEAP : _InsuranceInvoiceCase
    {
        private static readonly NLog.Logger _logger = NLog.LogManager.GetCurrentClassLogger();

        public _InsuranceEAP(DevExpress.Xpo.Session session) : base(session) { }

        #region _Persistent Properties

        /// <summary>
        /// Stored as a one-character string through the enum converter.
        /// </summary>
        [ValueConverter(typeof(EnumStringValueConverter<InsurancePermissionType302>))]
        [Persistent("InsurancePermissionType"), Size(1)]
        public InsurancePermissionType302 InsurancePermissionType
        {
            get { return this.insurancePermissionType; }
            set { SetPropertyValue<InsurancePermissionType302>("InsurancePermissionType", ref this.insurancePermissionType, value); }
        }

        private InsurancePermissionType302 insurancePermissionType;

        [Persistent("CoPaymentAmount")]
        public decimal? CoPaymentAmount
        {
            get { return this.coPaymentAmount; }
            set { SetPropertyValue<decimal?>("CoPaymentAmount", ref this.coPaymentAmount, value); }
        }

        private decimal? coPaymentAmount;

        [Persistent("CoPaymentMultiplier")]
        public int? CoPaymentMultiplier
        {
            get { return this.coPaymentMultiplier; }
            set { SetPropertyValue<int?>("CoPaymentMultiplier", ref this.coPaymentMultiplier, value); }
        }

        private int? coPaymentMultiplier;

        #endregion

        #region Initialization & Calculation

        protected override void Default()
        {
            try
            {
                base.Default();

                // Defaults run after the base defaults, so these values replace whatever the base
                // assigned to the same properties.
                this.CoPaymentAmount = new decimal?(0m);
                this.CoPaymentMultiplier = new int?(1);
                this.PrescriptionLevel = PrescriptionLevel.Unknown;
            }
            catch (Exception ex)
            {
                throw;
            }
        }

        #endregion

        #region Overrides

        protected override decimal GetProzentualeZuzahlung()
        {
            // A null amount or a null multiplier gives zero co-payment instead of an error.
            if ((CoPaymentMultiplier == null) || (CoPaymentAmount == null))
                return Decimal.Zero;

            decimal zuzahlung = 0;
            // Each item counts Menge times Faktor, and a Faktor of zero or less counts as 1. For
            // example, Menge 3 with Faktor 0 plus Menge 2 with Faktor 2 totals 7.
            var gesamtAnzahl = Leistungsvorlagen.Sum(lv => lv.Menge * (lv.Faktor > 0 ? lv.Faktor : 1));

            // The multiplier caps the units charged. With an amount of 10.005, rounded to 10.01,
            // and a multiplier of 10, a total of 7 yields 70.07 while a total of 12 yields 100.10.
            if (gesamtAnzahl < (double)CoPaymentMultiplier)
            {
                // The amount is rounded to two decimals, away from zero, before multiplying, and a
                // fractional weighted total carries through the decimal cast.
                zuzahlung = (decimal)gesamtAnzahl * Math.Round(CoPaymentAmount.Value, 2, MidpointRounding.AwayFromZero);
            }
            else
            {
                zuzahlung = CoPaymentMultiplier.Value * Math.Round(CoPaymentAmount.Value, 2, MidpointRounding.AwayFromZero);
            }

            _logger.Debug("{0} GetProzentualeZuzahlung -> gesamtAnzahl: '{1}', Zuzahlungsfaktor: '{2}', Zuzahlungsbetrag:  '{3}', Ergebnis: '{4}'",
                         this.GetObjectDescriptor(),
                         gesamtAnzahl,
                         this.CoPaymentMultiplier,
                         this.CoPaymentAmount,
                         zuzahlung);

            return zuzahlung;
        }

        #endregion
    }
}
