/*
 * Company is an XPO persistent entity derived from Institution. It adds company fields, the
 * collection ends of many associations, and helpers that read preference records from the same
 * Session. The three holiday methods each open a DI scope from TZalraviaServices.ServiceProvider
 * and resolve IFeiertagskalender. They then map the DI preferences' holiday area to a Bundesland,
 * and they return a neutral value without calling the calendar when that is Keines.
 * GetManagingCompany and IsCompanyOfAbrechnungsdienst both build on GetCompanyPreferences. The
 * static GetDefaultCompany looks companies up in a nested unit of work and hands back the instance
 * owned by the caller's session.
 */
using DevExpress.Xpo;
using Microsoft.Extensions.DependencyInjection;
using NLog;
using sytevel.Common.Core.Xpo.Converters;
using sytevel.Common.Enumerations;
using sytevel.Common.Extensions;
using sytevel.Core.bl.XPO.TZalravia.AI;
using sytevel.Core.bl.XPO.TZalravia.Attributes;
using sytevel.Core.bl.XPO.TZalravia.CR;
using sytevel.Core.bl.XPO.TZalravia.CS;
using sytevel.Core.bl.XPO.TZalravia.DB;
using sytevel.Core.bl.XPO.TZalravia.DI.Enumerations;
using sytevel.Core.bl.XPO.TZalravia.IC;
using sytevel.Core.bl.XPO.TZalravia.IN;
using sytevel.Core.bl.XPO.TZalravia.OF;
using sytevel.Core.bl.XPO.TZalravia.RS;
using sytevel.Service.SYREVAN.Services;
using System;
using System.Data.Common;
using System.Linq;
using sytevel.Common.Feiertage.Abstractions;
using _Document = sytevel.Core.bl.XPO.TZalravia.IN._Document;
using _Preferences = sytevel.Core.bl.XPO.TZalravia.IN._Preferences;

namespace sytevel.Core.bl.XPO.TZalravia.DI
{
    /// <summary>
    /// With ParentTable inheritance XPO stores these fields in the table of the base class
    /// Institution rather than in a table of their own; the class is also tagged with ClassID
    /// "124".
    /// </summary>
    [MapInheritance(MapInheritanceType.ParentTable)]
    [DBObjectType(ClassID = "124")]
    public class Company : Institution
    {
        #region Constructors
        public Company(Session session)
            : base(session)
        {
        }
        #endregion

        #region Fields
        /// <summary>
        /// Three states: null, true and false. GetDefaultCompany matches only true, so null and
        /// false both mean "not the default company".
        /// </summary>
        private Nullable<bool> isDefaultCompany;
        private string institutionNo;
        private string senderInWindow;
        private string specialty;
        private string stamp;
        private ProvinceKey provinceKey;
        private CompanyType companyType;
        #endregion

        #region Properties

        [Persistent("DefaultCompany")]
        public Nullable<bool> IsDefaultCompany
        {
            get
            {
                return isDefaultCompany;
            }
            set
            {
                // SetPropertyValue stores the value and raises the change notification, so the
                // unit of work sees the object as modified and saves the new value.
                SetPropertyValue("IsDefaultCompany", ref isDefaultCompany, value);
            }
        }

        /// <summary>
        /// Size sets the length of the mapped string column, here nine characters; the same holds
        /// for the sizes on the string properties below.
        /// </summary>
        [Persistent("InstitutionNo")]
        [Size(9)]
        public string InstitutionNo
        {
            get { return institutionNo; }
            set { SetPropertyValue("InstitutionNo", ref institutionNo, value); }
        }

        [Persistent("SenderInWindow")]
        [Size(65)]
        public string SenderInWindow
        {
            get { return senderInWindow; }
            set { SetPropertyValue("SenderInWindow", ref senderInWindow, value); }
        }

        [Persistent("Specialty")]
        [Size(35)]
        public string Specialty
        {
            get { return specialty; }
            set { SetPropertyValue("Specialty", ref specialty, value); }
        }

        [Persistent("Stamp")]
        [Size(100)]
        public string Stamp
        {
            get { return stamp; }
            set { SetPropertyValue("Stamp", ref stamp, value); }
        }

        /// <summary>
        /// Not stored; it is rebuilt on each read, e.g. Name1 "North" and UserKey "N1" give "North
        /// (N1)". It differs from GetCaption, which uses InstitutionNo.
        /// </summary>
        [NonPersistent]
        public string Caption
        {
            get
            {
                return $"{Name1} ({UserKey})";
            }
        }

        /// <summary>
        /// The converter stores the enum as a string, and Size(2) makes the column two characters
        /// wide.
        /// </summary>
        [ValueConverter(typeof(EnumStringValueConverter<ProvinceKey>))]
        [Persistent("ProvinceKey")]
        [Size(2)]
        public ProvinceKey ProvinceKey
        {
            get { return provinceKey; }
            set { SetPropertyValue("ProvinceKey", ref provinceKey, value); }
        }

        [Persistent("CompanyType")]
        public CompanyType CompanyType
        {
            get { return companyType; }
            set { SetPropertyValue("CompanyType", ref companyType, value); }
        }

        /// <summary>
        /// GetCollection loads the related objects for this association through the object's
        /// session.
        /// </summary>
        [Association]
        public XPCollection<Preferences> DIPreferences { get { return GetCollection<Preferences>(nameof(DIPreferences)); } }

        [Association]
        public XPCollection<_Preferences> _CompanyCollectionOfInvoicingPreferences { get { return GetCollection<_Preferences>(nameof(_CompanyCollectionOfInvoicingPreferences)); } }

        private Location location;
        [Association]
        public Location Location
        {
            get { return location; }
            set { SetPropertyValue("Location", ref location, value); }
        }

        /// <summary>
        /// These collections are private; they declare the collection end of each association for
        /// XPO's mapping without exposing it to callers.
        /// </summary>
        [Association]
        private XPCollection<_InvoiceCase> _CompanyCollectionOfInvoiceCases { get { return GetCollection<_InvoiceCase>(nameof(_CompanyCollectionOfInvoiceCases)); } }

        [Association]
        private XPCollection<Salary> _CompanyCollectionOfCSSalaries { get { return GetCollection<Salary>(nameof(_CompanyCollectionOfCSSalaries)); } }

        [Association]
        private XPCollection<PriceList> _CompanyCollectionOfRSPriceLists { get { return GetCollection<PriceList>(nameof(_CompanyCollectionOfRSPriceLists)); } }

        [Association]
        private XPCollection<_Document> _CompanyCollectionOfINDocuments { get { return GetCollection<_Document>(nameof(_CompanyCollectionOfINDocuments)); } }

        [Association]
        private XPCollection<Pocket> _CompanyCollectionOfINPockets { get { return GetCollection<Pocket>(nameof(_CompanyCollectionOfINPockets)); } }



        /// <summary>
        /// This association is named explicitly, and the name is the same as the property's.
        /// </summary>
        [Association("_CompanyCollectionOfManagedCompanyPreferences")]
        private XPCollection<CompanyPreferences> _CompanyCollectionOfManagedCompanyPreferences { get { return GetCollection<CompanyPreferences>(nameof(_CompanyCollectionOfManagedCompanyPreferences)); } }

        [Association]
        private XPCollection<DocumentFile> _CompanyCollectionOfOFDocumentFiles { get { return GetCollection<DocumentFile>(nameof(_CompanyCollectionOfOFDocumentFiles)); } }

        [Association]
        private XPCollection<_NoName> _CompanyCollectionOfDINoNames { get { return GetCollection<_NoName>(nameof(_CompanyCollectionOfDINoNames)); } }

        [Association]
        private XPCollection<Receipt> _CompanyCollectionOfCRReceipts { get { return GetCollection<Receipt>(nameof(_CompanyCollectionOfCRReceipts)); } }

        [Association]
        private XPCollection<Closing> _CompanyCollectionOfCRClosings { get { return GetCollection<Closing>(nameof(_CompanyCollectionOfCRClosings)); } }

        [Association]
        private XPCollection<_ItemSource> _CompanyCollectionOfCRItemSources { get { return GetCollection<_ItemSource>(nameof(_CompanyCollectionOfCRItemSources)); } }
        
        [Association]
        private XPCollection<AI.Preferences> _CompanyCollectionOfAIPreferences { get { return GetCollection<AI.Preferences>(nameof(_CompanyCollectionOfAIPreferences)); } }

        [Association]
        private XPCollection<AI.AccountingHeader> _CompanyCollectionOfAIAccountingHeaders { get { return GetCollection<AI.AccountingHeader>(nameof(_CompanyCollectionOfAIAccountingHeaders)); } }

        #endregion

        #region Methods

        /// <summary>
        /// Maps the holiday region from the DI preferences onto a state for the holiday calendar.
        /// It throws through ExceptionFactory when this company has no DI preferences. Any region
        /// without its own case maps to Bundesland.Keines, which the holiday and working-day methods
        /// treat as "no calendar".
        /// </summary>
        private Bundesland GetFeiertagsBundesland()
        {
            // The lookup returns null when no DI preferences point at this company;
            // ThrowIfEntityIsNull then throws with the message formatted with UserKey.
            Preferences diPreferences = GetDICompanyPreferences();
            ExceptionFactory.ThrowIfEntityIsNull(diPreferences, "Es konnte keine Einstellungen für den Betrieb '{0}' ermittelt werden.", UserKey);
            Feiertagsgebiet feiertagsGebiet = diPreferences.Feiertagsgebiet;

            // The initial value never reaches the caller, because every branch of the switch,
            // including default, assigns a value.
            Bundesland feiertagsBundesland = new Bundesland();

            switch (feiertagsGebiet)
            {
                case Feiertagsgebiet.BadenWuerttemberg_Bayern_evangelisch:
                    feiertagsBundesland = Bundesland.Baden_Wuerttemberg;
                    break;

                case Feiertagsgebiet.Bayern_katholisch:
                    feiertagsBundesland = Bundesland.Bayern;
                    break;

                case Feiertagsgebiet.Hessen:
                    feiertagsBundesland = Bundesland.Hessen;
                    break;

                case Feiertagsgebiet.NRW_Rheinland_Pfalz:
                    feiertagsBundesland = Bundesland.Nordrhein_Westfalen;
                    break;

                // A holiday area that covers several states maps to one state. A company set to
                // this area therefore gets the holidays of Schleswig-Holstein only.
                case Feiertagsgebiet.Schleswig_Holstein_Hamburg_Bremen_Niedersachsen:
                    feiertagsBundesland = Bundesland.Schleswig_Holstein;
                    break;

                case Feiertagsgebiet.Mecklenburg_Vorpommern_Brandenurg_Sachsen_ev:
                    feiertagsBundesland = Bundesland.Mecklenburg_Vorpommern;
                    break;

                case Feiertagsgebiet.Saarland:
                    feiertagsBundesland = Bundesland.Saarland;
                    break;

                case Feiertagsgebiet.Sachsen_Anhalt:
                    feiertagsBundesland = Bundesland.Sachsen_Anhalt;
                    break;

                case Feiertagsgebiet.Sachsen:
                    feiertagsBundesland = Bundesland.Sachsen;
                    break;

                case Feiertagsgebiet.Berlin:
                    feiertagsBundesland = Bundesland.Berlin;
                    break;

                case Feiertagsgebiet.Thueringen:
                    feiertagsBundesland = Bundesland.Thueringen;
                    break;
                default:
                    feiertagsBundesland = Bundesland.Keines;
                    break;
            }

            return feiertagsBundesland;
        }
        /// <summary>
        /// Returns true only when the calendar reports exactly the requested type for the date,
        /// Feiertag by default; any other type yields false.
        /// </summary>
        public bool IsFeiertag(DateTime datum, Feiertagstyp feiertagstyp = Feiertagstyp.Feiertag)
        {
            // A new scope is created on each call, and the using declaration disposes it, together
            // with the calendar resolved from it, when the method returns.
            using var scope = TZalraviaServices.ServiceProvider.CreateScope();
            var feiertagskalender = scope.ServiceProvider.GetRequiredService<IFeiertagskalender>();

            // Throws when the company has no DI preferences, so callers get an exception rather
            // than false in that case.
            Bundesland bundesland = GetFeiertagsBundesland();

            if (bundesland == Bundesland.Keines)
            {
                return false;
            }

            bool istFeiertag = feiertagskalender.GetFeiertagstyp(bundesland, datum) == feiertagstyp;

            if (istFeiertag == true)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Returns the caption of the holiday that falls on the date, or an empty string when the
        /// area maps to Keines or no holiday matches.
        /// </summary>
        public string GetFeiertagsName(DateTime datum)
        {
            using var scope = TZalraviaServices.ServiceProvider.CreateScope();
            var feiertagskalender = scope.ServiceProvider.GetRequiredService<IFeiertagskalender>();

            Bundesland bundesland = GetFeiertagsBundesland();

            if (bundesland == Bundesland.Keines)
            {
                return string.Empty;
            }

            // The whole year's holidays are loaded, and the one whose Datum equals the full
            // DateTime value is picked. A datum carrying a time part therefore matches only an
            // entry with that same time.
            var feiertag = feiertagskalender.GetFeiertage(bundesland, datum.Year).FirstOrDefault(f => f.Datum == datum);

            if (feiertag != null)
            {
                return feiertag.Feiertag.GetEnumCaption();
            }

            return string.Empty;
        }

        /// <summary>
        /// Gibt die Anzahl der Arbeitstage im Zeitraum zurück (ohne z.B. Sonn- und Feiertage)
        /// </summary>
        public int GetAnzahlArbeitsTageByZeitraum(DateTime von, DateTime bis)
        {
            using var scope = TZalraviaServices.ServiceProvider.CreateScope();
            var feiertagskalender = scope.ServiceProvider.GetRequiredService<IFeiertagskalender>();

            Bundesland bundesland = GetFeiertagsBundesland();

            if (bundesland == Bundesland.Keines)
            {
                return 0;
            }

            int anzahlArbeitsTage = 0;

            // Both ends are inclusive, and each step keeps von's time of day. For example, von at
            // day 2 10:00 and bis at day 3 08:00 check only day 2, because day 3 10:00 is already
            // later than bis.
            for (DateTime d = von; d <= bis; d = d.AddDays(1))
            {
                if (feiertagskalender.IsArbeitstag(bundesland, d, false) == true)
                {
                    anzahlArbeitsTage++;
                }
            }

            return anzahlArbeitsTage;
        }

        /// <summary>
        /// The base defaults are applied first, so this CompanyType wins over anything the base
        /// class sets.
        /// </summary>
        protected override void Default()
        {
            base.Default();

            CompanyType = CompanyType.Abrechnungsbetrieb;
        }

        public Preferences GetDICompanyPreferences()
        {
            Preferences diPref;

            // Returns null when no record points at this company. The query has no ordering, so
            // when several match, which one comes first is not fixed.
            diPref = Session.Query<Preferences>().FirstOrDefault(dipref => dipref.Company == this);

            return diPref;
        }

        public CompanyPreferences GetCompanyPreferences()
        {
            CompanyPreferences companyPref;
 
            // Same pattern as GetDICompanyPreferences but on CompanyPreferences: null when none
            // exists, and no ordering among several.
            companyPref = Session.Query<CompanyPreferences>().FirstOrDefault(cp => cp.Company == this);

            return companyPref;
        }

        /// <summary>
        /// Never returns null. It falls back to this company when there are no CompanyPreferences
        /// or when their ManagingCompany is not set.
        /// </summary>
        public Company GetManagingCompany()
        {
            Company company = this;

            CompanyPreferences companyPref = GetCompanyPreferences();

            if (companyPref != null)
            {
                if (companyPref.ManagingCompany != null)
                {
                    company = companyPref.ManagingCompany;
                }
            }

            return company;
        }

        /// <summary>
        /// The base caption is overridden to show InstitutionNo with UserKey, e.g. "123456789
        /// (N1)", unlike the Caption property, which uses Name1.
        /// </summary>
        protected override string GetCaption()
        {
            return $"{InstitutionNo} ({UserKey})";
        }

        /// <summary>
        /// True only when CompanyPreferences exist and have an Agent set; the result is also
        /// written to the debug log with the company's UOID and runtime type.
        /// </summary>
        public bool IsCompanyOfAbrechnungsdienst()
        {
            bool isCompanyOfAbrechnungsdienst = false;

            CompanyPreferences companyPref = GetCompanyPreferences();
            if (companyPref != null)
            {
                if (companyPref.Agent != null)
                {
                    isCompanyOfAbrechnungsdienst = true;
                }
            }

            logger.Debug("IsCompanyOfAbrechnungsdienst - Company: '{0}', Type: '{1}', Result: '{2}'",
                this.UOID, this.GetType(), isCompanyOfAbrechnungsdienst);

            return isCompanyOfAbrechnungsdienst;
        }
        #endregion

        protected override string GetImageSourceString()
        {
            return "Images.Default.company.company";
        }

        /// <summary>
        /// The query runs in a nested unit of work that is disposed without a commit, so nothing is
        /// saved. The object found is converted with GetParentObject, so the caller receives the
        /// instance belonging to the session it passed in.
        /// </summary>
        public static Company GetDefaultCompany(Session session ,bool useFirstAsFallBack = false)
        {
            Company defaultCompany = null;

            using (NestedUnitOfWork uow = session.BeginNestedUnitOfWork())
            {
                XPQuery<Company> companyQuery = new XPQuery<Company>(uow);


                // The comparison with true leaves out companies whose flag is null. With several
                // flagged companies the query has no ordering, so which one is returned is not
                // fixed.
                var company = companyQuery.Where(co => co.IsDefaultCompany == true).FirstOrDefault();

                // Only with the fallback enabled is the first company of any kind taken, again
                // without ordering; otherwise the result stays null when no company is flagged.
                if (company == null && useFirstAsFallBack == true)
                {
                    company = companyQuery.FirstOrDefault();
                }
                if (company != null)
                {
                    defaultCompany = uow.GetParentObject(company);
                }
            }
            return defaultCompany;
        }

        /// <summary>
        /// A single static logger, named after the class, is shared by all instances.
        /// </summary>
        private static readonly Logger logger = LogManager.GetCurrentClassLogger();

    }
}
