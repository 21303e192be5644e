/*
 * Compares price lists in a source database, reached over a read-only remote Ads connection built
 * from Settings, with those already imported into the default local data layer, and copies missing
 * items. Refresh groups the preferences of active companies by association, supplier and region.
 * For each group it queries matching source price lists and linked price lists, narrows them per
 * price group by scope and keeps the newest one or two, turning each into a SourcePriceList
 * through AddSourcePriceList. It then adds lists whose source version is newer than an imported
 * copy, and lets every collected list work out its import state against both databases.
 * IsImportNecessaryAsync and ImportRSItems both start from that Refresh result.
 */
using DevExpress.Xpo;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security;
using System.Threading;
using System.Threading.Tasks;

using sytevel.Common.Core.Xpo;
using sytevel.Core.bl.XPO.TZalravia.Database;
using sytevel.Core.bl.XPO.TZalravia.DI;
using sytevel.Core.bl.XPO.TZalravia.RS;
using sytevel.Core.bl.XPO.TZalravia.RS.Enumerations;
using sytevel.Components.Preislistendienst.bl.Model;
using sytevel.Components.Preislistendienst.bl.Model.Enumerations;
using sytevel.Config.Service.SYREVAN.Preislistendienst;
using sytevel.Service.Core.Xpo.Ads;
using AssociationType = sytevel.Core.bl.XPO.TZalravia.DI.Enumerations.AssociationType;
using RegionKey = sytevel.Core.bl.XPO.TZalravia.DI.Enumerations.RegionKey;

namespace sytevel.Components.Preislistendienst.bl
{
  public class PriceListCenter
  {
    #region Properties

    /// <summary>
    /// Folder that holds the assembly containing this class; set once in the constructor and never
    /// changed afterwards.
    /// </summary>
    private string _ApplicationDirectory;
    public string ApplicationDirectory
    { 
      get { return _ApplicationDirectory; } 
    }
    #endregion Properties

    #region constructor

    public PriceListCenter()
    {
      Uri uriPathInputDirectory = new Uri(Assembly.GetAssembly(typeof(PriceListCenter)).CodeBase);
      FileInfo inputDirectoryInfo = new FileInfo(uriPathInputDirectory.LocalPath);
      this._ApplicationDirectory = inputDirectoryInfo.Directory.FullName;
    }

    #endregion constructor

    #region methods

    #region public methods

    /// <summary>
    /// Returns true as soon as Refresh, run without previous price lists, yields at least one list
    /// whose ImportState is not Valid; an empty result gives false.
    /// </summary>
    public async Task<bool> IsImportNecessaryAsync(UnitOfWork unitOfWork, CancellationToken cancellationToken)
    {
      bool importIsNecessary = false;
      if ((await this.RefreshAsync(unitOfWork, false, cancellationToken)).Where(sourcePriceList => sourcePriceList.ImportState != ImportState.Valid).Count() > 0)
        importIsNecessary = true;
      return importIsNecessary;
    }

    /// <summary>
    /// Creates local Item rows for every item referenced by the current source price lists that has
    /// no local counterpart with the same UserKey; the cancellation token is only passed on to
    /// RefreshAsync.
    /// </summary>
    public async Task ImportRSItems(CancellationToken cancellationToken)
    {
      Settings configSourceAds = new Settings();

      // Only the newest list per price group is considered here, because previous price lists are
      // excluded.
      XPCollection<SourcePriceList> sourcePriceLists = await this.RefreshAsync(new XPUnitOfWork(sytevel.Common.Core.Xpo.CurrentDatabase.GetDefaultDataLayer<TZalraviaDataLayer>()), false, cancellationToken);

      var configurationSettings = sytevel.Common.Core.Xpo.CurrentDatabase.GetDefaultDataLayer<TZalraviaDataLayer>().ConfigurationSettings;
      // The SecureString, the source data layer and the source unit of work are disposed in
      // reverse order when the using blocks end.
      using (SecureString connectionString = PriceListCenter.GetSourceConnectionString())
      {
        using (TZalraviaDataLayer sourceDataLayerTPBCL = TZalraviaConnectionHelper.GetTZalraviaPublicDataLayer(configSourceAds.SourceRegisterNo, configurationSettings, connectionString, DevExpress.Xpo.DB.AutoCreateOption.SchemaAlreadyExists))
        {
          using (UnitOfWork sourceUnitOfWorkPriceList = new XPUnitOfWork(sourceDataLayerTPBCL))
          {
            // Collects item identities across all price lists; the Contains check keeps each value
            // once, so an item shared by two lists is handled only once.
            List<string> sourceItemUOIDsAll = new List<string>();
            XPQuery<Item> sourceItems = new XPQuery<Item>(sourceUnitOfWorkPriceList);
            foreach (SourcePriceList sourcePriceList in sourcePriceLists)
            {
              foreach (Item sourceItem in sourcePriceList.GetItems())
              {
                if (!sourceItemUOIDsAll.Contains(sourceItem.Identity))
                  sourceItemUOIDsAll.Add(sourceItem.Identity);
              }
            }
            using (UnitOfWork unitOfWork = new XPUnitOfWork(sytevel.Common.Core.Xpo.CurrentDatabase.GetDefaultDataLayer<TZalraviaDataLayer>()))
            {
              unitOfWork.BeginTransaction();
              foreach (string sourceItemUOID in sourceItemUOIDsAll)
              {
                // Looks up the source item whose UOID equals the collected value; when none
                // matches, that value is skipped silently.
                Item sourceItem = sourceItems.Where(sourceitem => sourceitem.UOID == sourceItemUOID).FirstOrDefault();
                if (sourceItem != null)
                {
                  // An item already present locally with the same UserKey is left untouched, so
                  // running the import again does not duplicate items by UserKey.
                  if (new XPQuery<Item>(unitOfWork).Where(item => item.UserKey == sourceItem.UserKey).Count() == 0)
                  {
                    Item item = new Item(unitOfWork);
                    item.UserKey = sourceItem.UserKey;
                    item.Caption = sourceItem.Caption;
                    item.ItemType = sourceItem.ItemType;
                    item.InsuranceItemKey = sourceItem.InsuranceItemKey;
                    if (sourceItem.Remedy != null)
                    {
                      // The remedy is matched by UserKey in the local database; when no local
                      // remedy matches, the item is created without one.
                      sytevel.Core.bl.XPO.TZalravia.HM.Remedy destinationRemedy = new XPQuery<sytevel.Core.bl.XPO.TZalravia.HM.Remedy>(unitOfWork).Where(remedy => remedy.UserKey == sourceItem.Remedy.UserKey).FirstOrDefault();
                      if (destinationRemedy != null)
                        item.Remedy = destinationRemedy;
                    }
                  }
                }
              }
              // All new items are written in this single transaction, so they are committed
              // together at the end of the loop.
              unitOfWork.CommitTransaction();
              return;
            }
          }
        }
      }
    }

    /// <summary>
    /// Task.Run only uses the token to avoid starting when it is already cancelled; Refresh itself
    /// does not observe it, and the caller's unit of work is used on a thread pool thread.
    /// </summary>
    public async Task<XPCollection<SourcePriceList>> RefreshAsync(UnitOfWork unitOfWork, bool includePreviousPriceLists, CancellationToken cancellationToken)
    {
      return await Task.Run(() => Refresh(unitOfWork, includePreviousPriceLists), cancellationToken);
    }

    /// <summary>
    /// Builds the list of source price lists relevant to the active companies plus newer versions
    /// of already imported lists, then updates the import state of each; includePreviousPriceLists
    /// keeps the two newest lists per price group instead of one.
    /// </summary>
    public XPCollection<SourcePriceList> Refresh(UnitOfWork unitOfWork, bool includePreviousPriceLists)
    {
      // Loading is disabled, so the collection holds only the SourcePriceList objects added below
      // and reads no rows from the database.
      XPCollection<SourcePriceList> sourcePriceLists = new XPCollection<SourcePriceList>(unitOfWork, false);
      using (UnitOfWork destinationUnitOfWorkPriceList = new XPUnitOfWork(sytevel.Common.Core.Xpo.CurrentDatabase.GetDefaultDataLayer<TZalraviaDataLayer>()))
      {

        #region Ermittlung des Preislisten-Verbandes

        // Only companies not marked inactive decide which associations, suppliers and regions are
        // looked up.
        IQueryable<Company> destinationCompanies = from c in new XPQuery<Company>(destinationUnitOfWorkPriceList) where c.IsInactive == false select c;
        List<Preferences> destinationPreferences = new List<Preferences>();
        foreach (Company destinationCompany in destinationCompanies)
        {
          // First throws if an active company has no DIPreferences entry; shared preference
          // objects are kept once.
          Preferences preferences = destinationCompany.DIPreferences.First();
          if (!destinationPreferences.Contains(preferences))
            destinationPreferences.Add(preferences);
        }
        // Each distinct combination of association, supplier key and region key yields one pass of
        // the lookup below; for example three companies with identical settings produce a single
        // entry.
        var associations = (from preferences in destinationPreferences group preferences by new { preferences.Association, preferences.SupplierKey, preferences.RegionKey } into @group select new { @group.Key.Association, @group.Key.SupplierKey, @group.Key.RegionKey, Count = @group.Count() }).ToList();

        #endregion Ermittlung des Preislisten-Verbandes

        #region Preislide holen

        Settings configSourceAds = new Settings();

        var configurationSettings = sytevel.Common.Core.Xpo.CurrentDatabase.GetDefaultDataLayer<TZalraviaDataLayer>().ConfigurationSettings;
        using (SecureString connectionString = PriceListCenter.GetSourceConnectionString())
        {
          // The source data layer is opened with SchemaAlreadyExists, so no tables are created in
          // the source database.
          using (TZalraviaDataLayer sourceDataLayerTPBCL = TZalraviaConnectionHelper.GetTZalraviaPublicDataLayer(configSourceAds.SourceRegisterNo, configurationSettings, connectionString, DevExpress.Xpo.DB.AutoCreateOption.SchemaAlreadyExists))
          {
            using (UnitOfWork sourceUnitOfWorkPriceList= new XPUnitOfWork(sourceDataLayerTPBCL))
            {
              
              XPQuery<PriceList> sourcePriceListQuery = new XPQuery<PriceList>(sourceUnitOfWorkPriceList);
              XPQuery<LinkedPriceList> linkedSourcePriceLists = new XPQuery<LinkedPriceList>(sourceUnitOfWorkPriceList);
              IQueryable<PriceList> filteredPriceLists;
              XPQuery<sytevel.Core.bl.XPO.TZalravia.RS.Group> priceGroups = new XPQuery<sytevel.Core.bl.XPO.TZalravia.RS.Group>(sourceUnitOfWorkPriceList);
              foreach (var preferences in associations)
              {
                // The enum name of the association is used as a substring test on the price list
                // UserKey, so any UserKey containing that name qualifies.
                string association = Enum.GetName(typeof(AssociationType), preferences.Association);
                // Converts the supplier key to SupplierGroupKey by its numeric value, not by name.
                SupplierGroupKey supplierGroupKey = (SupplierGroupKey)Enum.ToObject(typeof(SupplierGroupKey), (int)preferences.SupplierKey);
                // Keeps active lists with a version above zero that are already valid today;
                // future lists are ignored until their ValidFrom date is reached.
                filteredPriceLists = (from pricelist in sourcePriceListQuery where pricelist.Version > 0 && (pricelist.UserKey.Contains(association) == true) && pricelist.IsInactive == false && pricelist.ValidFrom <= DateTime.Today select pricelist);
                // Linked price lists are matched on the version and UserKey of their Destination,
                // but on their own IsInactive and ValidFrom values.
                filteredPriceLists = filteredPriceLists.Union(from linkedpricelist in linkedSourcePriceLists where linkedpricelist.Destination.Version > 0 && (linkedpricelist.Destination.UserKey.Contains(association) == true) && linkedpricelist.IsInactive == false && linkedpricelist.ValidFrom <= DateTime.Today select linkedpricelist);
                // A list qualifies when its supplier group equals either the numeric conversion
                // above or the group returned by SupplierKeyExtension.GetSupplierGroupKey.
                filteredPriceLists = (from pricelist in filteredPriceLists where ((int)pricelist.SupplierGroupKey == (int)supplierGroupKey || (int)pricelist.SupplierGroupKey == (int)SupplierKeyExtension.GetSupplierGroupKey(preferences.SupplierKey)) select pricelist);
                // Materialised once so the per-group filtering below runs in memory instead of
                // querying the source for every group.
                List<PriceList> priceLists = filteredPriceLists.ToList();
                // Every price group in the source is visited, including groups for which no list
                // matched; those produce nothing.
                foreach (sytevel.Core.bl.XPO.TZalravia.RS.Group priceGroup in priceGroups)
                {
                  #region Liste pro Preisgruppe filtern
                  IEnumerable<PriceList> priceGroupPriceLists = priceLists.Where(pricelist => pricelist.Group.UOID == priceGroup.UOID);

                  #region Liste nach Scope filtern

                  // Starts with lists whose scope equals the company's region converted to
                  // ScopeKey.
                  IEnumerable<PriceList> filteredPriceGroupPriceLists = priceGroupPriceLists.Where(pricelist => pricelist.ScopeKey == sytevel.Common.Extensions.EnumExtensions.ConvertToEnum<ScopeKey>(preferences.RegionKey, true));

                  // Some regions also receive the lists of their wider scope; Union drops lists
                  // already included.
                  if (preferences.RegionKey == RegionKey.Stuttgart_und_Karlsruhe || preferences.RegionKey == RegionKey.Freiburg_und_Thuebingen)
                  {
                    var service = priceGroupPriceLists.Where(pricelist => pricelist.ScopeKey == ScopeKey.Baden_Wuerttemberg);
                    filteredPriceGroupPriceLists = filteredPriceGroupPriceLists.Union(service);
                  }
                  else if (preferences.RegionKey == RegionKey.Berlin_Ost || preferences.RegionKey == RegionKey.Berlin_West)
                  {
                    var service = priceGroupPriceLists.Where(pricelist => pricelist.ScopeKey == ScopeKey.Berlin);
                    filteredPriceGroupPriceLists = filteredPriceGroupPriceLists.Union(service);
                  }
                  else if (preferences.RegionKey == RegionKey.Nordrhein || preferences.RegionKey == RegionKey.Westfalen_Lippe || preferences.RegionKey == RegionKey.Lippe)
                  {
                    var service = priceGroupPriceLists.Where(pricelist => pricelist.ScopeKey == ScopeKey.Nordrhein_Westfalen);
                    filteredPriceGroupPriceLists = filteredPriceGroupPriceLists.Union(service);
                  }

                  // Regions in the east, including Berlin_Ost, get Bundeseinheitlich_Ost lists,
                  // every other region gets Bundeseinheitlich_West; for example Berlin_Ost
                  // collects its own scope, Berlin, Bundeseinheitlich_Ost and, below,
                  // Bundeseinheitlich.
                  if (preferences.RegionKey == RegionKey.Berlin_Ost || preferences.RegionKey == RegionKey.Brandenburg || preferences.RegionKey == RegionKey.Mecklenburg_Vorpommern || preferences.RegionKey == RegionKey.Sachsen || preferences.RegionKey == RegionKey.Sachsen_Anhalt || preferences.RegionKey == RegionKey.Thueringen)
                  {
                    var service = priceGroupPriceLists.Where(pricelist => pricelist.ScopeKey == ScopeKey.Bundeseinheitlich_Ost);
                    filteredPriceGroupPriceLists = filteredPriceGroupPriceLists.Union(service);
                  }
                  else
                  {
                    var service = priceGroupPriceLists.Where(pricelist => pricelist.ScopeKey == ScopeKey.Bundeseinheitlich_West);
                    filteredPriceGroupPriceLists = filteredPriceGroupPriceLists.Union(service);
                  }

                  // Nationwide lists are added for every region.
                  var service_2 = priceGroupPriceLists.Where(pricelist => pricelist.ScopeKey == ScopeKey.Bundeseinheitlich);
                  filteredPriceGroupPriceLists = filteredPriceGroupPriceLists.Union(service_2);

                  #endregion Liste nach Scope filtern

                  #region nur die neusten Preislisten behalten

                  // Sorts newest ValidFrom first and breaks ties by ascending SupplierGroupKey, so
                  // with two candidates of equal date the lower supplier group key wins when only
                  // one is taken.
                  if (includePreviousPriceLists == true)
                    filteredPriceGroupPriceLists = filteredPriceGroupPriceLists.OrderByDescending((pricelist) => pricelist.ValidFrom).ThenBy(pricelist => pricelist.SupplierGroupKey).Take(2);
                  else
                    filteredPriceGroupPriceLists = filteredPriceGroupPriceLists.OrderByDescending((pricelist) => pricelist.ValidFrom).ThenBy(pricelist => pricelist.SupplierGroupKey).Take(1);


                  #endregion nur die neusten Preislisten behalten

                  if (filteredPriceGroupPriceLists.Count() > 0)
                  {
                    foreach (PriceList pricelist in filteredPriceGroupPriceLists)
                    {
                      // A null result means the list has no destination group locally and is not
                      // yet imported, so it is skipped.
                      SourcePriceList sourcePriceList = this.AddSourcePriceList(pricelist, unitOfWork);
                      if (sourcePriceList != null)
                      {
                        // The exact type is compared, so only LinkedPriceList itself takes this
                        // branch.
                        if (pricelist.GetType() == typeof(LinkedPriceList))
                        {
                          LinkedPriceList linkedpricelist = (pricelist as LinkedPriceList);
                          bool present = false;
                          // A linked list counts as present when a list already collected for the
                          // same destination group refers to the same Destination, either as a
                          // linked list or as that Destination itself.
                          foreach (SourcePriceList sourcePL in sourcePriceLists.Where(sourcePL => sourcePL.DestinationGroup?.UOID == sourcePriceList.DestinationGroup?.UOID))
                          {
                            PriceList foundPriceList = sourcePriceListQuery.FirstOrDefault(pl => pl.UOID == sourcePL.SourceUOID);
                            if (foundPriceList != null && foundPriceList.GetType() == typeof(LinkedPriceList))
                            {
                              if ((foundPriceList as LinkedPriceList).Destination.Identity == linkedpricelist.Destination.Identity)
                                present =  true;
                            }
                            else if (foundPriceList != null && foundPriceList.Identity == linkedpricelist.Destination.Identity)
                              present = true;
                          }
                          bool inactivePriceList = false;
                          // An inactive list is kept only while an active imported list still
                          // refers to it, here matched on the SourcePriceList's own UOID.
                          if (sourcePriceList.IsInactive == true)
                          {
                            if (new XPQuery<ImportedPriceList>(destinationUnitOfWorkPriceList).Where(destinationpricelist => destinationpricelist.Source == sourcePriceList.UOID && destinationpricelist.IsInactive == false).Count() == 0)
                              inactivePriceList = true;
                          }

                          if (present == false && inactivePriceList == false)
                            sourcePriceLists.Add(sourcePriceList);
                        }
                        else
                        {
                          // Plain lists are de-duplicated by SourceUOID, and inactive ones are
                          // kept only when an active imported list has that SourceUOID as its
                          // source.
                          bool present = (sourcePriceLists.Where(sourcePL => sourcePL.SourceUOID == sourcePriceList.SourceUOID).Count() > 0);
                          bool inactivePriceList = false;
                          if (sourcePriceList.IsInactive == true)
                          {
                            if (new XPQuery<ImportedPriceList>(destinationUnitOfWorkPriceList).Where(destinationpricelist => destinationpricelist.Source == sourcePriceList.SourceUOID && destinationpricelist.IsInactive == false).Count() == 0)
                              inactivePriceList = true;
                          }
                          if (present == false && inactivePriceList == false)
                            sourcePriceLists.Add(sourcePriceList);
                        }
                      }
                    }
                  }
                  #endregion Liste pro Preisgruppe filtern
                }
              }

              #region nicht ausgelieferte Preislisten

              XPQuery<ImportedPriceList> destinationImportedPriceLists = new XPQuery<ImportedPriceList>(destinationUnitOfWorkPriceList);
              // Every active imported list is checked against the source, regardless of the
              // association and scope filters above, so a newer version is offered even if it no
              // longer matches them.
              foreach (ImportedPriceList importedPriceList in destinationImportedPriceLists.Where(importedpricelist => importedpricelist.IsInactive == false))
              {
                // Only a source list or linked list with the same UOID and a higher version than
                // the imported copy is returned, for example imported version 3 against source
                // version 4.
                IQueryable<PriceList> missingAndMaybeUpdatePriceLists = from pricelist in sourcePriceListQuery where (pricelist.UOID == importedPriceList.Source && pricelist.Version > importedPriceList.Version) select pricelist;
                missingAndMaybeUpdatePriceLists = missingAndMaybeUpdatePriceLists.Union(from linkedpricelist in linkedSourcePriceLists where (linkedpricelist.UOID == importedPriceList.Source && linkedpricelist.Version > importedPriceList.Version) select linkedpricelist);
                foreach (PriceList missingAndMaybeUpdatePriceList in missingAndMaybeUpdatePriceLists.ToList())
                {
                  SourcePriceList sourcePriceList = this.AddSourcePriceList(missingAndMaybeUpdatePriceList, unitOfWork);
                  // Lists already collected in the loops above are not added a second time,
                  // compared by UOID.
                  if (sourcePriceLists.Where(sourcepricelist => sourcepricelist.UOID == sourcePriceList.UOID).Count() == 0)
                    sourcePriceLists.Add(sourcePriceList);
                }
              }

              #endregion nicht ausgelieferte Preislisten

              // Runs while both units of work are still open, because the import state is computed
              // against the source and the destination database.
              foreach (SourcePriceList sourcePriceList in sourcePriceLists)
              {
                sourcePriceList.UpdateImportState(sourceUnitOfWorkPriceList, destinationUnitOfWorkPriceList);
              }
            }
          }
        }

        #endregion Preislide holen
      }
      return sourcePriceLists;
    }

    #endregion public methods

    #region private methods

    /// <summary>
    /// Copies the source list's fields into a new SourcePriceList in the given unit of work and
    /// resolves its local destination group; returns null when no destination group can be found
    /// for a non-private group, unless the list was already imported.
    /// </summary>
    private SourcePriceList AddSourcePriceList(PriceList pricelist, UnitOfWork unitOfWork)
    {
      SourcePriceList sourcePriceList = null;
      Boolean create = false;
      sourcePriceList = new SourcePriceList(unitOfWork, pricelist.UOID);
      sourcePriceList.UserKey = pricelist.UserKey;
      sourcePriceList.SupplierGroupKey = pricelist.SupplierGroupKey;
      sourcePriceList.RegionKey = pricelist.RegionKey;
      sourcePriceList.ScopeKey = pricelist.ScopeKey;
      sourcePriceList.SpecialKey = pricelist.SpecialKey;
      sourcePriceList.Separation = pricelist.Separation;
      sourcePriceList.ValidFrom = pricelist.ValidFrom;
      sourcePriceList.Version = pricelist.Version;
      sourcePriceList.MaxDaysAfterTherapyStart = pricelist.MaxDaysAfterTherapyStart;
      sourcePriceList.MaxDaysBetweenTherapy = pricelist.MaxDaysBetweenTherapy;
      sourcePriceList.IsCoPaymentRequired = pricelist.IsCoPaymentRequired;
      sourcePriceList.IsInactive = pricelist.IsInactive;
      InsuranceOrganisation sourceInsuranceOrganisation = null;
      // Looks in the source database, through the price list's own session, for an insurance
      // organisation belonging to the list's group; if several match, the first is taken.
      IQueryable<InsuranceOrganisation> sourceInsuranceOrganisations = from insuranceorganisation in new XPQuery<InsuranceOrganisation>(pricelist.Session) where insuranceorganisation.PriceGroup == pricelist.Group select insuranceorganisation;
      if (sourceInsuranceOrganisations.Count() > 0)
        sourceInsuranceOrganisation = sourceInsuranceOrganisations.First();
      using (UnitOfWork unitOfWorkPriceList = new XPUnitOfWork(sytevel.Common.Core.Xpo.CurrentDatabase.GetDefaultDataLayer<TZalraviaDataLayer>()))
      {
        if (sourceInsuranceOrganisation != null)
        {
          //wenn es ein Kostenträger ist
          IQueryable<InsuranceOrganisation> destinationInsuranceOrganisations = from insuranceorganisation in new XPQuery<InsuranceOrganisation>(unitOfWorkPriceList) where insuranceorganisation.InstitutionNo == sourceInsuranceOrganisation.InstitutionNo select insuranceorganisation;
          if (destinationInsuranceOrganisations.Count() > 0)
          {
            InsuranceOrganisation destinationInsuranceOrganisation = destinationInsuranceOrganisations.First();
            sourcePriceList.DestinationGroupIdentity = destinationInsuranceOrganisation.PriceGroup.UOID;
            sourcePriceList.Organisation = string.Format("{0}", sourceInsuranceOrganisation.UserKey);
          }
          else
          {
            create = true;
          }
        }
        else
        {
          //wenn es eine Gruppe ist
          IQueryable<sytevel.Core.bl.XPO.TZalravia.RS.Group> destinationPriceGroups = from pricegroup in new XPQuery<sytevel.Core.bl.XPO.TZalravia.RS.Group>(unitOfWorkPriceList) where pricegroup.UserKey == pricelist.Group.UserKey select pricegroup;
          if (destinationPriceGroups.Count() > 0)
          {
            sourcePriceList.DestinationGroupIdentity = destinationPriceGroups.First().UOID;
            // Organisation is read back through DestinationGroup after its identity has just been
            // set.
            sourcePriceList.Organisation = string.Format("{0}", sourcePriceList.DestinationGroup.UserKey);
          }
          else
          {
            // A private group without a local match is not marked for creation, so the list is
            // still returned, just without a destination group.
            if (pricelist.Group.IsPrivateGroup == false)
              create = true;
          }
        }


        //ist diese Preisliste bereits ausgeliefert
        IQueryable<ImportedPriceList> destinationImportedPriceLists = from importedpricelist in new XPQuery<ImportedPriceList>(unitOfWorkPriceList) where importedpricelist.Source == sourcePriceList.SourceUOID select importedpricelist;

        if(destinationImportedPriceLists.Count() > 0)
        {
          var destinationImportedPriceList = destinationImportedPriceLists.First();
          sourcePriceList.DestinationPriceListUOID = destinationImportedPriceList.UOID;
          sourcePriceList.DestinationGroupIdentity = destinationImportedPriceList.Group.UOID;
          sourcePriceList.Organisation = destinationImportedPriceList.Group.UserKey;
          create = false;
        }
      }

      // Lists marked for creation are not returned, so callers receive null for them.
      if (create == true)
        sourcePriceList = null;

      return sourcePriceList;
    }
    #endregion

    /// <summary>
    /// Opens a read-only remote Ads connection to the source and returns the connection string
    /// produced by AdsTryConnect; callers own the returned SecureString and dispose it.
    /// </summary>
    public static SecureString GetSourceConnectionString() 
    {
      // Stays null unless AdsTryConnect assigns a value, and is returned as is.
      SecureString connectionString = null;

      Settings configSourceAds = new Settings();
      // DataSource becomes a UNC path on the configured server, for example server SRV1 gives
      // \\SRV1\TPBCL.ADD, with SourceRegisterNo as the server-side alias.
      using (AdsConnectionInfo connectionInfo = new AdsConnectionInfo
      {
        DataSource = string.Format("\\\\{0}\\TPBCL.ADD", configSourceAds.SourceDefaultServer),
        ServerSideAlias = configSourceAds.SourceRegisterNo,
        ServerType = Service.Core.Xpo.Ads.Enumerations.AdsServerType.REMOTE,
        UserID = "EAAAAMbtDOUF68qIoQJeYviuYOEcPI3teMPBYSjNdWe8dVCj0",
        AutoDiscovery = true,
        IsReadOnly = true
      })
      {
        // The connection info is disposed right after the attempt; only the SecureString leaves
        // this method.
        connectionInfo.AdsTryConnect(out connectionString);
      }
      return connectionString;
    }
    #endregion methods
  }
}
