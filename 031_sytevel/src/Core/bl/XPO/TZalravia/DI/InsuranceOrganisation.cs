/*
 * Persists insurer organisations under ClassID 122 as a subtype of Institution. Each holds the
 * source file, release and version it came from, plus a test indicator and a co-payment
 * calculation method, each of these two paired with an Inherit flag. The Insurances collection is
 * the other end of Insurance.Organisation, so one organisation groups many insurers. Defaults for
 * a new object are real mode, the IndividualCase method and both Inherit flags set to true.
 */
using System;

using DevExpress.Xpo;

using NLog;

using sytevel.Core.bl.XPO.TZalravia.Attributes;
using sytevel.Core.bl.XPO.TZalravia.DI.Enumerations;

namespace sytevel.Core.bl.XPO.TZalravia.DI
{
    [MapInheritance(MapInheritanceType.ParentTable)]
    [DBObjectType(ClassID = "122")]
    public class InsuranceOrganisation : Institution
    {
        string institutionNo;
        bool? inheritTestIndicator;
        string sourceFile;
        string sourceRelease;
        string sourceVersion;
        bool? inheritCoPaymentCalculationMethod;
        TestIndicator testIndicator;
        CoPaymentCalculationMethod coPaymentCalculationMethod;
        
        public InsuranceOrganisation(Session session)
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

        [Persistent]
        public bool? InheritTestIndicator
        {
            get { return inheritTestIndicator; }
            set { SetPropertyValue<bool?>("InheritTestIndicator", ref inheritTestIndicator, value); }
        }

        /// <summary>
        /// Sizes cap the stored text at 35 characters for the file name and 10 each for release and
        /// version.
        /// </summary>
        [Persistent, Size(35)]
        public string SourceFile
        {
            get { return sourceFile; }
            set { SetPropertyValue<string>("SourceFile", ref sourceFile, value); }
        }

        [Persistent, Size(10)]
        public string SourceRelease
        {
            get { return sourceRelease; }
            set { SetPropertyValue<string>("SourceRelease", ref sourceRelease, value); }
        }

        [Persistent, Size(10)]
        public string SourceVersion
        {
            get { return sourceVersion; }
            set { SetPropertyValue<string>("SourceVersion", ref sourceVersion, value); }
        }
                
        [Persistent]
        public bool? InheritCoPaymentCalculationMethod
        {
            get { return inheritCoPaymentCalculationMethod; }
            set { SetPropertyValue<bool?>("InheritCoPaymentCalculationMethod", ref inheritCoPaymentCalculationMethod, value); }
        }

        /// <summary>
        /// New objects start with RealMode, set in Default.
        /// </summary>
        [Persistent]
        public TestIndicator TestIndicator
        {
            get { return testIndicator; }
            set { SetPropertyValue<TestIndicator>("TestIndicator", ref testIndicator, value); }
        }

        [Persistent]
        public CoPaymentCalculationMethod CoPaymentCalculationMethod
        {
            get { return coPaymentCalculationMethod; }
            set { SetPropertyValue<CoPaymentCalculationMethod>("CoPaymentCalculationMethod", ref coPaymentCalculationMethod, value); }
        }

        /// <summary>
        /// Private collection that XPO fills from every Insurance whose Organisation is this
        /// object.
        /// </summary>
        [Association]
        XPCollection<Insurance> Insurances
        {
            get
            {
                return GetCollection<Insurance>("Insurances");
            }
        }

        /// <summary>
        /// Base defaults run first, then these four values are set. The catch only rethrows, so
        /// exceptions from base.Default or the setters reach the caller unchanged.
        /// </summary>
        protected override void Default()
        {
            try
            {
                base.Default();

                CoPaymentCalculationMethod = CoPaymentCalculationMethod.IndividualCase;
                TestIndicator = TestIndicator.RealMode;
                InheritTestIndicator = true;
                InheritCoPaymentCalculationMethod = true;
            }
            catch (Exception)
            {
                throw;
            }
        }

        protected override string GetImageSourceString()
        {
            return "Images.Default.stock_exchange.stock_exchange";
        }
    }
}
