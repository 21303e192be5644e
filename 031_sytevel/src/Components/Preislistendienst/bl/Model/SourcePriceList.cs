/*
 * Wraps a price list read from a separate source database and copies it into the default
 * destination database as an ImportedPriceList. UpdateImportState compares the source list with
 * the imported copy linked to it through Source and stores None, Expired, InComplete or Valid. The
 * ImportState getter turns that stored value into read-only flags and an Import default.
 * ImportPriceList runs only while Import is set: it reads the source list through its own data
 * layer, then writes the group, header fields and rates in one destination transaction. Afterwards
 * it recomputes the state and clears Import, while the two change handlers keep the destination
 * group and its identity in step.
 */
using DevExpress.Xpo;
using DevExpress.Xpo.DB;
using sytevel.Common.Core.Xpo;
using sytevel.Config.Service.SYREVAN.Preislistendienst;
using sytevel.Core.bl.XPO.TZalravia.Database;
using sytevel.Core.bl.XPO.TZalravia.RS;
using sytevel.Core.bl.XPO.TZalravia.RS.Enumerations;
using sytevel.Common.Core.Xpo.Extensions;
using sytevel.Common.Core.Xpo.Attributes;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security;
using sytevel.Components.Preislistendienst.bl.Model.Enumerations;

namespace sytevel.Components.Preislistendienst.bl.Model {
    /// <summary>
    /// All import-related properties are non-persistent, so the chosen destination, the Import flag
    /// and the import state live only as long as this object.
    /// </summary>
    public class SourcePriceList : PriceList {
        /// <summary>
        /// Identity of the list in the source database; set only by the constructor and used as the
        /// lookup key in every source query below.
        /// </summary>
        string sourceUOID;
        bool import;
        /// <summary>
        /// Written only by UpdateImportState; the ImportState getter reads it and derives the
        /// editing flags from it.
        /// </summary>
        ImportState importState;
        string organisation;
        string destinationGroupIdentity;
        Group destinationGroup;
        /// <summary>
        /// String.Empty means no destination list exists yet; both UpdateImportState and
        /// ImportPriceList compare against String.Empty, so a null value would not be treated as
        /// empty.
        /// </summary>
        string destinationPriceListUOID;

        /// <summary>
        /// The identity becomes sourceUOID, and the destination starts empty so that the first
        /// import creates a new ImportedPriceList. The locked keys are the ones ImportPriceList
        /// copies from the source list to the destination.
        /// </summary>
        public SourcePriceList(Session session, string identity): base(session) {
            this.sourceUOID = identity;
            this.DestinationPriceListUOID = String.Empty;

            this.SetPropertyReadOnly("SupplierGroupKey", true);
            this.SetPropertyReadOnly("RegionKey", true);
            this.SetPropertyReadOnly("ScopeKey", true);
            this.SetPropertyReadOnly("ValidFrom", true);
            this.SetPropertyReadOnly("UserKey", true);
        }

        [NonPersistent]
        public string SourceUOID {
            get { return sourceUOID; }
        }

        [NonPersistent]
        public bool Import {
            get { return import; }
            // ImportPriceList does nothing unless this is true; the ImportState getter can force
            // it to true, and a successful import resets it to false.
            set { SetPropertyValue<bool>("Import", ref import, value); }
        }

        [NonPersistent]
        public ImportState ImportState {
            // Reading this getter has side effects: it changes read-only flags and may set Import.
            // The state shown is therefore only as fresh as the last UpdateImportState call.
            get {
                if (importState == ImportState.Valid) {
                    SetPropertyReadOnly("Import", true);
                    SetPropertyReadOnly("Group", true);
                    SetPropertyReadOnly("DestinationGroup", true);
                    SetPropertyReadOnly("DestinationGroupIdentity", true);
                }
                else if (importState == ImportState.Expired && IsInactive == true) {
                    this.Import = true;
                    SetPropertyReadOnly("Import", true);
                    SetPropertyReadOnly("Group", true);
                    SetPropertyReadOnly("DestinationGroup", true);
                    SetPropertyReadOnly("DestinationGroupIdentity", true);
                }
                else if (importState == ImportState.InComplete || importState == ImportState.Expired) {
                    this.Import = true;
                    SetPropertyReadOnly("Import", false);
                    SetPropertyReadOnly("Group", true);
                    SetPropertyReadOnly("DestinationGroup", true);
                    SetPropertyReadOnly("DestinationGroupIdentity", true);
                }
                else if (importState == ImportState.None) {
                    SetPropertyReadOnly("Import", false);
                    SetPropertyReadOnly("Group", false);
                    SetPropertyReadOnly("DestinationGroup", false);
                    SetPropertyReadOnly("DestinationGroupIdentity", false);
                }

                return importState;
            }
        }

        [NonPersistent]
        public string Organisation {
            get { return organisation; }
            set { SetPropertyValue<string>("Organisation", ref organisation, value); }
        }

        [NonPersistent]
        public string DestinationGroupIdentity {
            get { return destinationGroupIdentity; }
            set {
                SetPropertyValue<string>("DestinationGroupIdentity", ref destinationGroupIdentity, value);
            }
        }

        /// <summary>
        /// Resolves the typed identity to a Group. Empty or null clears DestinationGroup, and an
        /// identity that matches no group's UOID also leaves DestinationGroup null.
        /// </summary>
        protected void OnDestinationGroupIdentityChanged() {
            if (string.IsNullOrEmpty(DestinationGroupIdentity)) {
                DestinationGroup = null;
                return;
            }
            // Reuses a GroupContext the session already holds under its type's full name;
            // otherwise it builds a new one.
            GroupContext context = Session.GetEntityByKey<GroupContext>(typeof(GroupContext).FullName, false);
            if (context == null)
                context = new GroupContext(Session);
            this.DestinationGroup = context.Collection.Where(pg => pg.UOID == DestinationGroupIdentity).FirstOrDefault();
        }

        [NonPersistent]
        [EntityContext(typeof(GroupContext))]
        public Group DestinationGroup {
            get { return destinationGroup;}
            set {
                SetPropertyValue<Group>("DestinationGroup", ref destinationGroup, value);
            }
        }

        /// <summary>
        /// Mirror of the handler above: clearing the group clears the identity, otherwise the
        /// identity takes the group's UOID.
        /// </summary>
        protected void OnDestinationGroupChanged() {
            if (DestinationGroup == null) {
                DestinationGroupIdentity = null;
                return;
            }
            DestinationGroupIdentity = DestinationGroup.UOID;
        }

        [NonPersistent]
        public string DestinationPriceListUOID {
            get { return destinationPriceListUOID; }
            set { SetPropertyValue<string>("DestinationPriceListUOID", ref destinationPriceListUOID, value); }
        }

        /// <summary>
        /// Needs one unit of work on the source database and one on the destination database. The
        /// result stays None when no destination is recorded, when the source list is missing, or
        /// when no copy points at it.
        /// </summary>
        public void UpdateImportState(UnitOfWork sourceUnitOfWork, UnitOfWork destinationUnitOfWork) {
            ImportState importState = ImportState.None;
            bool hasMissingItems = false;

            if (this.DestinationPriceListUOID == String.Empty)
                importState = ImportState.None;
            else {
                // If no source list has this UOID, importState keeps its initial None.
                var sourcePriceList = from pricelist in new XPQuery<PriceList>(sourceUnitOfWork) where pricelist.UOID == this.sourceUOID select pricelist;
                if(sourcePriceList.Count() > 0){
                    PriceList priceList = sourcePriceList.First<PriceList>();
                    var itemQuery = new XPQuery<Item>(destinationUnitOfWork);
                    // The copy is found through its Source link to the source UOID, not through
                    // DestinationPriceListUOID.
                    var destinationPriceList = from importedPricelist in new XPQuery<ImportedPriceList>(destinationUnitOfWork) where importedPricelist.Source == priceList.UOID select importedPricelist;
                    if (destinationPriceList.Count() > 0) {
                        ImportedPriceList importedPriceList = destinationPriceList.First<ImportedPriceList>();
                        // Example: a copy at version 3 against a source at version 4 gives
                        // Expired. Equal versions fall through to the completeness check.
                        if (importedPriceList.Version < priceList.Version)
                            importState = ImportState.Expired;
                        else {
                            // This is an exact type test, so subclasses of LinkedPriceList skip
                            // this block. The linked list's Destination rates are checked because
                            // ImportPriceList imports them as well.
                            if (priceList.GetType() == typeof(LinkedPriceList)) {
                                foreach (Rate sourceRate in (priceList as LinkedPriceList).Destination.Rates) {
                                    // A rate counts as missing when some active destination item
                                    // sharing its InsuranceItemKey has no rate on the copy. Source
                                    // rates whose key matches no active destination item are never
                                    // flagged.
                                    foreach (Item destinationPriceItem in itemQuery.Where(item => item.InsuranceItemKey == sourceRate.Item.InsuranceItemKey && item.IsInactive == false)) {
                                        if (importedPriceList.Rates.Where(rate => rate.Item.UOID == destinationPriceItem.UOID).Count() == 0) {
                                            hasMissingItems = true;
                                            break;
                                        }
                                    }
                                    // Leaves the outer loop too, because one missing item is
                                    // enough for InComplete.
                                    if (hasMissingItems)
                                        break;
                                }
                            }
                            // The list's own rates are checked for every list type, after the
                            // linked Destination rates.
                            foreach (Rate sourceRate in priceList.Rates) {
                                foreach (Item destinationPriceItem in itemQuery.Where(item => item.InsuranceItemKey == sourceRate.Item.InsuranceItemKey && item.IsInactive == false)) {
                                    if (importedPriceList.Rates.Where(rate => rate.Item.UOID == destinationPriceItem.UOID).Count() == 0) {
                                        hasMissingItems = true;
                                        break;
                                    }
                                }
                                if (hasMissingItems)
                                    break;
                            }
                            // Only missing items lower the state; differing prices or volumes
                            // still give Valid.
                            if (hasMissingItems)
                                importState = ImportState.InComplete;
                            else
                                importState = ImportState.Valid;
                        }
                    }
                    else {
                        importState = ImportState.None;
                    }
                }
                
            }
            this.importState = importState;
            // The property name must match so that bindings re-read the getter and reapply its
            // read-only flags.
            this.RaisePropertyChangedEvent("ImportState");
        }

        /// <summary>
        /// Returns the distinct items referenced by the source list's rates. It throws if the list
        /// is missing or has not been released.
        /// </summary>
        public List<Item> GetItems() {
            List<Item> items = new List<Item>();
            PriceList priceList = null;
            UnitOfWork unitOfWork;

            Settings settings = new Settings();

            var configurationSettings = CurrentDatabase.GetDefaultDataLayer<TZalraviaDataLayer>().ConfigurationSettings;

            // The password, the data layer and the unit of work are disposed in reverse order when
            // the block ends.
            using (SecureString password = PriceListCenter.GetSourceConnectionString())
            using (var ds = TZalraviaConnectionHelper.GetTZalraviaPublicDataLayer(settings.SourceRegisterNo, configurationSettings, password, AutoCreateOption.SchemaAlreadyExists))
            using (unitOfWork = new XPUnitOfWork(ds, "GetItems")) {
                var source = from entity in new XPQuery<PriceList>(unitOfWork) where entity.UOID == sourceUOID select entity;
                if (source.Count() > 0){
                    priceList = source.First<PriceList>();
                }
                
                if (priceList == null)
                    throw new Exception(string.Format("Die Preisliste mit der Identity '{0}' wurde nicht gefunden.", sourceUOID));
                // Version 0 marks a list not yet released for import.
                if (priceList.Version == 0)
                    throw new Exception(string.Format("Die Preisliste '{0}' wurd noch nicht für den Import freigegeben.", sourceUOID));
                // Contains removes duplicates, so two rates on the same item yield one entry; the
                // order follows the rates.
                foreach (Rate rate in priceList.Rates) {
                    Item item = rate.Item;
                    if (!items.Contains(item))
                        items.Add(item);
                }
            }
            return items;
        }

        /// <summary>
        /// Opens the source data layer the same way GetItems does and validates the source list
        /// identically. If any lookup throws before CommitTransaction, nothing is committed.
        /// </summary>
        public void ImportPriceList() {
            PriceList sourcePriceList = null;
            ImportedPriceList destinationPriceList = null;

            if (Import) {
                Settings settings = new Settings();

                var configurationSettings = CurrentDatabase.GetDefaultDataLayer<TZalraviaDataLayer>().ConfigurationSettings;

                using (SecureString password = PriceListCenter.GetSourceConnectionString())
                using (var ds = TZalraviaConnectionHelper.GetTZalraviaPublicDataLayer(settings.SourceRegisterNo, configurationSettings, password, AutoCreateOption.SchemaAlreadyExists))
                using (UnitOfWork unitOfWork = new XPUnitOfWork(ds, "ImportPriceList")) {
                    var source = from entity in new XPQuery<PriceList>(unitOfWork) where entity.UOID == sourceUOID select entity;
                    if (source.Count() > 0) {
                        sourcePriceList = source.First<PriceList>();
                    }

                    if (sourcePriceList == null)
                        throw new Exception(string.Format("Die Preisliste mit der Identity '{0}' wurde nicht gefunden.", sourceUOID));
                    if (sourcePriceList.Version == 0)
                        throw new Exception(string.Format("Die Preisliste '{0}' wurde noch nicht für den Import freigegeben.", sourceUOID));


                    // Destination writes go through a separate unit of work on the default data
                    // layer, inside one transaction. That transaction commits only after the
                    // group, header and rates are set.
                    using (UnitOfWork destinationUoW = new XPUnitOfWork(CurrentDatabase.GetDefaultDataLayer<TZalraviaDataLayer>(), "ImportPriceList")) {
                        destinationUoW.BeginTransaction();

                        var destinationPriceGroups = new XPQuery<Group>(destinationUoW);
                        var destinationPriceItems = new XPQuery<Item>(destinationUoW);

                        Group destinationPriceGroup = null;

                        // An explicitly chosen group must exist in the destination. Otherwise a
                        // group with the source group's UserKey is reused, or a new one is created
                        // with that UserKey and the same private flag.
                        if (this.DestinationGroup != null) {
                            var result = from priceGroup in destinationPriceGroups where priceGroup.UOID == this.DestinationGroup.UOID select priceGroup;
                            if (result.Count() > 0){
                                destinationPriceGroup = result.First<Group>();
                            }
                            if (destinationPriceGroup == null)
                                throw new Exception(string.Format("Die Zielpreisgruppe mit der Identity '{0}' wurde nicht gefunden", this.DestinationGroup.UOID));
                        }
                        else {
                            var result = from priceGroup in destinationPriceGroups where priceGroup.UserKey == sourcePriceList.Group.UserKey select priceGroup;
                            if (result.Count() > 0) {
                                destinationPriceGroup = result.First<Group>();
                            }
                            if (destinationPriceGroup == null) {
                                destinationPriceGroup = new Group(destinationUoW);
                                destinationPriceGroup.UserKey = sourcePriceList.Group.UserKey;
                                destinationPriceGroup.IsPrivateGroup = sourcePriceList.Group.IsPrivateGroup;
                            }
                        }

                        // An existing destination list is reused and keeps its own group;
                        // destinationPriceGroup is assigned only to a newly created list.
                        if (this.DestinationPriceListUOID != String.Empty) {
                            var result = from pricelist in new XPQuery<ImportedPriceList>(destinationUoW) where pricelist.UOID == this.DestinationPriceListUOID select pricelist;
                            if (result.Count() > 0) {
                                destinationPriceList = result.First<ImportedPriceList>();
                            }
                            if (destinationPriceList == null)
                                throw new Exception(string.Format("Die Zielpreisliste mit der Identity '{0}' wurde nicht gefunden.", this.DestinationPriceListUOID));
                        }
                        else {
                            destinationPriceList = new ImportedPriceList(destinationUoW);
                            destinationPriceList.Group = destinationPriceGroup;
                            // Storing the new UOID lets UpdateImportState get past its None
                            // shortcut, and later imports update this list instead of creating
                            // another.
                            this.DestinationPriceListUOID = destinationPriceList.UOID;
                        }
                        destinationPriceList.IsCoPaymentRequired = sourcePriceList.IsCoPaymentRequired;
                        destinationPriceList.DayCalculator = sourcePriceList.DayCalculator;
                        destinationPriceList.Currency = sourcePriceList.Currency;
                        destinationPriceList.MaxDaysAfterTherapyStart = sourcePriceList.MaxDaysAfterTherapyStart;
                        destinationPriceList.MaxDaysBetweenTherapy = sourcePriceList.MaxDaysBetweenTherapy;
                        destinationPriceList.RegionKey = sourcePriceList.RegionKey;
                        destinationPriceList.ScopeKey = sourcePriceList.ScopeKey;
                        destinationPriceList.Separation = sourcePriceList.Separation;
                        destinationPriceList.SpecialKey = sourcePriceList.SpecialKey;
                        destinationPriceList.SupplierGroupKey = sourcePriceList.SupplierGroupKey;
                        destinationPriceList.ValidFrom = sourcePriceList.ValidFrom;
                        // UpdateImportState later compares this copied Version against the source
                        // to detect an expired copy.
                        destinationPriceList.Version = sourcePriceList.Version;
                        destinationPriceList.IsInactive = sourcePriceList.IsInactive;
                        destinationPriceList.ErsteAbrechnungAb = sourcePriceList.ErsteAbrechnungAb;

                        // UpdateImportState locates the copy through this Source link.
                        destinationPriceList.Source = sourcePriceList.UOID;
                        destinationPriceList.SourceUserKey = sourcePriceList.UserKey;
                        // Example: group UserKey G1 with a ValidFrom in March gives "G1
                        // <year>.03". A null ValidFrom falls back to DateTime.MinValue and gives
                        // "G1 0001.01".
                        destinationPriceList.UserKey = String.Format("{0} {1}", destinationPriceList.Group.UserKey, destinationPriceList.ValidFrom.GetValueOrDefault().ToString("yyyy.MM"));

                        // These are exact type tests, so any other PriceList subclass gets its
                        // header copied but no rates. For a linked list, the Destination rates go
                        // in first and the list's own rates second, so an own rate for the same
                        // item overwrites the imported rate from the first pass.
                        if(sourcePriceList.GetType() == typeof(PriceList)) {
                            this.ImportRates(destinationPriceList, sourcePriceList.Rates);
                        }
                        else if(sourcePriceList.GetType() == typeof(LinkedPriceList)) {
                            LinkedPriceList linkedPriceList = sourcePriceList as LinkedPriceList;
                            this.ImportRates(destinationPriceList, linkedPriceList.Destination.Rates);
                            this.ImportRates(destinationPriceList, linkedPriceList.Rates);
                        }

                        // The state is recomputed only after commit, with the still-open source
                        // unit of work. Clearing Import makes a repeat call a no-op until the flag
                        // is set again.
                        destinationUoW.CommitTransaction();
                        this.UpdateImportState(unitOfWork, destinationUoW);
                        this.Import = false;
                    }
                }
            }
        }
        
        /// <summary>
        /// Leaves at most one active item per InsuranceItemKey among items that are not Prior,
        /// Additional or SpecialPosition. Example: A, B and C share key K and A is visited first,
        /// so B and C are set inactive and saved.
        /// </summary>
        private void DeactivateItems(XPQuery<Item> destinationItems) {
            var query = destinationItems.Where(item => item.ItemType != ItemType.Prior && item.ItemType != ItemType.Additional && item.ItemType != ItemType.SpecialPosition && item.IsInactive == false && item.InsuranceItemKey != null);
            foreach (Item destinationItem in query) {
                // An item switched off by an earlier iteration is skipped here, so it cannot
                // deactivate the survivor.
                if (destinationItem.IsInactive == false) {
                    foreach (Item item in query.Where(item => item.UOID != destinationItem.UOID && item.InsuranceItemKey == destinationItem.InsuranceItemKey)) {
                        item.IsInactive = true;
                        item.Save();
                    }
                }
            }
        }

        /// <summary>
        /// Writes rates for the destination list's session. Each source rate is matched by
        /// InsuranceItemKey to the active destination items.
        /// </summary>
        private void ImportRates(ImportedPriceList destinationPriceList, IEnumerable<Rate> ratesToImport) {
            XPQuery<Item> itemQuery = new XPQuery<Item>(destinationPriceList.Session);
            // Runs before matching so that, for the filtered item types, each key maps to a single
            // active item.
            DeactivateItems(itemQuery);

            foreach (Rate sourceRate in ratesToImport) {
                foreach (Item destinationPriceItem in itemQuery.Where(item => item.InsuranceItemKey == sourceRate.Item.InsuranceItemKey && item.IsInactive == false)) {
                    if (destinationPriceItem.IsInactive == false) {
                        Rate destinationRate = null;
                        // Only rates flagged IsImported are overwritten, and only the key, volume
                        // and price are updated.
                        IEnumerable<Rate> query = destinationPriceList.Rates.Where(rate => rate.Item.UOID == destinationPriceItem.UOID && rate.IsImported == true);
                        if (query.Count() > 0) {
                            destinationRate = query.First<Rate>();
                            destinationRate.InsuranceItemKey = sourceRate.InsuranceItemKey;
                            destinationRate.Volume = sourceRate.Volume;
                            destinationRate.Price = sourceRate.Price;
                        }
                        else {
                            // A non-imported rate for the item blocks creating a new one, so
                            // manually entered rates are neither changed nor duplicated.
                            if (destinationPriceList.Rates.Where(rate => rate.Item.UOID == destinationPriceItem.UOID).Count() == 0) {
                                destinationRate = new Rate(destinationPriceList.Session);
                                destinationRate.Item = destinationPriceItem;
                                destinationRate.InsuranceItemKey = sourceRate.InsuranceItemKey;
                                destinationRate.Volume = sourceRate.Volume;
                                destinationRate.Price = sourceRate.Price;
                                destinationRate.IsImported = true;
                                destinationPriceList.Rates.Add(destinationRate);
                            }
                        }
                    }
                }
            }
        }
    }
}
