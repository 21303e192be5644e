/*
 * Abstract linear case that adds a one-character co-payment code and defaults it to Obligatory
 * after the base defaults. On InitCase, once the base initialization has run, it copies the
 * patient's insurance number onto the case. This takes a snapshot of the number, which stays in
 * place if the patient's number changes later.
 */
using System;
using DevExpress.Xpo;
using sytevel.Core.bl.XPO.TZalravia.Attributes;
using sytevel.Core.bl.XPO.TZalravia.IC.Enumerations;
using sytevel.Common.Core.Xpo.Converters;
using sytevel.Core.bl.XPO.TZalravia.CS;

namespace sytevel.Core.bl.XPO.TZalravia.IC
{
    [MapInheritance(MapInheritanceType.ParentTable)]
    [DBObjectType(ClassID = "5151")]
    public abstract class _Linear301Case : _LinearCase
    {
        public _Linear301Case(DevExpress.Xpo.Session session) : base(session) { }

        #region _Persistent Properties

        /// <summary>
        /// The code is stored as a one-character string through the enum converter.
        /// </summary>
        [ValueConverter(typeof(EnumStringValueConverter<CoPaymentCodeLinear301>))]
        [Persistent("CoPaymentCode"), Size(1)]
        public CoPaymentCodeLinear301 CoPaymentCode
        {
            get { return this.coPaymentCode; }
            set { SetPropertyValue<CoPaymentCodeLinear301>("CoPaymentCode", ref this.coPaymentCode, value); }
        }

        private CoPaymentCodeLinear301 coPaymentCode;

        #endregion

        #region Initialization

        protected override void Default()
        {
            try
            {
                base.Default();

                this.CoPaymentCode = CoPaymentCodeLinear301.Obligatory;
            }
            catch (Exception ex)
            {
                throw;
            }
        }

        #endregion

        #region Case overrides

        public override void InitCase(DocumentType documentType)
        {
            try
            {
                base.InitCase(documentType);
                // Requires Patient to be set by this point, because its InsuranceNo is read
                // directly.
                this.InsuranceNo = Patient.InsuranceNo;
            }
            catch (Exception ex)
            {
                throw;
            }
        }

        #endregion
    }
}
