/*
 * Linear 301 case kept in its parent's table under class ID 51511 that adds an invoice document
 * type and an invoice reason, both stored as two-character strings through
 * EnumStringValueConverter. Its Default override puts this case's own starting values on top of
 * the base defaults.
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
    [DBObjectType(ClassID = "51511")]
    public class BFALinearCase : _Linear301Case
    {
        private IN.Enumerations.DocumentTypeBFA invoiceDocumentType;
        private Enumerations.InvoiceReasonBFA invoiceReason;

        public BFALinearCase(DevExpress.Xpo.Session session) : base(session) { }


        /// <summary>
        /// Size(2) caps the column, so the converted value of every enum member must fit in two
        /// characters.
        /// </summary>
        [ValueConverter(typeof(EnumStringValueConverter<IN.Enumerations.DocumentTypeBFA>))]
        [Persistent("InvoiceDocumentType"), Size(2)]
        public IN.Enumerations.DocumentTypeBFA InvoiceDocumentType
        {
            get { return this.invoiceDocumentType; }
            set { this.SetPropertyValue(nameof(InvoiceDocumentType), ref this.invoiceDocumentType, value); }
        }

        [ValueConverter(typeof(EnumStringValueConverter<Enumerations.InvoiceReasonBFA>))]
        [Persistent("InvoiceReason"), Size(2)]
        public Enumerations.InvoiceReasonBFA InvoiceReason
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
        /// Calls base.Default first so the base defaults are in place, then starts the case as a
        /// final invoice with document type II_BFA. The catch only rethrows, so the exception and
        /// its stack trace pass through unchanged.
        /// </summary>
        protected override void Default()
        {
            try
            {
                base.Default();
                this.InvoiceReason = InvoiceReasonBFA.FinalInvoice;
                this.InvoiceDocumentType = IN.Enumerations.DocumentTypeBFA.II_BFA;
            }
            catch (System.Exception)
            {
                throw;
            }
        }
    }
}
