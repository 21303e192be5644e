/*
 * Linear case kept in its parent's table under class ID 5153 that adds an invoice document type
 * and an invoice reason. Each enum goes through EnumStringValueConverter into a two-character
 * column, and each setter uses SetPropertyValue so XPO tracks the change.
 */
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
    [DBObjectType(ClassID = "5153")]
    public class AccidentInsuranceLinearCase : _LinearCase
    {
        private IN.Enumerations.DocumentTypeAccidentInsuranceLinear invoiceDocumentType;
        private Enumerations.InvoiceReasonLinear invoiceReason;

        public AccidentInsuranceLinearCase(DevExpress.Xpo.Session session) : base(session) { }

        /// <summary>
        /// Size(2) caps the column, so the converted value of every enum member must fit in two
        /// characters.
        /// </summary>
        [ValueConverter(typeof(EnumStringValueConverter<IN.Enumerations.DocumentTypeAccidentInsuranceLinear>))]
        [Persistent("InvoiceDocumentType"), Size(2)]
        public IN.Enumerations.DocumentTypeAccidentInsuranceLinear InvoiceDocumentType
        {
            get { return this.invoiceDocumentType; }
            // SetPropertyValue stores the value and raises change notification, which marks the
            // object as modified for the next commit.
            set { this.SetPropertyValue(nameof(InvoiceDocumentType), ref this.invoiceDocumentType, value); }
        }

        [ValueConverter(typeof(EnumStringValueConverter<Enumerations.InvoiceReasonLinear>))]
        [Persistent("InvoiceReason"), Size(2)]
        public Enumerations.InvoiceReasonLinear InvoiceReason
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
    }
}
