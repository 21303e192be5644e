/*
 * Abstract base for linear invoice cases. It persists an insurance number plus permission and pay
 * master references and contacts, and links to two _NoName objects. It also turns the first and
 * last service day update into a no-op. Calculate lets the base compute first and then derives
 * CoPaymentBalance from the co-payment total and the amount received.
 */
using System;
using DevExpress.Xpo;
using sytevel.Common.Core.Xpo.Converters;
using sytevel.Core.bl.XPO.TZalravia.Attributes;
using sytevel.Core.bl.XPO.TZalravia.DI;
using sytevel.Core.bl.XPO.TZalravia.IC.Enumerations;

namespace sytevel.Core.bl.XPO.TZalravia.IC
{
    [MapInheritance(MapInheritanceType.ParentTable)]
    [DBObjectType(ClassID = "515")]
    public abstract class _LinearCase : _InvoiceCase
	{
        public _LinearCase(DevExpress.Xpo.Session session) : base(session) { }

        #region Persistent Properties

		/// <summary>
		/// Reference columns are capped at 20 characters, while the two contact columns below allow
		/// 17.
		/// </summary>
		[Persistent("InsuranceNo"), Size(20)]
		public string InsuranceNo
        {
            get { return this.insuranceNo; }
            set { SetPropertyValue<string>("InsuranceNo", ref this.insuranceNo, value); }
        }

        private string insuranceNo;

    	[Persistent("PermissionReference"), Size(20)]
		public string PermissionReference
		{
			get { return this.permissionReference; }
			set { SetPropertyValue<string>("PermissionReference", ref this.permissionReference, value); }
		}

		private string permissionReference;

		[Persistent("PermissionContact"), Size(17)]
		public string PermissionContact
		{
			get { return this.permissionContact; }
			set { SetPropertyValue<string>("PermissionContact", ref this.permissionContact, value); }
		}

		private string permissionContact;

		[Persistent("PayMasterReference"), Size(20)]
		public string PayMasterReference
		{
			get { return this.payMasterReference; }
			set { SetPropertyValue<string>("PayMasterReference", ref this.payMasterReference, value); }
		}

		private string payMasterReference;

		[Persistent("PayMasterContact"), Size(17)]
		public string PayMasterContact
		{
			get { return this.payMasterContact; }
			set { SetPropertyValue<string>("PayMasterContact", ref this.payMasterContact, value); }
		}

		private string payMasterContact;

        #endregion

        #region References

        /// <summary>
        /// Two separately named associations keep the copy recipient and the permission giver
        /// apart, even though both point to _NoName.
        /// </summary>
        [Association("ICLinearCase-CopyInvoiceTo")]
        public _NoName CopyInvoiceTo
        {
            get { return this.copyInvoiceTo; }
            set { SetPropertyValue<_NoName>("CopyInvoiceTo", ref this.copyInvoiceTo, value); }
        }

        private _NoName copyInvoiceTo;

        [Association("ICLinearCase-PermissionBy")]
        public _NoName PermissionBy
        {
            get { return this.permissionBy; }
            set { SetPropertyValue<_NoName>("PermissionBy", ref this.permissionBy, value); }
        }

        private _NoName permissionBy;

		#endregion

        #region Initialization

        protected override void Default()
        {
            try
            {
                base.Default();

            }
            catch (Exception ex)
            {
                throw;
            }
        }
        #endregion

        #region Overrides

        /// <summary>
        /// The empty override means linear cases never run the base update of their first and last
        /// service day.
        /// </summary>
        public override void UpdateErsterUndLetzterLeistungtag() {}

        public override void Calculate(bool isCallback)
        {
	        base.Calculate(isCallback);

	        // Runs after base.Calculate so it sees any totals the base refreshed. For example, a
	        // total of 30 with 10 received leaves a balance of 20, and an overpayment makes the
	        // balance negative.
	        CoPaymentBalance = CoPaymentTotal - CoPaymentReceived;
        }

        #endregion
    }
}
