/*
 * Defines a persisted price group that owns price lists and picks the one price list that applies
 * to a company, a currency and a set of dates. GetPriceList queries the group's active lists and
 * narrows them by the company's supplier and region preferences unless the group is private. It
 * then sorts them by preference and walks the sorted list to choose one. GetRate and the two
 * reference methods build on it; the reference methods parse a semicolon-separated argument string
 * and return a marker character, a padded class id and a UOID. GroupContext exposes the groups of
 * a session as a bindable list.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Xml.Serialization;

using NLog;

using DevExpress.Xpo;

using sytevel.Common.Core;
using sytevel.Common.Core.Xpo;
using sytevel.Common.Core.Xpo.Attributes;
using sytevel.Common.Core.Xpo.Collections;
using sytevel.Common.Core.Xpo.Extensions;
using sytevel.Common.Extensions;

using sytevel.Core.bl.XPO.TZalravia.RS;
using sytevel.Core.bl.XPO.TZalravia.DI.Enumerations;
using sytevel.Core.bl.XPO.TZalravia.RS.Enumerations;
using sytevel.Core.bl.XPO.TZalravia.Attributes;
using DBObjectTypeAttribute = sytevel.Core.bl.XPO.TZalravia.Attributes.DBObjectTypeAttribute;


namespace sytevel.Core.bl.XPO.TZalravia.RS
{
	/// <summary>
	/// Stored in its parent's table (ParentTable mapping) under class id 41; Caption shows UserKey.
	/// </summary>
	[DBObjectType(ClassID = "41")]
	[MapInheritance(MapInheritanceType.ParentTable)]
	public class Group : _Group
	{
        #region constructors

        public Group(Session session) : base(session) { }

        #endregion constructors

        #region public persistent properties

        [Persistent("DefaultGroup")]
        public bool? IsDefaultGroup
        {
            get { return isDefaultGroup; }
            set { SetPropertyValue("IsDefaultGroup", ref isDefaultGroup, value); }
        }

        /// <summary>
        /// Limited to 17 characters in the database column; Caption returns the same value.
        /// </summary>
        [Persistent("UserKey")]
        [Size(17)]
        public string UserKey
        {
            get { return userKey; }
            set { SetPropertyValue("UserKey", ref userKey, value); }
        }

        /// <summary>
        /// Nullable: GetPriceList applies the supplier and scope filter only when this is exactly
        /// false, so null behaves like true there.
        /// </summary>
        [Persistent("PrivateGroup")]
        public bool? IsPrivateGroup
        {
            get { return isPrivateGroup; }
            set { SetPropertyValue("IsPrivateGroup", ref isPrivateGroup, value); }
        }

        /// <summary>
        /// Reads the backing field directly, so it always equals UserKey.
        /// </summary>
        [NonPersistent]
        public string Caption => this.userKey;

        #endregion public persistent properties

        #region collection association properties

        /// <summary>
        /// Group side of the PriceList association, tagged with DBSet PRICELISTSET. GetPriceListOld
        /// reads through this collection, while GetPriceList queries the unit of work instead.
        /// </summary>
        [Association]
        [DBSet("PRICELISTSET", 0)]
        public XPCollection<PriceList> PriceLists
        {
            get { return this.GetCollection<PriceList>("PriceLists"); }
        }

        #endregion collection association properties
        #region public methods

        /// <summary>
        /// Resolves the applicable price list with GetPriceList and asks it for the item's rate.
        /// Unlike GetPriceList, throwOnError defaults to false here and is passed on unchanged.
        /// Returns null when no price list is found.
        /// </summary>
        public Rate GetRate(DateTime? referenceDate, DateTime? firstDate, DateTime? lastDate, DateTime? creationDate, sytevel.Core.bl.XPO.TZalravia.DI.Company company, Item item, Enumerations.Currency currency, bool throwOnError = false)
        {
            Rate result = null;

            var priceList = this.GetPriceList(referenceDate
                                                , firstDate
                                                , lastDate
                                                , creationDate
                                                , company
                                                , currency
                                                , throwOnError
                                                );

            if (priceList != null)
            {
                result = priceList.GetRate(item, false);
            }

            return result;
        }
        /// <summary>
        /// Expects the same semicolon-separated arguments as GetPriceListReference plus the item
        /// identity at index 6, so at least seven parts; single quotes are stripped before
        /// splitting. It checks the item, resolves the price list via GetPriceListReference, loads
        /// it by key and returns a reference to the item's rate.
        /// </summary>
        public string GetRateReference(string arguments)
        {
            ExceptionFactory.ThrowIfArgument(string.IsNullOrEmpty(arguments), "Keine Parameter übergeben.");

            var args = arguments.Replace("'", "").Split(';');

            ExceptionFactory.ThrowIf(args.Length < 7, "Die Argumente '{0}' sind ungültig.", arguments);

            _logger.Debug("GetRateReference -> Arguments: {0}", arguments);

            var itemIdentity = args[6];

            // The item part is a key; an unknown key is reported with the identity in the message.
            var item = this.Session.GetEntityByKey<Item>(itemIdentity, false);

            ExceptionFactory.ThrowIfEntityIsNull(item, "Es wurde keine Leistung mit der Identität '{0}' gefunden.", itemIdentity);

            // The price-list reference is char 255, then the ClassID padded to 8 characters, then
            // the UOID. Taking its last 12 characters yields the UOID when that is 12 characters
            // long.
            var priceListIdentity = this.GetPriceListReference(arguments).Right(12);

			var priceList = this.Session.GetEntityByKey<PriceList>(priceListIdentity, false);

            ExceptionFactory.ThrowIfEntityIsNull(priceList, "Es wurde keine Preisliste mit der Identität '{0}' gefunden.", priceListIdentity);

			var refValue = string.Empty;

            var rate = priceList.GetRate(item, false);

            ExceptionFactory.ThrowIfEntityIsNull(rate, "Für die Leistung '{0}' konnte kein Preis in der Preisliste '{1}' ermittelt werden.", item.UserKey, priceList.UserKey);

            if (rate != null)
			{
				// Example: a rate with ClassID "42" gives char 255, then "42" followed by six
				// spaces, then the rate's UOID.
				refValue = string.Format("{0}{1}{2}", Convert.ToChar(255), rate.ClassID.PadRight(8), rate.UOID);

				_logger.Debug("GetRateReference -> Preisliste: '{0}' - '{1}', Leistung: '{2}', Preis: '{3}' - '{4}'", rate?.PriceList?.UOID, rate?.PriceList?.UserKey, rate?.Item?.UserKey, rate?.UOID, rate?.Price);
            }

			return refValue;
		}

        /// <summary>
        /// Parses "reference;first;last;creation;company;currency" after removing quotes; at least
        /// six parts are needed and extra parts are ignored. It fills in missing dates, resolves
        /// the company and returns a reference to the chosen price list, or an empty string when
        /// GetPriceList returns null.
        /// </summary>
        public string GetPriceListReference(string arguments)
        {
            ExceptionFactory.ThrowIfArgument(string.IsNullOrEmpty(arguments), "Keine Parameter übergeben.");

            var args = arguments.Replace("'", "").Split(';');

            ExceptionFactory.ThrowIf(args.Length < 6, "Die Argumente '{0}' sind ungültig.", arguments);

            _logger.Debug("GetPriceListReference -> Arguments: {0}", arguments);

            // Dates must be exactly yyyy-MM-dd in the invariant culture; anything else, including
            // an empty part, falls back to a default rather than failing.
            if (!DateTime.TryParseExact(args[0], "yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out DateTime referenceDate))
            {
                referenceDate = DateTime.Today;
            }

            // The creation date is parsed before the first and last dates because both fall back
            // to it. An unparseable last date thus becomes the creation date, not the first date
            // as GetPriceList would choose for a null.
            if (!DateTime.TryParseExact(args[3], "yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out DateTime creationDate))
            {
                creationDate = DateTime.Today;
            }

            if (!DateTime.TryParseExact(args[1], "yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out DateTime firstDate))
            {
                firstDate = creationDate;
            }

            if (!DateTime.TryParseExact(args[2], "yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out DateTime lastDate))
            {
                lastDate = creationDate;
            }

            var companyIdentity = args[4];

            // The company part is a key; an unknown key is reported with the identity in the
            // message.
            var company = this.Session.GetEntityByKey<sytevel.Core.bl.XPO.TZalravia.DI.Company>(companyIdentity, false);

            ExceptionFactory.ThrowIfEntityIsNull(company, "Es wurde kein Betrieb mit der Identität '{0}' gefunden.", companyIdentity);

            var currency = Enumerations.Currency.EUR;

			// Only an empty currency part or "EUR" in any letter case passes; the currency passed
			// on is always EUR.
			ExceptionFactory.ThrowIf(!string.IsNullOrEmpty(args[5]) && !args[5].Equals("EUR", StringComparison.OrdinalIgnoreCase), "Die Währung '{0}' wird nicht unterstüzt.", args[5]);

			var refValue = string.Empty;

            // throwOnError keeps its default of true here.
            var priceList = this.GetPriceList(referenceDate, firstDate, lastDate, creationDate, company, currency);

            if (priceList != null)
			{
				// Same layout as in GetRateReference: marker char 255, ClassID padded to 8
				// characters, then UOID. GetRateReference takes the last 12 characters of this
				// string.
				refValue = string.Format("{0}{1}{2}", Convert.ToChar(255), priceList.ClassID.PadRight(8), priceList.UOID);

				_logger.Debug("GetPriceListReference -> Preisliste: '{0}' - '{1}'", priceList?.UOID, priceList?.UserKey);
			}

			return refValue;
		}

        /// <summary>
        /// Selects the price list of this group that applies to the company and currency on the
        /// given dates. Null dates default as follows: reference and creation to today, first to
        /// creation, last to first. The query and sort order do the ranking, and the loop keeps the
        /// first candidate that is already valid on the date its Separation selects. With
        /// throwOnError true a missing result goes through ExceptionFactory; otherwise null is
        /// returned.
        /// </summary>
        public PriceList GetPriceList(DateTime? referenceDate, DateTime? firstDate, DateTime? lastDate, DateTime? creationDate, sytevel.Core.bl.XPO.TZalravia.DI.Company company, Enumerations.Currency currency, bool throwOnError = true)
        {
            if (referenceDate == null)
            {
                referenceDate = DateTime.Today;
            }

            if (creationDate == null)
            {
                creationDate = DateTime.Today;
            }

            if (firstDate == null)
            {
                firstDate = creationDate;
            }

            if (lastDate == null)
            {
                lastDate = firstDate;
            }

            PriceList result = null;

            // The company's preferences supply the supplier and region keys used by the filter
            // below.
            var preferences = company?.GetDICompanyPreferences();

            ExceptionFactory.ThrowIf(preferences == null, "Für den Betrieb '{0}' können keine Betriebseinstellungen ermittelt werden.", company.UserKey);

            // Queries the unit of work rather than the PriceLists collection, so candidates come
            // from the database filtered by this group and the currency.
            var queryResult = this.GetUnitOfWork().Query<PriceList>().Where(pl => pl.Group == this && pl.Currency == currency);

            // Keeps active lists that belong to this company or to no company at all.
            queryResult = queryResult.Where(pl => pl.IsInactive == false && (pl.Company == company || pl.Company == null));

            var supplierGroupKey = preferences.SupplierKey.GetSupplierGroupKey();
            // The supplier key is reinterpreted by its numeric value as a SupplierGroupKey, so a
            // list may match either the exact supplier key or the supplier's group key.
            var supplierKeyAsSupplierGroupKey = (SupplierGroupKey)Enum.ToObject(typeof(SupplierGroupKey), (int)preferences.SupplierKey);

            // The region key is converted by numeric value into a ScopeKey for comparison with the
            // lists' scope.
            var scopeKey = (Enumerations.ScopeKey)Enum.ToObject(typeof(Enumerations.ScopeKey), (int)preferences.RegionKey);

            // A bool? comparison is true only for false; for true or null the supplier and scope
            // filter is skipped and all active lists of the group remain.
            if (IsPrivateGroup == false)
            {
                queryResult = queryResult.Where(pl => (pl.SupplierGroupKey == supplierKeyAsSupplierGroupKey || pl.SupplierGroupKey == supplierGroupKey) && (pl.ScopeKey == scopeKey || pl.ScopeKey == Enumerations.RegionKey.Bundeseinheitlich.GetScopeKey() || pl.ScopeKey == preferences.RegionKey.GetStateScope() || pl.ScopeKey == preferences.RegionKey.GetStateLocation()));
            }

            // Sort order: newest ValidFrom first; then company-specific before global; then class
            // id 421 (ImportedPriceList) before others. Next comes a scope rank: 1 for other
            // scopes, 2 for Nordrhein-Westfalen, Baden-Württemberg and Berlin, 3 for
            // Bundeseinheitlich West/Ost and 4 for Bundeseinheitlich. Ties end with ascending
            // SupplierGroupKey.
            queryResult = queryResult.OrderByDescending(pl => pl.ValidFrom).ThenBy(pl => pl.Company == null ? 2 : 1).ThenBy(pl => pl.ClassID == "421" ? 1 : 2).ThenBy(pl => (pl.ScopeKey == Enumerations.ScopeKey.Nordrhein_Westfalen || pl.ScopeKey == Enumerations.ScopeKey.Baden_Wuerttemberg || pl.ScopeKey == Enumerations.ScopeKey.Berlin) ? 2 : ((pl.ScopeKey == Enumerations.ScopeKey.Bundeseinheitlich_West || pl.ScopeKey == Enumerations.ScopeKey.Bundeseinheitlich_Ost) ? 3 : ((pl.ScopeKey == Enumerations.ScopeKey.Bundeseinheitlich) ? 4 : 1))).ThenBy(pl => pl.SupplierGroupKey);

            var validPriceLists = queryResult.ToList();

            // Indexed by Separation minus 1: 1 compares against the reference date, 2 the first
            // date, 3 the last date and 4 the creation date. A Separation outside 1 to 4 indexes
            // outside this array and throws.
            var separationDates = new DateTime[] { referenceDate.Value, firstDate.Value, lastDate.Value, creationDate.Value };

            // Trace output only; it does not affect the selection.
            if (_logger.IsTraceEnabled)
            {
                foreach (var pl in validPriceLists)
                {
                    _logger.Trace("found Pricelist: '{0}', validfrom: '{1}', company: '{2}', separation: '{3}', suppliergroupkey: '{4}', scopekey: '{5}'", pl.UserKey, pl.ValidFrom, pl.Company, pl.Separation, pl.SupplierGroupKey, pl.ScopeKey);
                }

                foreach (var separationDate in separationDates)
                {
                    _logger.Trace("found Separation Date: '{0}'", separationDate);
                }
            }

            #region auswahl der preisliste

            sytevel.Core.bl.XPO.TZalravia.RS.PriceList priceList = null;


            var isCompanySpecificPriceListCheckedAndFound = false;
            // Example: sorted candidates A, B and C. A is valid only from after its separation
            // date, so it is skipped. B is valid on or before its date and is taken. C also passes
            // the date check, but it is not newer than B, so the loop breaks.
            for (int i = 0; i < validPriceLists.Count; i++)
            {
                var nextPriceList = validPriceLists[i];

                _logger.Trace("nextPriceList: '{0}', validfrom: '{1}', company: '{2}', separation: '{3}', suppliergroupkey: '{4}', scopekey: '{5}'", nextPriceList.UserKey, nextPriceList.ValidFrom, nextPriceList.Company, nextPriceList.Separation, nextPriceList.SupplierGroupKey, nextPriceList.ScopeKey);

                var separationKey = (int)nextPriceList.Separation - 1;
                _logger.Trace("nextPriceList: '{0}', validfrom: '{1}' compare with '{2}'", nextPriceList.UserKey, nextPriceList.ValidFrom, separationDates[separationKey]);

                // A candidate counts only when its ValidFrom is on or before the date its
                // Separation selects. Once a matching company-specific list is chosen, later
                // candidates are ignored.
                if (nextPriceList.ValidFrom <= separationDates[separationKey] && !(isCompanySpecificPriceListCheckedAndFound))
                {
                    // Candidates are sorted by ValidFrom descending, so any later candidate
                    // passing the date check is no newer than the chosen one. In effect the first
                    // qualifying candidate wins.
                    if (priceList != null && nextPriceList.ValidFrom <= priceList.ValidFrom || isCompanySpecificPriceListCheckedAndFound)
                    {
                        break;
                    }

                    priceList = nextPriceList;

                    // Sets the flag only when the chosen list belongs to the same company,
                    // compared by UOID.
                    if (priceList.Company != null && company != null)
                    {
                        isCompanySpecificPriceListCheckedAndFound = string.Equals(priceList.Company.UOID, company.UOID);
                    }
                }
            }

            #endregion

            result = priceList;

            if (result == null)
            {
                _logger.Debug("Keine gültige Preisliste für Betrieb '{0} gefunden.'" + Environment.NewLine + Environment.NewLine + "Vergleichsdatum: '{1}', Erster Termin: '{2}', Letzter Termin: '{3}', Falldatum: '{4}' >", company.DisplayCaption, referenceDate, firstDate, lastDate, creationDate);
            }

            // With throwOnError true a missing list is raised here after being logged above.
            ExceptionFactory.ThrowIf(throwOnError && result == null, "Es wurde keine gültige Preisliste für den Betrieb '{0}' gefunden.", company.DisplayCaption);

            if (result != null)
            {
                _logger.Debug("found PriceList: '{0}', validfrom: '{1}', company: '{2}', separation: '{3}', suppliergroupkey: '{4}', scopekey: '{5}'", result.UserKey, result.ValidFrom, result.Company, result.Separation, result.SupplierGroupKey, result.ScopeKey);
            }

            return result;

        }

        /// <summary>
        /// Same selection as GetPriceList but done in memory. Preferences come from the first entry
        /// of company.DIPreferences, and the PriceLists collection is reloaded and filtered with
        /// LINQ to objects. The class rank uses IsInstanceOf(typeof(ImportedPriceList)) instead of
        /// comparing ClassID with 421. The group condition is implicit because only this group's
        /// collection is read.
        /// </summary>
        public  PriceList GetPriceListOld(DateTime? referenceDate, DateTime? firstDate, DateTime? lastDate, DateTime? creationDate, sytevel.Core.bl.XPO.TZalravia.DI.Company company, Enumerations.Currency currency, bool throwOnError = true)
        {
            if (referenceDate == null)
            {
                referenceDate = DateTime.Today;
            }

            if (creationDate == null)
            {
                creationDate = DateTime.Today;
            }

            if (firstDate == null)
            {
                firstDate = creationDate;
            }

            if (lastDate == null)
            {
                lastDate = firstDate;
            }

            PriceList result = null;

            var preferences = company.DIPreferences.FirstOrDefault();

            ExceptionFactory.ThrowIf(preferences == null, "Für den Betrieb '{0}' können keine Betriebseinstellungen ermittelt werden.", company.UserKey);

            // Reload refreshes the association collection so the in-memory filter sees current
            // data.
            this.PriceLists.Reload();

            var queryResult = this.PriceLists.Where(pl => pl.Currency == currency);

            queryResult = queryResult.Where(pl => pl.IsInactive == false && (pl.Company == company || pl.Company == null));

            var supplierGroupKey = preferences.SupplierKey.GetSupplierGroupKey();
            var supplierKeyAsSupplierGroupKey = (SupplierGroupKey)Enum.ToObject(typeof(SupplierGroupKey), (int)preferences.SupplierKey);

            var scopeKey = (Enumerations.ScopeKey)Enum.ToObject(typeof(Enumerations.ScopeKey), (int)preferences.RegionKey);

            if (IsPrivateGroup == false)
            {
                queryResult = queryResult.Where(pl => (pl.SupplierGroupKey == supplierKeyAsSupplierGroupKey || pl.SupplierGroupKey == supplierGroupKey) && (pl.ScopeKey == scopeKey || pl.ScopeKey == Enumerations.RegionKey.Bundeseinheitlich.GetScopeKey() || pl.ScopeKey == preferences.RegionKey.GetStateScope() || pl.ScopeKey == preferences.RegionKey.GetStateLocation()));
            }

            queryResult = queryResult.OrderByDescending(pl => pl.ValidFrom).ThenBy(pl => pl.Company == null ? 2 : 1).ThenBy(pl => pl.IsInstanceOf(typeof(ImportedPriceList)) ? 1 : 2).ThenBy(pl => (pl.ScopeKey == Enumerations.ScopeKey.Nordrhein_Westfalen || pl.ScopeKey == Enumerations.ScopeKey.Baden_Wuerttemberg || pl.ScopeKey == Enumerations.ScopeKey.Berlin) ? 2 : ((pl.ScopeKey == Enumerations.ScopeKey.Bundeseinheitlich_West || pl.ScopeKey == Enumerations.ScopeKey.Bundeseinheitlich_Ost) ? 3 : ((pl.ScopeKey == Enumerations.ScopeKey.Bundeseinheitlich) ? 4 : 1))).ThenBy(pl => pl.SupplierGroupKey);

            var validPriceLists = queryResult.ToList();

            var separationDates = new DateTime[] { referenceDate.Value, firstDate.Value, lastDate.Value, creationDate.Value };

            if (_logger.IsTraceEnabled)
            {
                foreach (var pl in validPriceLists)
                {
                    _logger.Trace("found Pricelist: '{0}', validfrom: '{1}', company: '{2}', separation: '{3}', suppliergroupkey: '{4}', scopekey: '{5}'", pl.UserKey, pl.ValidFrom, pl.Company, pl.Separation, pl.SupplierGroupKey, pl.ScopeKey);
                }

                foreach (var separationDate in separationDates)
                {
                    _logger.Trace("found Separation Date: '{0}'", separationDate);
                }
            }

            #region auswahl der preisliste


            sytevel.Core.bl.XPO.TZalravia.RS.PriceList priceList = null;

            var isCompanySpecificPriceListCheckedAndFound = false;
            for (int i = 0; i < validPriceLists.Count; i++)
            {
                var nextPriceList = validPriceLists[i];

                _logger.Trace("nextPriceList: '{0}', validfrom: '{1}', company: '{2}', separation: '{3}', suppliergroupkey: '{4}', scopekey: '{5}'", nextPriceList.UserKey, nextPriceList.ValidFrom, nextPriceList.Company, nextPriceList.Separation, nextPriceList.SupplierGroupKey, nextPriceList.ScopeKey);

                // Same Separation-to-date mapping as GetPriceList: 1 reference, 2 first, 3 last, 4
                // creation.
                var separationKey = (int)nextPriceList.Separation - 1;
                _logger.Trace("nextPriceList: '{0}', validfrom: '{1}' compare with '{2}'", nextPriceList.UserKey, nextPriceList.ValidFrom, separationDates[separationKey]);

                if (nextPriceList.ValidFrom <= separationDates[separationKey] && !(isCompanySpecificPriceListCheckedAndFound))
                {
                    if (priceList != null && nextPriceList.ValidFrom <= priceList.ValidFrom || isCompanySpecificPriceListCheckedAndFound)
                    {
                        break;
                    }

                    priceList = nextPriceList;

                    if (priceList.Company != null && company != null)
                    {
                        isCompanySpecificPriceListCheckedAndFound = string.Equals(priceList.Company.UOID, company.UOID);
                    }
                }
            }

            #endregion

            result = priceList;

            if (result == null)
            {
                _logger.Debug("Keine gültige Preisliste für Betrieb '{0} gefunden.'" + Environment.NewLine + Environment.NewLine + "Vergleichsdatum: '{1}', Erster Termin: '{2}', Letzter Termin: '{3}', Falldatum: '{4}' >", company.DisplayCaption, referenceDate, firstDate, lastDate, creationDate);
            }

            ExceptionFactory.ThrowIf(throwOnError && result == null, "Es wurde keine gültige Preisliste für den Betrieb '{0}' gefunden.", company.DisplayCaption);

            if (result != null)
            {
                _logger.Debug("found PriceList: '{0}', validfrom: '{1}', company: '{2}', separation: '{3}', suppliergroupkey: '{4}', scopekey: '{5}'", result.UserKey, result.ValidFrom, result.Company, result.Separation, result.SupplierGroupKey, result.ScopeKey);
            }

            return result;
        }

        #endregion public methods

        #region private fields

        private bool? isDefaultGroup;
        private string userKey;
        private bool? isPrivateGroup;

        /// <summary>
        /// One NLog logger shared by all instances; the candidate dump in GetPriceList is guarded
        /// by IsTraceEnabled.
        /// </summary>
        private static readonly NLog.Logger _logger = LogManager.GetCurrentClassLogger();

        #endregion

        #region collection association fields

        /// <summary>
        /// Private collections declaring this class's end of XPO associations with _NoName entries,
        /// invoice cases, salaries and IC preferences; XPO pairs each [Association] with the
        /// matching property on the other type.
        /// </summary>
        [Association]
        private XPCollection<sytevel.Core.bl.XPO.TZalravia.DI._NoName> _PricGroupCollectionOfDINoNames
        {
            get { return this.GetCollection<sytevel.Core.bl.XPO.TZalravia.DI._NoName>("_PricGroupCollectionOfDINoNames"); }
        }

        [Association]
        private XPCollection<sytevel.Core.bl.XPO.TZalravia.IC._InvoiceCase> _PriceGroupCollectionOfInvoiceCases
        {
            get { return this.GetCollection<sytevel.Core.bl.XPO.TZalravia.IC._InvoiceCase>("_PriceGroupCollectionOfInvoiceCases"); }
        }

        [Association]
        private XPCollection<sytevel.Core.bl.XPO.TZalravia.CS.Salary> _PriceGroupCollectionOfSalaries
        {
            get { return this.GetCollection<sytevel.Core.bl.XPO.TZalravia.CS.Salary>("_PriceGroupCollectionOfSalaries"); }
        }

        [Association]
        private XPCollection<sytevel.Core.bl.XPO.TZalravia.IC._Preferences> _PricGroupCollectionOfICPreferences
        {
            get { return this.GetCollection<sytevel.Core.bl.XPO.TZalravia.IC._Preferences>("_PricGroupCollectionOfICPreferences"); }
        }

        #endregion collection association fields

    }

	/// <summary>
	/// Non-persistent wrapper that binds every Group of the given session through an XPCollection
	/// wrapped in an EntityBindingList.
	/// </summary>
	[NonPersistent]
    public class GroupContext : NonPersistentEntityContext<Group>
    {
        public GroupContext(Session session) : base(session)
        {
            Collection = new EntityBindingList<Group>(new XPCollection<Group>(Session));
        }
    }


}
