/*
 * Persists insurers as a subtype of Institution under ClassID 121. It adds an institution number,
 * read-only and co-payment flags, a document type, an import date and a link to an
 * InsuranceOrganisation. A new insurance gets the IndividualCase co-payment method after the base
 * defaults have run. InsuranceContext is a non-persistent list source that queries only active
 * insurances, disallows new rows and starts with an Identity criterion that OnUpdateFilter later
 * clears.
 */
using System;
using System.Linq;
using System.Data;
using System.Drawing;
using System.Linq.Expressions;

using DevExpress.Xpo;
using DevExpress.Data.Filtering;

using NLog;

using sytevel.Common.Core.Xpo;
using sytevel.Core.bl.XPO.TZalravia.Attributes;
using sytevel.Core.bl.XPO.TZalravia.DI.Enumerations;
using sytevel.Core.bl.XPO.TZalravia;
using sytevel.Common.Core.Xpo.Converters;
using sytevel.Core.bl.XPO.TZalravia.IC;

namespace sytevel.Core.bl.XPO.TZalravia.DI
{
    [MapInheritance(MapInheritanceType.ParentTable)]
    [DBObjectType(ClassID = "121")]
    public class Insurance : Institution
    {
        string institutionNo;
        bool? isReadOnly;
        bool? isCoPaymentRequired;
        CoPaymentCalculationMethod coPaymentCalculationMethod;
        DocumentType documentType;
        DateTime? importDate;

        InsuranceOrganisation organisation;

        /// <summary>
        /// The field exists only to carry the DBSet attribute with CONTACTSET and 1; its value is
        /// never read in this class.
        /// </summary>
        [DBSet("CONTACTSET", 1)]
        protected string contactSetDummy = string.Empty;

        public Insurance(Session session)
            : base(session)
        {

        }

        /// <summary>
        /// Institution number (Betriebsstättennummer)
        /// </summary>
        [Persistent("InstitutionNo"), Size(9)]
        public string InstitutionNo
        {
            get { return institutionNo; }
            set { SetPropertyValue<string>("InstitutionNo", ref institutionNo, value); }
        }

        [Persistent("IsReadOnly")]
        public bool? IsReadOnly
        {
            get { return isReadOnly; }
            set { SetPropertyValue<bool?>("IsReadOnly", ref isReadOnly, value); }
        }

        /// <summary>
        /// Payment for this insurance must be splitted into CoPayment and InsurancePayment
        /// </summary>
        [Persistent("COPAYMENTREQUIRED")]
        public bool? CoPaymentRequired
        {
            get { return isCoPaymentRequired; }
            set { SetPropertyValue("CoPaymentRequired", ref isCoPaymentRequired, value); }
        }

        [Persistent("CoPaymentCalculationMethod")]
        public CoPaymentCalculationMethod CoPaymentCalculationMethod
        {
            get { return coPaymentCalculationMethod; }
            set { SetPropertyValue<CoPaymentCalculationMethod>("CoPaymentCalculationMethod", ref coPaymentCalculationMethod, value); }
        }

        /// <summary>
        /// The value passes through EnumStringValueConverter into a column of size 2.
        /// </summary>
        [Persistent, ValueConverter(typeof(EnumStringValueConverter<DocumentType>)), Size(2)]
        public DocumentType DocumentType
        {
            get { return documentType; }
            set { SetPropertyValue<DocumentType>("DocumentType", ref documentType, value); }
        }

        [Persistent, DbType("date")]
        public DateTime? ImportDate
        {
            get { return importDate; }
            set { SetPropertyValue<DateTime?>("ImportDate", ref importDate, value); }
        }

        /// <summary>
        /// Insurance's end of the association whose collection end is
        /// InsuranceOrganisation.Insurances.
        /// </summary>
        [Association]
        public InsuranceOrganisation Organisation
        {
            get { return organisation; }
            set { SetPropertyValue<InsuranceOrganisation>("Organisation", ref organisation, value); }
        }

        /// <summary>
        /// This runs after base.Default, so a new insurance starts with IndividualCase whatever the
        /// base assigned.
        /// </summary>
        protected override void Default()
        {
            base.Default();

            CoPaymentCalculationMethod = CoPaymentCalculationMethod.IndividualCase;
        }
        
        protected override string GetImageSourceString()
        {
            return "Images.Default.bank.bank";
        }

        /// <summary>
        /// Collapses the nullable flag: null and false both give false, and only true gives true.
        /// </summary>
        public virtual bool IsCoPaymentRequired()
        {
            return (CoPaymentRequired == true);
        }
    }

    /// <summary>
    /// List source for active insurances. The constructor starts with an Identity criterion bound
    /// to an empty string. Any later filter update sets FilterCriteria to null, leaving only the
    /// IsInactive condition of Query.
    /// </summary>
    [NonPersistent]
    public class InsuranceContext : FilteredEntityContext<Insurance>
    {
        public InsuranceContext(Session session)
            : base(session)
        {
            Query = (from i in new XPQuery<Insurance>(Session)
                     where i.IsInactive == false
                     select i);

            AllowNew = false;
            ContextType = typeof(Insurance);
            FilterCriteria = CriteriaOperator.Parse("Identity = ?", string.Empty);
        }

        protected override void OnUpdateFilter()
        {
            FilterCriteria = null;
        }
    }
}
