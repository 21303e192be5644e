/*
 * Maps a price list to a persistent XPO object with keys, tax rate, dates, currency, therapy-day
 * limits and flags, linked to a company, a group and its rates. Default sets initial values on top
 * of the base class defaults. OnBuildDeletionRules registers two rules tied to dependent service
 * templates and case records. Rates are looked up two ways: GetRate queries the session by price
 * list and item, while GetRateOld filters the Rates collection in memory. Both GetRate overloads
 * and GetRateOld(Item) return null on no match unless throwOnError is set; GetRateOld(string) has
 * no such flag.
 */
namespace sytevel.Core.bl.XPO.TZalravia.RS {
    using DevExpress.Xpo;
    using NLog;
    using sytevel.Common;
    using sytevel.Common.Core.Xpo.Attributes;
    using sytevel.Common.Core.Xpo.Converters;
    using sytevel.Core.bl.XPO.TZalravia.Attributes;
    using DBObjectTypeAttribute = sytevel.Core.bl.XPO.TZalravia.Attributes.DBObjectTypeAttribute;
    using sytevel.Core.bl.XPO.TZalravia.DI;
    using sytevel.Core.bl.XPO.TZalravia.IC;
    using sytevel.Core.bl.XPO.TZalravia.RS.Enumerations;
    using System;
    using System.Linq;

    /// <summary>
    /// With ParentTable mapping, XPO stores these properties in the table of the base class rather
    /// than in a table of their own.
    /// </summary>
    [DBObjectType(ClassID = "42")]
    [MapInheritance(MapInheritanceType.ParentTable)]
    public class PriceList : _Group {
        public PriceList(Session session) : base(session) { }

        #region Properties
        /// <summary>
        /// UserKey is the caption and fills the list name in every error message below; the column
        /// is limited to 30 characters.
        /// </summary>
        private string userKey;
        [PersistentAttribute("UserKey")]
        [Size(30)]
        public virtual string UserKey {
            get { return userKey; }
            set { SetPropertyValue(nameof(UserKey), ref userKey, value); }
        }

        private RegionKey regionKey;
        /// <summary>
        /// The enum is stored as a string through the converter, and Size(2) sets that column's
        /// length.
        /// </summary>
        [ValueConverter(typeof(EnumStringValueConverter<RegionKey>))]
        [PersistentAttribute("RegionKey")]
        [Size(2)]
        public virtual RegionKey RegionKey {
            get { return regionKey; }
            set { SetPropertyValue(nameof(RegionKey), ref regionKey, value); }
        }

        private Separation separation;
        [PersistentAttribute("Separation")]
        public virtual Separation Separation {
            get { return separation; }
            set { SetPropertyValue(nameof(Separation), ref separation, value); }
        }

        private string specialKey;
        [PersistentAttribute("SpecialKey")]
        [Size(3)]
        public virtual string SpecialKey {
            get { return specialKey; }
            set { SetPropertyValue(nameof(SpecialKey), ref specialKey, value); }
        }

        private SupplierGroupKey supplierGroupKey;
        [PersistentAttribute("SupplierGroupKey")]
        public virtual SupplierGroupKey SupplierGroupKey {
            get { return supplierGroupKey; }
            set { SetPropertyValue(nameof(SupplierGroupKey), ref supplierGroupKey, value); }
        }

        /// <summary>
        /// Nullable here, but Default sets it to 0, so null only appears when assigned or loaded
        /// that way.
        /// </summary>
        private double? taxRate;
        [PersistentAttribute("TaxRate")]
        public virtual double? TaxRate {
            get { return taxRate; }
            set { SetPropertyValue(nameof(TaxRate), ref taxRate, value); }
        }

        /// <summary>
        /// The date column type means only the date part is kept in the database.
        /// </summary>
        private DateTime? validFrom;
        [PersistentAttribute("ValidFrom")]
        [DbType("date")]
        public virtual DateTime? ValidFrom {
            get { return validFrom; }
            set { SetPropertyValue(nameof(ValidFrom), ref validFrom, value); }
        }

        private Currency currency;
        [ValueConverter(typeof(EnumStringValueConverter<Currency>))]
        [PersistentAttribute("Currency")]
        [Size(3)]
        public virtual Currency Currency {
            get { return currency; }
            set { SetPropertyValue(nameof(Currency), ref currency, value); }
        }

        private string revenueAccountNo;
        [PersistentAttribute("RevenueAccountNo")]
        [Size(10)]
        public virtual string RevenueAccountNo {
            get { return revenueAccountNo; }
            set { SetPropertyValue(nameof(RevenueAccountNo), ref revenueAccountNo, value); }
        }

        private int? maxDaysAfterTherapyStart;
        [PersistentAttribute("MaxDaysAfterTherapyStart")]
        public virtual int? MaxDaysAfterTherapyStart {
            get { return maxDaysAfterTherapyStart; }
            set { SetPropertyValue(nameof(MaxDaysAfterTherapyStart), ref maxDaysAfterTherapyStart, value); }
        }

        private int? maxDaysBetweenTherapy;
        [PersistentAttribute("MaxDaysBetweenTherapy")]
        public virtual int? MaxDaysBetweenTherapy {
            get { return maxDaysBetweenTherapy; }
            set { SetPropertyValue(nameof(MaxDaysBetweenTherapy), ref maxDaysBetweenTherapy, value); }
        }

        private DayCalculator dayCalculator;
        [PersistentAttribute("DayCalculator")]
        public virtual DayCalculator DayCalculator {
            get { return dayCalculator; }
            set { SetPropertyValue(nameof(DayCalculator), ref dayCalculator, value); }
        }

        private bool? isCoPaymentRequired;
        [PersistentAttribute("CoPaymentRequired")]
        public virtual bool? IsCoPaymentRequired {
            get { return isCoPaymentRequired; }
            set { SetPropertyValue(nameof(IsCoPaymentRequired), ref isCoPaymentRequired, value); }
        }

        /// <summary>
        /// Unlike the nullable counters, Version is a plain int, so an unset value reads as 0 even
        /// before Default assigns it.
        /// </summary>
        private int version;
        [PersistentAttribute("Version")]
        public virtual int Version {
            get { return version; }
            set { SetPropertyValue(nameof(Version), ref version, value); }
        }

        private bool? isReadOnly;
        [PersistentAttribute("IsReadOnly")]
        public virtual bool? IsReadOnly {
            get { return isReadOnly; }
            set { SetPropertyValue(nameof(IsReadOnly), ref isReadOnly, value); }
        }

        private bool? isInactive;
        [PersistentAttribute("Inactive")]
        public virtual bool? IsInactive {
            get { return isInactive; }
            set { SetPropertyValue(nameof(IsInactive), ref isInactive, value); }
        }

        private ScopeKey scopeKey;
        [ValueConverter(typeof(EnumStringValueConverter<ScopeKey>))]
        [PersistentAttribute("ScopeKey")]
        [Size(2)]
        public virtual ScopeKey ScopeKey {
            get { return scopeKey; }
            set { SetPropertyValue(nameof(ScopeKey), ref scopeKey, value); }
        }

        /// <summary>
        /// Stored as a date-only column, like ValidFrom.
        /// </summary>
        private DateTime? _ErsteAbrechnungAb;
        [PersistentAttribute("ErsteAbrechnungAb")]
        [DbType("date")]
        public virtual DateTime? ErsteAbrechnungAb { get => _ErsteAbrechnungAb; set => SetPropertyValue(nameof(ErsteAbrechnungAb), ref _ErsteAbrechnungAb, value); }
        #endregion

        #region Associations
        private Company company;
        [Association]
        public Company Company {
            get { return company; }
            set { SetPropertyValue(nameof(Company), ref company, value); }
        }

        private Group group;
        [EntityContext(typeof(GroupContext))]
        [Association]
        public Group Group {
            get { return group; }
            set { SetPropertyValue(nameof(Group), ref group, value); }
        }

        [Association]
        [DBSet("RATESET")]
        public XPCollection<Rate> Rates {
            get { return GetCollection<Rate>(nameof(Rates)); }
        }

        [Association]
        private XPCollection<LinkedPriceList> _LinkedPriceListOfCollection {
            get { return GetCollection<LinkedPriceList>(nameof(_LinkedPriceListOfCollection)); }
        }

        /// <summary>
        /// This and the next collection are private and, in this class, read only by the deletion
        /// rules.
        /// </summary>
        [Association]
        private XPCollection<Einzelfallnachweis> Einzelfallnachweise {
            get { return GetCollection<Einzelfallnachweis>(nameof(Einzelfallnachweise)); }
        }

        [Association]
        private XPCollection<Leistungsvorlage> Leistungsvorlagen {
            get { return GetCollection<Leistungsvorlage>(nameof(Leistungsvorlagen)); }
        }
        #endregion

        #region Methods
        /// <summary>
        /// The base defaults run first, so any member that both set ends up with the value assigned
        /// here.
        /// </summary>
        protected override void Default() {
            try {
                base.Default();
                this.IsInactive = false;
                this.TaxRate = 0;
                this.MaxDaysAfterTherapyStart = 0;
                this.MaxDaysBetweenTherapy = 0;
                this.DayCalculator = DayCalculator.WeekDays;
                this.IsCoPaymentRequired = false;
                this.Version = 0;
            }
            catch (System.Exception) {
                throw;
            }
        }

        /// <summary>
        /// Calling the base first keeps its rules, and these two are added after them.
        /// </summary>
        protected override void OnBuildDeletionRules() {
            base.OnBuildDeletionRules();

            // Both lambdas are passed rather than evaluated here, so the collection check and the
            // message read the list's state at the time the rule is evaluated. Example: a list
            // with UserKey "A1" and one service template trips this rule, and its message names
            // 'A1'.
            this.AddDeletionRule(
                () => { return this.Leistungsvorlagen.Any(); },
                () => { return $"Die Preisliste '{this.UserKey}' kann nicht gelöscht werden, da für diese Preisliste Leistungvorlagen existieren."; },
                sytevel.Common.Data.Enumerations.ExecutionContext.Interactive
                );

            // Same pattern as the rule above, but it checks the attached case records; both rules
            // are registered for the Interactive execution context.
            this.AddDeletionRule(
                () => { return this.Einzelfallnachweise.Any(); },
                () => { return $"Die Preisliste '{this.UserKey}' kann nicht gelöscht werden, da für diese Preisliste Einzelfallnachweise erfasst wurden."; },
                sytevel.Common.Data.Enumerations.ExecutionContext.Interactive
                );
        }

        /// <summary>
        /// Interpolating a null UserKey gives an empty caption rather than a null.
        /// </summary>
        protected override string GetCaption() {
            return $"{UserKey}";
        }

        /// <summary>
        /// Queries rates through the session by this list and item instead of loading the Rates
        /// collection. Passing a null item matches the first rate of this list whose Item is null.
        /// </summary>
        public virtual Rate GetRate(Item priceItem, bool throwOnError = false) {
            var result = this.Session.Query<Rate>().FirstOrDefault(r => r.PriceList == this && r.Item == priceItem);
            // The condition is true only when throwOnError is set and no rate was found; the
            // null-conditional keeps message formatting from failing on a null item.
            ExceptionFactory.ThrowIf(throwOnError && result is null, "Für die Leistung '{0}' konnte kein Preis in der Preisliste '{1}' ermittelt werden.", priceItem?.UserKey, this.UserKey);

            return result;
        }

        public virtual Rate GetRate(string itemUserKey, bool throwOnError = false) {
            // The r.Item != null test means rates without an item are never matched here, whatever
            // key is given.
            var result = this.Session.Query<Rate>().FirstOrDefault(r => r.PriceList == this && r.Item != null && r.Item.UserKey == itemUserKey);
            ExceptionFactory.ThrowIf(throwOnError && result is null, "Für die Leistung '{0}' konnte kein Preis in der Preisliste '{1}' ermittelt werden.", itemUserKey, this.UserKey);

            return result;
        }

        /// <summary>
        /// Filters the Rates collection in memory, so the whole collection is loaded before the
        /// first match is taken.
        /// </summary>
        public virtual Rate GetRateOld(Item priceItem, bool throwOnError = false) {
            Rate result = null;
            result = this.Rates.Where(r => r.Item == priceItem).FirstOrDefault();
            ExceptionFactory.ThrowIf(throwOnError && result is null, "Für die Leistung '{0}' konnte kein Preis in der Preisliste '{1}' ermittelt werden.", priceItem?.UserKey, this.UserKey);

            return result;
        }

        /// <summary>
        /// No throwOnError flag: a missing rate always yields null. Because of r.Item?.UserKey, a
        /// null key matches a rate with no item too, e.g. GetRateOld((string)null) can return an
        /// itemless rate that GetRate(string) never returns.
        /// </summary>
        public virtual Rate GetRateOld(string itemUserKey) {
            return this.Rates.Where(r => r.Item?.UserKey == itemUserKey).FirstOrDefault();
        }

        #endregion
    }
}
