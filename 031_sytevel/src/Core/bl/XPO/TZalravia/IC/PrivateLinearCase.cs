/*
 * Linear case kept in its parent's table under class ID 5152 with an invoice document type, an
 * invoice reason and an association to IN.CompanyPreferences. After the base defaults, Default
 * sets document type PI_Linear and a final-invoice reason. After the base initialization, InitCase
 * either moves billing from an Insurance payer to the patient and assigns a default price group,
 * or copies the patient's insurance number.
 */
using System;
using System.Linq;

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
    [DBObjectType(ClassID = "5152")]
    public class PrivateLinearCase : _LinearCase
    {
        private sytevel.Core.bl.XPO.TZalravia.IN.Enumerations.DocumentTypePrivateLinear invoiceDocumentType;
        private sytevel.Core.bl.XPO.TZalravia.IC.Enumerations.InvoiceReasonLinear invoiceReason;
        private sytevel.Core.bl.XPO.TZalravia.IN.CompanyPreferences companyPrefs;

        public PrivateLinearCase(DevExpress.Xpo.Session session) : base(session) { }

        [ValueConverter(typeof(EnumStringValueConverter<IN.Enumerations.DocumentTypePrivateLinear>))]
        [Persistent("InvoiceDocumentType"), Size(2)]
        public IN.Enumerations.DocumentTypePrivateLinear InvoiceDocumentType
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
        /// The association name must match the one on the CompanyPreferences end so that XPO can
        /// pair the two sides.
        /// </summary>
        [Association("ICPrivateLinearCase-CompanyPrefs")]
        public IN.CompanyPreferences CompanyPrefs
        {
            get { return this.companyPrefs; }
            set { SetPropertyValue(nameof(CompanyPrefs), ref this.companyPrefs, value); }
        }


        protected override void Default()
        {
            try
            {
                base.Default();
                this.InvoiceDocumentType = IN.Enumerations.DocumentTypePrivateLinear.PI_Linear;
                this.InvoiceReason = InvoiceReasonLinear.FinalInvoice;
            }
            catch (System.Exception)
            {
                throw;
            }
        }

        public override void InitCase(Enumerations.DocumentType documentType)
        {
            try
            {
                base.InitCase(documentType);

                if (TypeCheckExtensions.IsInstanceOf(this.PayMaster, typeof(sytevel.Core.bl.XPO.TZalravia.DI.Insurance)))
                {
                    this.PayMaster = this.Patient;

                    // The nested unit of work is only read from and is disposed without a commit,
                    // so nothing is written through it.
                    using (var nuow = this.Session.BeginNestedUnitOfWork())
                    {
                        // Prefers the group flagged IsDefaultGroup; if no group is flagged, it
                        // takes the first group the query returns.
                        var defaultGroup = new XPQuery<sytevel.Core.bl.XPO.TZalravia.RS.Group>(nuow).Where(group => group.IsDefaultGroup == true).FirstOrDefault();

                        if (defaultGroup == null)
                        {
                            defaultGroup = new XPQuery<sytevel.Core.bl.XPO.TZalravia.RS.Group>(nuow).FirstOrDefault();
                        }

                        // GetParentObject returns the same group as held by this object's session.
                        // An object loaded in the nested unit of work must not be assigned to an
                        // object of the outer session.
                        this.PriceGroup = nuow.GetParentObject(defaultGroup);
                        this.InsuranceNo = string.Empty;
                    }
                }
                else
                {
                    // Only a payer that fails the Insurance check keeps an insurance number, which
                    // is copied from the patient; Patient must not be null here.
                    this.InsuranceNo = this.Patient.InsuranceNo;
                }
            }
            catch (System.Exception)
            {
                throw;
            }
        }
    }
}
