/*
 * Linear 301 case kept in its parent's table under class ID 51512. Besides an invoice document
 * type and an invoice reason, stored as two-character strings through EnumStringValueConverter, it
 * holds EastWestCode and a beneficiary insurance number as plain strings. Default runs the base
 * defaults and then makes the case a final invoice of type II_LVA.
 */
using System;

using DevExpress.Xpo;
using DevExpress.Data.Filtering;


using sytevel.Core.bl.XPO.TZalravia;
using sytevel.Core.bl.XPO.TZalravia.Attributes;
using sytevel.Core.bl.XPO.TZalravia.IC.Enumerations;
using sytevel.Core.bl.XPO.TZalravia.DI;
using sytevel.Common.Core.Xpo.Converters;

namespace sytevel.Core.bl.XPO.TZalravia.IC
{
	[MapInheritance(MapInheritanceType.ParentTable)]
    [DBObjectType(ClassID = "51512")]
    public class LVALinearCase : _Linear301Case
    {
        private IN.Enumerations.DocumentTypeLVA invoiceDocumentType;
        private Enumerations.InvoiceReasonLVA invoiceReason;
        private string eastwestCode;
        private string beneficiaryInsuranceNo;

        public LVALinearCase(DevExpress.Xpo.Session session) : base(session) { }

        /// <summary>
        /// Size(2) caps the column, so the converted value of every enum member must fit in two
        /// characters.
        /// </summary>
        [ValueConverter(typeof(EnumStringValueConverter<IN.Enumerations.DocumentTypeLVA>))]
        [Persistent("InvoiceDocumentType"), Size(2)]
        public IN.Enumerations.DocumentTypeLVA InvoiceDocumentType
        {
            get { return this.invoiceDocumentType; }
            set { this.SetPropertyValue(nameof(InvoiceDocumentType), ref this.invoiceDocumentType, value); }
        }

        [ValueConverter(typeof(EnumStringValueConverter<Enumerations.InvoiceReasonLVA>))]
        [Persistent("InvoiceReason"), Size(2)]
        public Enumerations.InvoiceReasonLVA InvoiceReason
        {
            get
            {
                return this.invoiceReason;
            }
            set
            {
                this.SetPropertyValue(nameof(InvoiceReason), ref this.invoiceReason, value);
            }
        }

        /// <summary>
        /// Size(1) makes this column one character wide, and the setter neither trims nor checks
        /// the value.
        /// </summary>
        [Persistent("EastWestCode"), Size(1)]
        public string EastWestCode
        {
            get { return this.eastwestCode; }
            set { this.SetPropertyValue(nameof(EastWestCode), ref this.eastwestCode, value); }
        }

        /// <summary>
        /// Stored in a 12-character column. Default sets no value for it, so it stays unset until
        /// assigned.
        /// </summary>
        [Persistent("BeneficiaryInsuranceNo"), Size(12)]
        public string BeneficiaryInsuranceNo
        {
            get { return this.beneficiaryInsuranceNo; }
            set { this.SetPropertyValue(nameof(BeneficiaryInsuranceNo), ref this.beneficiaryInsuranceNo, value); }
        }

        /// <summary>
        /// Base defaults are applied first, then the two enum defaults. The catch only rethrows.
        /// </summary>
        protected override void Default()
        {
            try
            {
                base.Default();
                this.InvoiceDocumentType = IN.Enumerations.DocumentTypeLVA.II_LVA;
                this.InvoiceReason = InvoiceReasonLVA.FinalInvoice;
            }
            catch (System.Exception)
            {
                throw;
            }
        }

    }
}
