/*
 * Linear 301 case kept in its parent's table under class ID 51513. It adds an invoice document
 * type and an invoice reason, stored as two-character strings, plus copies of the patient's
 * insurance status and insurance taken during InitCase. After the base defaults, Default sets
 * document type II_Single and a final-invoice reason.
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
    [DBObjectType(ClassID = "51513")]
    public class MedicareLinearCase : _Linear301Case
    {
        private IN.Enumerations.DocumentTypeMediCare invoiceDocumentType;
        private Enumerations.InvoiceReasonLinear invoiceReason;
        private string insuranceStatus;
        private string insurance;

        public MedicareLinearCase(DevExpress.Xpo.Session session) : base(session) { }

        /// <summary>
        /// Size(2) caps the column, so the converted value of every enum member must fit in two
        /// characters.
        /// </summary>
        [ValueConverter(typeof(EnumStringValueConverter<IN.Enumerations.DocumentTypeMediCare>))]
        [Persistent("InvoiceDocumentType"), Size(2)]
        public IN.Enumerations.DocumentTypeMediCare InvoiceDocumentType
        {
            get { return this.invoiceDocumentType; }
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

        /// <summary>
        /// Filled from the patient by InitCase; the column holds at most five characters.
        /// </summary>
        [Persistent("InsuranceStatus"), Size(5)]
        public string InsuranceStatus
        {
            get { return this.insuranceStatus; }
            set { this.SetPropertyValue(nameof(InsuranceStatus), ref this.insuranceStatus, value); }
        }

        /// <summary>
        /// Filled from the patient by InitCase into a ten-character column. Nothing in this class
        /// updates it afterwards, so it keeps the value copied at that time.
        /// </summary>
        [Persistent("Insurance"), Size(10)]
        public string Insurance
        {
            get { return this.insurance; }
            set { this.SetPropertyValue(nameof(Insurance), ref this.insurance, value); }
        }


        protected override void Default()
        {
            try
            {
                base.Default();
                this.InvoiceDocumentType = IN.Enumerations.DocumentTypeMediCare.II_Single;
                this.InvoiceReason = InvoiceReasonLinear.FinalInvoice;
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Reads Patient only after base.InitCase has run, so Patient must be set by then. If it is
        /// null, the property access throws and the catch rethrows the exception unchanged.
        /// </summary>
        public override void InitCase(Enumerations.DocumentType documentType)
        {
            try
            {
                base.InitCase(documentType);

                this.InsuranceStatus = this.Patient.InsuranceStatus;
                this.Insurance = this.Patient.Insurance;
            }
            catch (Exception)
            {
                throw;
            }
        }

    }
}
