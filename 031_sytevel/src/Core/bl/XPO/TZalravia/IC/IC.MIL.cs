/*
 * Defines a case type stored in its parent's table that adds an invoice reason saved as a string.
 * On initialization it resets the co-payment figures to zero, forces the co-payment code to Freed
 * and records the document type. It then takes its price group from the first preferences record
 * for that document type. InitCase runs the base initialization first, so every value set
 * afterwards replaces what the base chain assigned.
 */
using System;
using System.Linq;
using DevExpress.Xpo;
using sytevel.Common.Core.Xpo.Converters;
using sytevel.Core.bl.XPO.TZalravia.Attributes;

namespace sytevel.Core.bl.XPO.TZalravia.IC
{
    [MapInheritance(MapInheritanceType.ParentTable)]
    [DBObjectType(ClassID = "511123")]
    public class RehaExercise : _InsuranceEAP
    {
        private Enumerations.InvoiceReason invoiceReason;

        public RehaExercise(DevExpress.Xpo.Session session) : base(session) { }

        /// <summary>
        /// The enum is written through the string converter into a column two characters wide.
        /// </summary>
        [ValueConverter(typeof(EnumStringValueConverter<Enumerations.InvoiceReason>))]
        [Persistent("InvoiceReason")]
        [Size(2)]
        public Enumerations.InvoiceReason InvoiceReason
        {
            get
            {
                return this.invoiceReason;
            }
            set
            {
                // SetPropertyValue updates the field and raises change notification, so the
                // session tracks the new value.
                base.SetPropertyValue<Enumerations.InvoiceReason>("InvoiceReason", ref this.invoiceReason, value);
            }
        }

        public override void InitCase(Enumerations.DocumentType documentType)
        {
            try
            {
                base.InitCase(documentType);

                // Here both amount and multiplier are zero, where _InsuranceEAP.Default sets the
                // multiplier to 1. GetProzentualeZuzahlung therefore yields 0 on either of its
                // branches.
                this.CoPaymentAmount = new decimal?(0);
                this.CoPaymentMultiplier = new int?(0);
                // The code is assigned only when it differs, so a case that is already Freed gets
                // no extra property write.
                if (this.CoPaymentCode != Enumerations.CoPaymentCode.Freed)
                {
                    this.CoPaymentCode = Enumerations.CoPaymentCode.Freed;
                }

                this.DocumentType = documentType;

                // The lookup runs in a nested unit of work. GetParentObject maps the found group
                // back to this case's own session before it is assigned.
                using (var nested = Session.BeginNestedUnitOfWork())
                {
                    // If no preferences exist for the document type, or the match has no price
                    // group, the PriceGroup set by the base chain stays in place.
                    var preferences = nested.Query<_Preferences>().Where(pref => pref.DocumentType == documentType).FirstOrDefault();
                    if (preferences != null && preferences.PriceGroup != null)
                    {
                        this.PriceGroup = nested.GetParentObject(preferences.PriceGroup);
                    }
                }
            }
            catch (Exception ex)
            {
                throw;
            }
        }
    }
}
