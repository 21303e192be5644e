/*
 * Reads a comma-separated price list export and turns it into price list, linked price list and
 * rate objects in a DevExpress XPO unit of work. The public ParsePriceListFile cleans the file
 * into a temporary copy and parses its header line and rate lines into a CSV-side PriceList model.
 * Each rate's position number is resolved to nationwide insurance item keys through an XML mapping
 * file that the constructor loads. The result is then walked once per scope key, matching existing
 * database objects or creating new ones. Nothing here commits the unit of work; the caller owns
 * that step.
 */
using Microsoft.VisualBasic.FileIO;
using NLog;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using sytevel.Components.Preislistendienst.bl.CSVImport.Model.Enumerations;
using sytevel.Core.bl.XPO.TZalravia.RS;
using sytevel.Common.Core.Xml;
using sytevel.Common.Core;
using sytevel.Common.Extensions;
using sytevel.Config.Service.SYREVAN.Preislistendienst;

namespace sytevel.Components.Preislistendienst.bl.CSVImport.Model
{
    /// <summary>
    /// Each instance holds one deserialized mapping file; the public entry point creates a second
    /// instance for parsing, so the mapping file is read twice per import.
    /// </summary>
    public class PriceListFileHelper
    {
        /// <summary>
        /// Used only to trace the interval text cut out of rate descriptions.
        /// </summary>
        private static readonly Logger logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Set once in the constructor and only read afterwards, by ParseInsuranceItemKeys when it
        /// maps a CSV position number to its insurance item keys.
        /// </summary>
        private InsuranceItemKeyMappingFile _InsuranceItemKeyMappingFile;

        /// <summary>
        /// The mapping path comes from Settings; a missing file stops construction with an
        /// exception, so no helper exists without a loaded mapping.
        /// </summary>
        public PriceListFileHelper()
        {
            Settings setting = new Settings();
            // Only the file's existence is checked here; a file that exists but does not
            // deserialize fails inside XmlUnSerialize instead.
            if (File.Exists(setting.InsuranceItemKeyMapping))
                _InsuranceItemKeyMappingFile = XmlHelper.XmlUnSerialize<InsuranceItemKeyMappingFile>(setting.InsuranceItemKeyMapping);
            else
                throw new Exception(string.Format("Die Mapping Datei '{0}' für die Positionsnummern existiert nicht.", setting.InsuranceItemKeyMapping));
        }

        /// <summary>
        /// Parses the file, then for every scope key in the file finds or creates one main price
        /// list, its rates and the linked price lists that point to it, and returns all of these in
        /// one collection. Re-running the same file finds the lists created before, because lookups
        /// match on the "[Identity]" prefix that GetUserKey writes, together with ValidFrom, scope
        /// and group.
        /// </summary>
        public DevExpress.Xpo.XPCollection<Core.bl.XPO.TZalravia.RS.PriceList> ParsePriceListFile(DevExpress.Xpo.UnitOfWork unitOfWork, string priceListFile)
        {
            DevExpress.Xpo.XPCollection<sytevel.Core.bl.XPO.TZalravia.RS.PriceList> priceLists;

            try
            {
                // The false argument stops the collection from loading objects from the data
                // store, so it holds only the lists this method adds.
                priceLists = new DevExpress.Xpo.XPCollection<Core.bl.XPO.TZalravia.RS.PriceList>(unitOfWork, false);
                // Checked again inside the private parser; this early check fails before any
                // parsing or temporary file work.
                if (!File.Exists(priceListFile)) throw new Exception(string.Format("Die Datei '{0}' existiert nicht oder ist ungültig.", priceListFile));

                // A second helper is used for parsing, so its own freshly loaded mapping file
                // resolves the position numbers.
                PriceListFileHelper priceListFileHelper = new PriceListFileHelper();
                // If the file yields no scope keys, the loop below never runs and an empty
                // collection is returned.
                PriceList csvPriceList = priceListFileHelper.ParsePriceListFile(priceListFile);

                // These are declared outside the scope loop on purpose: the main list is chosen
                // for the first scope key only, and every later scope key links to that same main
                // list.
                Core.bl.XPO.TZalravia.RS.PriceList destinationPriceList = null;
                Core.bl.XPO.TZalravia.RS.LinkedPriceList destinationLinkedPriceList = null;

                // Each pass adds lists for one scope key. For scope keys S1 and S2 in the
                // all-groups case, S1 gets the RVO main list with rates plus linked AOK, BKK, IKK
                // and KBS lists, and S2 gets linked RVO, AOK, BKK, IKK and KBS lists that all
                // point at the S1 main list.
                foreach (ScopeKey csvScopeKey in csvPriceList.ScopeKeys)
                {
                    // When all four of AOK, BKK, IKK and NAPPS are named in the header, the main
                    // list is stored under group "RVO" and NAPPS appears as the linked "KBS" list;
                    // otherwise the groups from the file are used directly.
                    if (csvPriceList.PriceGroups.Contains(PriceGroup.AOK) &&
                                csvPriceList.PriceGroups.Contains(PriceGroup.BKK) &&
                                csvPriceList.PriceGroups.Contains(PriceGroup.IKK) &&
                                csvPriceList.PriceGroups.Contains(PriceGroup.NAPPS))
                    {
                        // True only on the first scope key, so rates are written only to the main
                        // list.
                        if (destinationPriceList == null)
                        {
                            // An existing list from an earlier import of the same identity, date,
                            // scope and group is reused, and its rates are updated in place below.
                            destinationPriceList = GetDestinationPriceList(unitOfWork, csvPriceList, csvScopeKey, "RVO");
                            if (destinationPriceList == null)
                            {
                                // New main lists take their group, scope, supplier group,
                                // separation and validity from the CSV header; GetPriceGroup
                                // returns null when no group with that key exists, and the list is
                                // then created without a group.
                                destinationPriceList = new Core.bl.XPO.TZalravia.RS.PriceList(unitOfWork);
                                destinationPriceList.Group = GetPriceGroup(unitOfWork, "RVO");
                                destinationPriceList.ScopeKey = GetScopeKey(csvScopeKey);
                                destinationPriceList.Currency = Core.bl.XPO.TZalravia.RS.Enumerations.Currency.EUR;
                                destinationPriceList.IsCoPaymentRequired = csvPriceList.CoPaymentRequired;
                                destinationPriceList.SupplierGroupKey = GetSupplierGroupKey(csvPriceList.SupplierKey);
                                destinationPriceList.Separation = GetSeparation(csvPriceList.Separation);
                                destinationPriceList.ValidFrom = csvPriceList.ValidFrom;
                                // These fixed values are set only on creation; a reused list keeps
                                // whatever limits and day calculator it already has.
                                destinationPriceList.MaxDaysAfterTherapyStart = 14;
                                destinationPriceList.MaxDaysBetweenTherapy = 14;
                                destinationPriceList.DayCalculator = Core.bl.XPO.TZalravia.RS.Enumerations.DayCalculator.WeekDays;
                                // The key begins with "[Identity]", which is exactly the prefix
                                // GetDestinationPriceList searches for on a later import.
                                destinationPriceList.UserKey = GetUserKey(csvPriceList);
                            }
                            // Reused lists are added too, so the caller receives every list
                            // touched by this import, not only new ones.
                            priceLists.Add(destinationPriceList);
                            //Items
                            foreach (PriceRate csvPriceRate in csvPriceList.Rates)
                            {
                                // One CSV rate can fan out to several database items: every mapped
                                // insurance item key and every item carrying that key yields a
                                // rate on the main list.
                                foreach (Core.bl.XPO.TZalravia.RS.Item destinationPriceItem in GetDestinationPriceItems(unitOfWork, csvPriceRate.InsuranceItemKeys))
                                {
                                    // GetDestinationPriceItems only returns query results, so this
                                    // guards against null entries in that list.
                                    if (destinationPriceItem != null)
                                    {
                                        // Existing rates are found by item on the main list, so a
                                        // repeated import updates prices instead of adding a
                                        // second rate for the same item.
                                        Core.bl.XPO.TZalravia.RS.Rate destinationRate = GetDestinationRate(unitOfWork, destinationPriceItem, destinationPriceList);
                                        if (destinationRate == null)
                                        {
                                            destinationRate = new Core.bl.XPO.TZalravia.RS.Rate(unitOfWork);
                                            destinationRate.Item = destinationPriceItem;
                                            destinationRate.PriceList = destinationPriceList;
                                            // The description is rewritten in place on the CSV
                                            // rate, so later items and scope passes see the
                                            // normalized text; this is repeatable because
                                            // "Zeitintervalle:" does not contain "Zeitintervall:".
                                            csvPriceRate.Description = csvPriceRate.Description.Replace("Zeitinervalle:", "Zeitintervalle:");
                                            csvPriceRate.Description = csvPriceRate.Description.Replace("Zeitintervall:", "Zeitintervalle:");
                                            if (csvPriceRate.Description.Contains("Zeitintervalle:"))
                                            {
                                                int timeIntervallAsInt = 1;
                                                // Empty pieces are removed, so a description that
                                                // starts with the marker gives only one piece, and
                                                // the interval stays at 1; the number is read from
                                                // the second piece, the text after the first marker.
                                                string[] timeIntervallASStrings = csvPriceRate.Description.Split(new string[] { "Zeitintervalle:" }, StringSplitOptions.RemoveEmptyEntries);
                                                // A parenthesis after the number is cut off before
                                                // parsing, as in the sample in the next comment.
                                                if (timeIntervallASStrings.Length >= 2 && timeIntervallASStrings[1].Contains("("))
                                                {
                                                    // beispiel string: "200 (CV200)"
                                                    string timeIntervallASString = timeIntervallASStrings[1].SubstringBefore("(", StringComparison.OrdinalIgnoreCase).Trim();
                                                    logger.Trace("timeIntervallASString: '{0}'", timeIntervallASString);

                                                    timeIntervallAsInt = int.Parse(timeIntervallASString);
                                                }
                                                else if (timeIntervallASStrings.Length >= 2)
                                                {
                                                    // A non-numeric piece makes int.Parse throw, which
                                                    // ends the whole import through the outer catch.
                                                    timeIntervallAsInt = int.Parse(timeIntervallASStrings[1].Trim());
                                                }

                                                // The CSV price is for the whole interval and the
                                                // rate stores a unit price: with price 12.00 and
                                                // interval 4, Price is 3.00 and Volume is 4. An
                                                // interval of 0 makes the decimal division throw.
                                                destinationRate.Price = Convert.ToDecimal(csvPriceRate.Price) / timeIntervallAsInt;
                                                destinationRate.Volume = timeIntervallAsInt;
                                            }
                                            else
                                            {
                                                // Without the marker, the price is taken as is and
                                                // Volume is left at whatever a new Rate starts with.
                                                destinationRate.Price = Convert.ToDecimal(csvPriceRate.Price);
                                            }
                                            // A five-character position number has its first
                                            // character replaced by "X", for example "M1234"
                                            // becomes "X1234"; keys of other lengths are stored
                                            // unchanged. This applies only to new rates; existing
                                            // rates keep their key.
                                            if (csvPriceRate.ItemKey.Length == 5)
                                                destinationRate.InsuranceItemKey = string.Format("X{0}", csvPriceRate.ItemKey.Substring(1));
                                            else
                                                destinationRate.InsuranceItemKey = csvPriceRate.ItemKey;
                                        }
                                        else
                                        {
                                            // Existing rates get price and volume from the interval
                                            // as new rates do.
                                            csvPriceRate.Description = csvPriceRate.Description.Replace("Zeitinervalle:", "Zeitintervalle:").Replace("Zeitintervall:", "Zeitintervalle:");
                                            // For an existing rate, the same interval rule
                                            // applies, but the parse is written in one expression.
                                            string[] timeIntervallASStrings = csvPriceRate.Description.Split(new string[] { "Zeitintervalle:" }, StringSplitOptions.RemoveEmptyEntries);
                                            // Both conditions are needed before the interval is
                                            // read; with the marker but no second piece, the else
                                            // branch sets Volume to 1.
                                            if (csvPriceRate.Description.Contains("Zeitintervalle:") && timeIntervallASStrings.Length >= 2)
                                            {
                                                // Uses the part before "(" when there is one,
                                                // otherwise the whole trimmed piece, matching the
                                                // two branches used for new rates.
                                                int timeIntervallAsInt = int.Parse(timeIntervallASStrings[1].Contains("(") ? timeIntervallASStrings[1].SubstringBefore("(", StringComparison.OrdinalIgnoreCase).Trim() : timeIntervallASStrings[1].Trim());
                                                destinationRate.Price = Convert.ToDecimal(csvPriceRate.Price) / timeIntervallAsInt;
                                                destinationRate.Volume = timeIntervallAsInt;
                                            }
                                            else
                                            {
                                                // Volume is reset to 1 only when the marker is
                                                // present but carries no number; without the marker
                                                // an existing rate keeps its old volume.
                                                destinationRate.Price = Convert.ToDecimal(csvPriceRate.Price);
                                                if (csvPriceRate.Description.Contains("Zeitintervalle:"))
                                                    destinationRate.Volume = 1;
                                            }
                                        }
                                    }
                                }
                            }
                            //AOK
                            destinationLinkedPriceList = GetDestinationLinkedPriceList(unitOfWork, destinationPriceList, csvScopeKey, "AOK");
                            // Each linked list is looked up by main list, scope and group key, so
                            // repeat imports reuse it; a new one is tied to the main list through
                            // Destination.
                            if (destinationLinkedPriceList == null)
                            {
                                destinationLinkedPriceList = new Core.bl.XPO.TZalravia.RS.LinkedPriceList(unitOfWork);
                                destinationLinkedPriceList.Group = GetPriceGroup(unitOfWork, "AOK");
                                destinationLinkedPriceList.ScopeKey = GetScopeKey(csvScopeKey);
                                destinationLinkedPriceList.SupplierGroupKey = GetSupplierGroupKey(csvPriceList.SupplierKey);
                                destinationLinkedPriceList.Destination = destinationPriceList;
                            }
                            // The four linked lists for the first scope key follow the same
                            // find-or-create pattern and differ only in the group key.
                            priceLists.Add(destinationLinkedPriceList);
                            //BKK
                            destinationLinkedPriceList = GetDestinationLinkedPriceList(unitOfWork, destinationPriceList, csvScopeKey, "BKK");
                            if (destinationLinkedPriceList == null)
                            {
                                destinationLinkedPriceList = new Core.bl.XPO.TZalravia.RS.LinkedPriceList(unitOfWork);
                                destinationLinkedPriceList.Group = GetPriceGroup(unitOfWork, "BKK");
                                destinationLinkedPriceList.ScopeKey = GetScopeKey(csvScopeKey);
                                destinationLinkedPriceList.SupplierGroupKey = GetSupplierGroupKey(csvPriceList.SupplierKey);
                                destinationLinkedPriceList.Destination = destinationPriceList;
                            }
                            priceLists.Add(destinationLinkedPriceList);
                            //IKK
                            destinationLinkedPriceList = GetDestinationLinkedPriceList(unitOfWork, destinationPriceList, csvScopeKey, "IKK");
                            if (destinationLinkedPriceList == null)
                            {
                                destinationLinkedPriceList = new Core.bl.XPO.TZalravia.RS.LinkedPriceList(unitOfWork);
                                destinationLinkedPriceList.Group = GetPriceGroup(unitOfWork, "IKK");
                                destinationLinkedPriceList.ScopeKey = GetScopeKey(csvScopeKey);
                                destinationLinkedPriceList.SupplierGroupKey = GetSupplierGroupKey(csvPriceList.SupplierKey);
                                destinationLinkedPriceList.Destination = destinationPriceList;
                            }
                            priceLists.Add(destinationLinkedPriceList);
                            //KBS
                            destinationLinkedPriceList = GetDestinationLinkedPriceList(unitOfWork, destinationPriceList, csvScopeKey, "KBS");
                            if (destinationLinkedPriceList == null)
                            {
                                destinationLinkedPriceList = new Core.bl.XPO.TZalravia.RS.LinkedPriceList(unitOfWork);
                                destinationLinkedPriceList.Group = GetPriceGroup(unitOfWork, "KBS");
                                destinationLinkedPriceList.ScopeKey = GetScopeKey(csvScopeKey);
                                destinationLinkedPriceList.SupplierGroupKey = GetSupplierGroupKey(csvPriceList.SupplierKey);
                                destinationLinkedPriceList.Destination = destinationPriceList;
                            }
                            // KBS stands in for NAPPS here, as in the name mapping used for other
                            // files.
                            priceLists.Add(destinationLinkedPriceList);
                        }
                        else
                        {
                            //RVO
                            destinationLinkedPriceList = GetDestinationLinkedPriceList(unitOfWork, destinationPriceList, csvScopeKey, "RVO");
                            if (destinationLinkedPriceList == null)
                            {
                                destinationLinkedPriceList = new Core.bl.XPO.TZalravia.RS.LinkedPriceList(unitOfWork);
                                destinationLinkedPriceList.Group = GetPriceGroup(unitOfWork, "RVO");
                                destinationLinkedPriceList.ScopeKey = GetScopeKey(csvScopeKey);
                                destinationLinkedPriceList.SupplierGroupKey = GetSupplierGroupKey(csvPriceList.SupplierKey);
                                destinationLinkedPriceList.Destination = destinationPriceList;
                            }
                            priceLists.Add(destinationLinkedPriceList);
                            //AOK
                            destinationLinkedPriceList = GetDestinationLinkedPriceList(unitOfWork, destinationPriceList, csvScopeKey, "AOK");
                            if (destinationLinkedPriceList == null)
                            {
                                destinationLinkedPriceList = new Core.bl.XPO.TZalravia.RS.LinkedPriceList(unitOfWork);
                                destinationLinkedPriceList.Group = GetPriceGroup(unitOfWork, "AOK");
                                destinationLinkedPriceList.ScopeKey = GetScopeKey(csvScopeKey);
                                destinationLinkedPriceList.SupplierGroupKey = GetSupplierGroupKey(csvPriceList.SupplierKey);
                                destinationLinkedPriceList.Destination = destinationPriceList;
                            }
                            priceLists.Add(destinationLinkedPriceList);
                            //BKK
                            destinationLinkedPriceList = GetDestinationLinkedPriceList(unitOfWork, destinationPriceList, csvScopeKey, "BKK");
                            if (destinationLinkedPriceList == null)
                            {
                                destinationLinkedPriceList = new Core.bl.XPO.TZalravia.RS.LinkedPriceList(unitOfWork);
                                destinationLinkedPriceList.Group = GetPriceGroup(unitOfWork, "BKK");
                                destinationLinkedPriceList.ScopeKey = GetScopeKey(csvScopeKey);
                                destinationLinkedPriceList.SupplierGroupKey = GetSupplierGroupKey(csvPriceList.SupplierKey);
                                destinationLinkedPriceList.Destination = destinationPriceList;
                            }
                            priceLists.Add(destinationLinkedPriceList);
                            //IKK
                            destinationLinkedPriceList = GetDestinationLinkedPriceList(unitOfWork, destinationPriceList, csvScopeKey, "IKK");
                            if (destinationLinkedPriceList == null)
                            {
                                destinationLinkedPriceList = new Core.bl.XPO.TZalravia.RS.LinkedPriceList(unitOfWork);
                                destinationLinkedPriceList.Group = GetPriceGroup(unitOfWork, "IKK");
                                destinationLinkedPriceList.ScopeKey = GetScopeKey(csvScopeKey);
                                destinationLinkedPriceList.SupplierGroupKey = GetSupplierGroupKey(csvPriceList.SupplierKey);
                                destinationLinkedPriceList.Destination = destinationPriceList;
                            }
                            priceLists.Add(destinationLinkedPriceList);
                            //KBS
                            destinationLinkedPriceList = GetDestinationLinkedPriceList(unitOfWork, destinationPriceList, csvScopeKey, "KBS");
                            if (destinationLinkedPriceList == null)
                            {
                                destinationLinkedPriceList = new Core.bl.XPO.TZalravia.RS.LinkedPriceList(unitOfWork);
                                destinationLinkedPriceList.Group = GetPriceGroup(unitOfWork, "KBS");
                                destinationLinkedPriceList.ScopeKey = GetScopeKey(csvScopeKey);
                                destinationLinkedPriceList.SupplierGroupKey = GetSupplierGroupKey(csvPriceList.SupplierKey);
                                destinationLinkedPriceList.Destination = destinationPriceList;
                            }
                            priceLists.Add(destinationLinkedPriceList);
                        }
                    }
                    else
                    {
                        // With a partial set of groups, the first group in header order becomes
                        // the main list for the first scope key, and every other group becomes a
                        // linked list.
                        if (destinationPriceList == null)
                        {
                            //Erste verfügbare Preisgruppe für die Hauptpreisliste verwenden
                            foreach(var csvPriceGroup in csvPriceList.PriceGroups)
                            {
                                // destinationPriceList is set on the first pass through this loop,
                                // so this branch runs once and the else branch handles every later
                                // group.
                                if (destinationPriceList == null)
                                {
                                    // CSV group names are mapped to the database group keys: NAPPS
                                    // to KBS, SVLFG to LKK, BEI to BEIHILFE, POSTA to POST and
                                    // VDAK to VDEK; any other name is used unchanged.
                                    string priceGroup = Enum.GetName(typeof(PriceGroup), csvPriceGroup);
                                    if (priceGroup == "NAPPS")
                                        priceGroup = "KBS"; //Entgegen der Bezeichnung in den CSV Files muss für Nordrehin-Westfalen diese Verwalten gefunden werden.
                                    if (priceGroup == "SVLFG")
                                        priceGroup = "LKK";
                                    if (priceGroup == "BEI")
                                        priceGroup = "BEIHILFE";
                                    if (priceGroup == "POSTA")
                                        priceGroup = "POST";
                                    if (priceGroup == "VDAK")
                                        priceGroup = "VDEK";

                                    // The lookup uses the mapped name, so a file with NAPPS finds
                                    // or creates a list whose group key is KBS.
                                    destinationPriceList = GetDestinationPriceList(unitOfWork, csvPriceList, csvScopeKey, priceGroup);
                                    if (destinationPriceList == null)
                                    {
                                        destinationPriceList = new Core.bl.XPO.TZalravia.RS.PriceList(unitOfWork);
                                        destinationPriceList.Group = GetPriceGroup(unitOfWork, priceGroup);
                                        destinationPriceList.ScopeKey = GetScopeKey(csvScopeKey);
                                        destinationPriceList.Currency = Core.bl.XPO.TZalravia.RS.Enumerations.Currency.EUR;
                                        destinationPriceList.IsCoPaymentRequired = csvPriceList.CoPaymentRequired;
                                        destinationPriceList.SupplierGroupKey = GetSupplierGroupKey(csvPriceList.SupplierKey);
                                        destinationPriceList.Separation = GetSeparation(csvPriceList.Separation);
                                        destinationPriceList.ValidFrom = csvPriceList.ValidFrom;
                                        destinationPriceList.MaxDaysAfterTherapyStart = 14;
                                        destinationPriceList.MaxDaysBetweenTherapy = 14;
                                        destinationPriceList.DayCalculator = Core.bl.XPO.TZalravia.RS.Enumerations.DayCalculator.WeekDays;
                                        destinationPriceList.UserKey = GetUserKey(csvPriceList);
                                    }
                                    // From here on the rate handling follows the all-groups
                                    // branch, applied to this group's main list.
                                    priceLists.Add(destinationPriceList);
                                    //Items
                                    foreach (PriceRate csvPriceRate in csvPriceList.Rates)
                                    {
                                        // Items are resolved from the insurance item keys that
                                        // ParseInsuranceItemKeys set on the CSV rate.
                                        foreach (Core.bl.XPO.TZalravia.RS.Item destinationPriceItem in GetDestinationPriceItems(unitOfWork, csvPriceRate.InsuranceItemKeys))
                                        {
                                            if (destinationPriceItem != null)
                                            {
                                                // A rate already on this main list for the item is
                                                // updated rather than added again.
                                                Core.bl.XPO.TZalravia.RS.Rate destinationRate = GetDestinationRate(unitOfWork, destinationPriceItem, destinationPriceList);
                                                if (destinationRate == null)
                                                {
                                                    destinationRate = new Core.bl.XPO.TZalravia.RS.Rate(unitOfWork);
                                                    destinationRate.Item = destinationPriceItem;
                                                    destinationRate.PriceList = destinationPriceList;
                                                    csvPriceRate.Description = csvPriceRate.Description.Replace("Zeitinervalle:", "Zeitintervalle:");
                                                    csvPriceRate.Description = csvPriceRate.Description.Replace("Zeitintervall:", "Zeitintervalle:");
                                                    if (csvPriceRate.Description.Contains("Zeitintervalle:"))
                                                    {
                                                        int timeIntervallAsInt = 1;
                                                        string[] timeIntervallASStrings = csvPriceRate.Description.Split(new string[] { "Zeitintervalle:" }, StringSplitOptions.RemoveEmptyEntries);
                                                        if (timeIntervallASStrings.Length >= 2 && timeIntervallASStrings[1].Contains("("))
                                                        {
                                                            // beispiel string: "200 (CV200)"
                                                            string timeIntervallASString = timeIntervallASStrings[1].SubstringBefore("(", StringComparison.OrdinalIgnoreCase).Trim();
                                                            logger.Trace("timeIntervallASString: '{0}'", timeIntervallASString);

                                                            timeIntervallAsInt = int.Parse(timeIntervallASString);
                                                        }
                                                        else if (timeIntervallASStrings.Length >= 2)
                                                        {
                                                            timeIntervallAsInt = int.Parse(timeIntervallASStrings[1].Trim());
                                                        }

                                                        // Same unit price rule as above: the CSV price
                                                        // divided by the interval, which is also stored as
                                                        // Volume.
                                                        destinationRate.Price = Convert.ToDecimal(csvPriceRate.Price) / timeIntervallAsInt; ;
                                                        destinationRate.Volume = timeIntervallAsInt;
                                                    }
                                                    else
                                                    {
                                                        destinationRate.Price = Convert.ToDecimal(csvPriceRate.Price);
                                                    }
                                                    // Only new rates get an insurance item key; a
                                                    // five-character key has its first character
                                                    // replaced by "X".
                                                    if (csvPriceRate.ItemKey.Length == 5)
                                                        destinationRate.InsuranceItemKey = string.Format("X{0}", csvPriceRate.ItemKey.Substring(1));
                                                    else
                                                        destinationRate.InsuranceItemKey = csvPriceRate.ItemKey;
                                                }
                                                else
                                                {
                                                    // In this branch, existing rates follow the new-rate
                                                    // logic exactly, so a marker without a number sets
                                                    // Volume to 1 through the default interval.
                                                    csvPriceRate.Description = csvPriceRate.Description.Replace("Zeitinervalle:", "Zeitintervalle:");
                                                    csvPriceRate.Description = csvPriceRate.Description.Replace("Zeitintervall:", "Zeitintervalle:");
                                                    if (csvPriceRate.Description.Contains("Zeitintervalle:"))
                                                    {
                                                        int timeIntervallAsInt = 1;
                                                        string[] timeIntervallASStrings = csvPriceRate.Description.Split(new string[] { "Zeitintervalle:" }, StringSplitOptions.RemoveEmptyEntries);
                                                        if (timeIntervallASStrings.Length >= 2 && timeIntervallASStrings[1].Contains("("))
                                                        {
                                                            // beispiel string: "200 (CV200)"
                                                            string timeIntervallASString = timeIntervallASStrings[1].SubstringBefore("(", StringComparison.OrdinalIgnoreCase).Trim();
                                                            logger.Trace("timeIntervallASString: '{0}'", timeIntervallASString);

                                                            timeIntervallAsInt = int.Parse(timeIntervallASString);
                                                        }
                                                        else if (timeIntervallASStrings.Length >= 2)
                                                        {
                                                            timeIntervallAsInt = int.Parse(timeIntervallASStrings[1].Trim());
                                                        }

                                                        destinationRate.Price = Convert.ToDecimal(csvPriceRate.Price) / timeIntervallAsInt;
                                                        destinationRate.Volume = timeIntervallAsInt;
                                                    }
                                                    else
                                                    {
                                                        destinationRate.Price = Convert.ToDecimal(csvPriceRate.Price);
                                                    }
                                                }
                                            }
                                        }
                                    
                                    }
                                }
                                else
                                {
                                    // Groups after the first one become linked lists that point at
                                    // the main list just chosen, using the same name mapping.
                                    string priceGroup = Enum.GetName(typeof(PriceGroup), csvPriceGroup);
                                    if (priceGroup == "NAPPS")
                                        priceGroup = "KBS"; //Entgegen der Bezeichnung in den CSV Files muss für Nordrheim-Westfalen diese Verwalten gefunden werden.
                                    if (priceGroup == "SVLFG")
                                        priceGroup = "LKK";
                                    if (priceGroup == "BEI")
                                        priceGroup = "BEIHILFE";
                                    if (priceGroup == "POSTA")
                                        priceGroup = "POST";
                                    if (priceGroup == "VDAK")
                                        priceGroup = "VDEK";

                                    // A missing linked list is created, so every header group
                                    // except the first ends up linked for the first scope key.
                                    destinationLinkedPriceList = GetDestinationLinkedPriceList(unitOfWork, destinationPriceList, csvScopeKey, priceGroup);
                                    if (destinationLinkedPriceList == null)
                                    {
                                        destinationLinkedPriceList = new Core.bl.XPO.TZalravia.RS.LinkedPriceList(unitOfWork);
                                        destinationLinkedPriceList.Group = GetPriceGroup(unitOfWork, priceGroup);
                                        destinationLinkedPriceList.ScopeKey = GetScopeKey(csvScopeKey);
                                        destinationLinkedPriceList.SupplierGroupKey = GetSupplierGroupKey(csvPriceList.SupplierKey);
                                        destinationLinkedPriceList.Destination = destinationPriceList;
                                    }
                                    priceLists.Add(destinationLinkedPriceList);
                                }
                            }
                        }
                        else
                        {
                            //Alle hier angegebenen Preislisten als Linked Preisliste zu der Hauptpreisliste anlegen oder Update
                            foreach (var csvPriceGroup in csvPriceList.PriceGroups)
                            {
                                // For later scope keys, every group, the first one included,
                                // becomes a linked list to the main list of the first scope key.
                                string priceGroup = Enum.GetName(typeof(PriceGroup), csvPriceGroup);
                                if (priceGroup == "NAPPS")
                                    priceGroup = "KBS"; //Entgegen der Bezeichnung in den CSV Files muss für Nordrehim-Westfalen diese Verwalten gefunden werden.
                                if (priceGroup == "SVLFG")
                                    priceGroup = "LKK";
                                if (priceGroup == "BEI")
                                    priceGroup = "BEIHILFE";
                                if (priceGroup == "POSTA")
                                    priceGroup = "POST";
                                if (priceGroup == "VDAK")
                                    priceGroup = "VDEK";

                                // Matching on Destination, scope and group keeps one linked list
                                // per group and scope across repeated imports.
                                destinationLinkedPriceList = GetDestinationLinkedPriceList(unitOfWork, destinationPriceList, csvScopeKey, priceGroup);
                                if (destinationLinkedPriceList == null)
                                {
                                    destinationLinkedPriceList = new Core.bl.XPO.TZalravia.RS.LinkedPriceList(unitOfWork);
                                    destinationLinkedPriceList.Group = GetPriceGroup(unitOfWork, priceGroup);
                                    destinationLinkedPriceList.ScopeKey = GetScopeKey(csvScopeKey);
                                    destinationLinkedPriceList.SupplierGroupKey = GetSupplierGroupKey(csvPriceList.SupplierKey);
                                    destinationLinkedPriceList.Destination = destinationPriceList;
                                }
                                priceLists.Add(destinationLinkedPriceList);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure, whether from parsing, a lookup or number conversion, leaves the
                // method here, so no partial collection is returned.
                throw ex;
            }

            // Objects are only created in the unit of work; saving them is left to the caller.
            return priceLists;
        }

        /// <summary>
        /// Searches the price list's Rates collection, not a new query, for the first rate whose
        /// Item equals the given item, and returns null when there is none.
        /// </summary>
        private Core.bl.XPO.TZalravia.RS.Rate GetDestinationRate(DevExpress.Xpo.UnitOfWork unitOfWork, Core.bl.XPO.TZalravia.RS.Item priceItem, sytevel.Core.bl.XPO.TZalravia.RS.PriceList priceList)
        {
            try
            {
                return priceList.Rates.Where(rate => rate.Item == priceItem).FirstOrDefault();
            }
            catch (Exception ex)
            {
                // The error text names the item's UserKey and keeps the original exception as the
                // inner one.
                throw new Exception(string.Format("Fehler beim ermitteln des Preises für die Leistung '{0}' in der Ziel-Datenbank.", priceItem.UserKey), ex);
            }
        }

        /// <summary>
        /// Finds a main price list written by an earlier import of the same file, identified by the
        /// "[Identity]" prefix of its UserKey, the same ValidFrom, the mapped scope and the group
        /// key; returns null when none matches.
        /// </summary>
        private Core.bl.XPO.TZalravia.RS.PriceList GetDestinationPriceList(DevExpress.Xpo.UnitOfWork unitOfWork, PriceList csvPriceList, ScopeKey scopeKey, string priceGroupString)
        {
            Core.bl.XPO.TZalravia.RS.PriceList destinationPriceList = null;

            try
            {
                // The prefix match depends on GetUserKey always starting the key with
                // "[Identity]"; changing that format would make every import create new lists.
                destinationPriceList = new DevExpress.Xpo.XPQuery<Core.bl.XPO.TZalravia.RS.PriceList>(unitOfWork)
                        .Where(pricelist => pricelist.UserKey.StartsWith(string.Format("[{0}]", csvPriceList.Identity)) &&
                                            pricelist.ValidFrom == csvPriceList.ValidFrom &&
                                            pricelist.ScopeKey == GetScopeKey(scopeKey) &&
                                            pricelist.Group.UserKey == priceGroupString).
                        FirstOrDefault();

            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("Fehler beim ermitteln der Preisliste für das Tarifgebiet '{0}' in der Preisgruppe '{1}' in der Ziel-Datenbank.", scopeKey.GetEnumCaption(), priceGroupString), ex);
            }
            return destinationPriceList;
        }

        /// <summary>
        /// Returns the first linked list that points at the given main list, has the mapped scope
        /// and belongs to the named group, or null.
        /// </summary>
        private Core.bl.XPO.TZalravia.RS.LinkedPriceList GetDestinationLinkedPriceList(DevExpress.Xpo.UnitOfWork unitOfWork, Core.bl.XPO.TZalravia.RS.PriceList destinationPriceList, ScopeKey scopeKey, string priceGroupString)
        {
            Core.bl.XPO.TZalravia.RS.LinkedPriceList destinationLinkedPriceList = null;

            try
            {
                destinationLinkedPriceList = new DevExpress.Xpo.XPQuery<Core.bl.XPO.TZalravia.RS.LinkedPriceList>(unitOfWork)
                        .Where(pricelist => pricelist.Destination == destinationPriceList && 
                                            pricelist.ScopeKey == GetScopeKey(scopeKey) && 
                                            pricelist.Group.UserKey == priceGroupString).
                        FirstOrDefault();

            }
            catch (Exception ex)
            {
                // Wraps any query failure with the scope caption and group key so the failing
                // combination can be seen.
                throw new Exception(string.Format("Fehler beim ermitteln der verknüpften Preisliste für das Tarifgebiet '{0}' in der Preisgruppe '{1}' in der Ziel-Datenbank.", scopeKey.GetEnumCaption(), priceGroupString), ex);
            }
            return destinationLinkedPriceList;
        }

        /// <summary>
        /// Returns the first item whose InsuranceItemKey equals the given key, or null when there
        /// is none.
        /// </summary>
        private Core.bl.XPO.TZalravia.RS.Item GetDestinationPriceItem(DevExpress.Xpo.UnitOfWork unitOfWork, string insuranceitemkey)
        {
            Core.bl.XPO.TZalravia.RS.Item destinationPriceItem = null;

            try
            {
                destinationPriceItem = new DevExpress.Xpo.XPQuery<Core.bl.XPO.TZalravia.RS.Item>(unitOfWork)
                        .Where(item => item.InsuranceItemKey == insuranceitemkey)
                        .FirstOrDefault();
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("Fehler beim ermitteln der Leistung für die Positionsnummer '{0}' in der Ziel-Datenbank.", insuranceitemkey), ex);
            }

            return destinationPriceItem;
        }

        /// <summary>
        /// Collects every item whose InsuranceItemKey matches any of the given keys, one query per
        /// key, in key order.
        /// </summary>
        private List<Core.bl.XPO.TZalravia.RS.Item> GetDestinationPriceItems(DevExpress.Xpo.UnitOfWork unitOfWork, List<string> insuranceitemkeys)
        {
            List<sytevel.Core.bl.XPO.TZalravia.RS.Item> destinationPriceItems = new List<sytevel.Core.bl.XPO.TZalravia.RS.Item>();

            try
            {
                var xpQuery = new DevExpress.Xpo.XPQuery<Core.bl.XPO.TZalravia.RS.Item>(unitOfWork);

                // A key listed twice, or items found under more than one key, give repeated
                // entries, and each of them goes through the rate lookup again.
                foreach (var insuranceItemKey in insuranceitemkeys)
                {
                    foreach(var item in xpQuery
                            .Where(item => item.InsuranceItemKey == insuranceItemKey))
                    {
                        destinationPriceItems.Add(item);
                    }
                }
            }
            catch (Exception ex)
            {
                // The list is formatted with ToString, which names the list type rather than its
                // keys.
                throw new Exception(string.Format("Fehler beim ermitteln der Leistung für die Positionsnummer '{0}' in der Ziel-Datenbank.", insuranceitemkeys.ToString()), ex);
            }

            return destinationPriceItems;
        }

        /// <summary>
        /// Looks up a group by its UserKey; no match returns null, and the caller then assigns a
        /// null group.
        /// </summary>
        private Core.bl.XPO.TZalravia.RS.Group GetPriceGroup(DevExpress.Xpo.UnitOfWork unitOfWork, string priceGroupString)
        {
            Core.bl.XPO.TZalravia.RS.Group priceGroup = null;
            try
            {
                priceGroup = new DevExpress.Xpo.XPQuery<Core.bl.XPO.TZalravia.RS.Group>(unitOfWork).Where(pricegroup => pricegroup.UserKey == priceGroupString).FirstOrDefault();
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("Fehler beim ermitteln der Preisgruppe mit der Kurzbezeichnung '{0}' in der Ziel-Datenbank.", priceGroupString), ex);
            }
            return priceGroup;
        }

        /// <summary>
        /// Builds the main list key "[Identity] associations year-month", where the year and month
        /// come from ValidFrom. With associations A and B in the title, the middle part is "A-B".
        /// </summary>
        private string GetUserKey(PriceList csvPriceList)
        {
            string key = string.Empty;

            try
            {
                // Associations come from the parenthesised part of the title in file order and are
                // joined with "-".
                if (csvPriceList.Associations.Count > 0)
                {
                    foreach (Association association in csvPriceList.Associations)
                    {
                        if (key != string.Empty)
                            key += "-";

                        key += Enum.GetName(typeof(Association), association);
                    }
                }
                else
                {
                    // Without associations, the supplier decides a fixed association string. Any
                    // other supplier leaves it empty, which gives two spaces between identity and
                    // date.
                    if (csvPriceList.SupplierKey == SupplierKey.Physiotherapie || csvPriceList.SupplierKey == SupplierKey.Massage)
                        key = "IFK-ZVK-VPT-VDB-VSK-PVS"; //Entgegen der Bezeichnung in den CSV Files muss diese hier verwendet werden, da nur damit nicht nur RVO, sondern auch die K22-Verbände vorhanden sind.
                    else if (csvPriceList.SupplierKey == SupplierKey.Ergotherapie)
                        key = "BED-DVE";
                    else if (csvPriceList.SupplierKey == SupplierKey.Logopaedie)
                        key = "dba-dbl-dbs-dgs";
                }

                // The key is written only on new main lists; existing lists keep their stored key.
                key = string.Format("[{0}] {1} {2}", csvPriceList.Identity, key, csvPriceList.ValidFrom.ToString("yyyy-MM"));
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("Fehler beim ermitteln der Kurzbezeichnung für die Preisliste '{0}'.", csvPriceList.Identity), ex);
            }
            return key;
        }

        /// <summary>
        /// Maps the CSV separation onto the database enum; the creation date maps to the
        /// prescription date, and first and last item map to the first and last appointment.
        /// </summary>
        private Core.bl.XPO.TZalravia.RS.Enumerations.Separation GetSeparation(Enumerations.Separation separation)
        {
            // Any value other than the four handled below yields the default value of the database
            // enum.
            Core.bl.XPO.TZalravia.RS.Enumerations.Separation destinationSeparation = default(Core.bl.XPO.TZalravia.RS.Enumerations.Separation);

            if (separation == Enumerations.Separation.PriceDate) //Preisliste
                destinationSeparation = Core.bl.XPO.TZalravia.RS.Enumerations.Separation.PriceDate;
            else if (separation == Enumerations.Separation.CreationDate) //ausstellungsdatum
                destinationSeparation = Core.bl.XPO.TZalravia.RS.Enumerations.Separation.PrescriptionDate;
            else if (separation == Enumerations.Separation.FirstItem) //erste Leistung
                destinationSeparation = Core.bl.XPO.TZalravia.RS.Enumerations.Separation.FirstAppointment;
            else if (separation == Enumerations.Separation.LastItem) //letzte Leistung
                destinationSeparation = Core.bl.XPO.TZalravia.RS.Enumerations.Separation.LastAppointment;

            return destinationSeparation;
        }

        /// <summary>
        /// Maps the four known suppliers to their supplier group keys; any other value gives the
        /// enum default.
        /// </summary>
        private Core.bl.XPO.TZalravia.RS.Enumerations.SupplierGroupKey GetSupplierGroupKey(SupplierKey supplierKey)
        {
            Core.bl.XPO.TZalravia.RS.Enumerations.SupplierGroupKey destinationSupplierGroupKey = default(Core.bl.XPO.TZalravia.RS.Enumerations.SupplierGroupKey);

            if (supplierKey == SupplierKey.Ergotherapie) //Ergotherapie
                destinationSupplierGroupKey = Core.bl.XPO.TZalravia.RS.Enumerations.SupplierGroupKey.Ergotherapeut;
            else if (supplierKey == SupplierKey.Logopaedie) //Logopädie
                destinationSupplierGroupKey = Core.bl.XPO.TZalravia.RS.Enumerations.SupplierGroupKey.Logopaede;
            else if (supplierKey == SupplierKey.Massage) //Massage
                destinationSupplierGroupKey = Core.bl.XPO.TZalravia.RS.Enumerations.SupplierGroupKey.Masseur_Badebetrieb;
            else if (supplierKey == SupplierKey.Physiotherapie) //Physiotherapie
                destinationSupplierGroupKey = Core.bl.XPO.TZalravia.RS.Enumerations.SupplierGroupKey.Krankengymnast_Physiotherapeut;

            return destinationSupplierGroupKey;
        }

        /// <summary>
        /// Converts by enum member name, so a CSV scope and a database scope match only when their
        /// member names are the same.
        /// </summary>
        private Core.bl.XPO.TZalravia.RS.Enumerations.ScopeKey GetScopeKey(ScopeKey scopeKey)
        {
            Core.bl.XPO.TZalravia.RS.Enumerations.ScopeKey destinationScopeKey;

            // A name missing from the database enum falls back to the nationwide scope key instead
            // of failing.
            if (Enum.TryParse(Enum.GetName(typeof(ScopeKey), scopeKey), out destinationScopeKey))
            {
                return destinationScopeKey;
            }
            else
            {
                return Core.bl.XPO.TZalravia.RS.Enumerations.ScopeKey.Bundeseinheitlich;
            }
        }

        /// <summary>
        /// Reads the file into the CSV model: the first line fills the header fields and every
        /// later line with a positive price becomes a rate. Malformed lines are logged and skipped;
        /// any other error is logged and ends the parse.
        /// </summary>
        private PriceList ParsePriceListFile(string csvFile)
        {
            PriceList priceFile = new PriceList();
            string tempPath = null;
            TextFieldParser textFieldParser = null;

            try
            {
                if (!File.Exists(csvFile)) throw new Exception(string.Format("Die Datei '{0}' existiert nicht oder ist ungültig.", csvFile));

                // Encoding.Default is used both for reading and for the temporary copy, so the
                // text is decoded the same way throughout.
                using (StreamReader sr = new StreamReader(csvFile, Encoding.Default))
                {
                    string content = sr.ReadToEnd();
                    // Removes one span from the first "<a href=\"" to the end of the first "</a>":
                    // "x<a href=\"u\">t</a>y" becomes "xy". Only the first anchor goes, and the
                    // closing tag must come after the opening one or Remove gets a negative
                    // length.
                    if (content.Contains("<a href=\"") && content.Contains("</a>"))
                        content = content.Remove(content.IndexOf("<a href=\""), content.IndexOf("</a>")+4 - content.IndexOf("<a href=\""));

                    // The cleaned text is written to a temporary file because TextFieldParser is
                    // given a path; the finally block deletes it.
                    tempPath = System.IO.Path.GetTempFileName(); ;
                    StreamWriter sw2 = new StreamWriter(tempPath, false, Encoding.Default);
                    sw2.Write(content);
                    sw2.Flush();
                    sw2.Close();
                }
                // Fields are split on commas, and quoted fields may contain commas, which lets
                // titles and descriptions hold lists.
                textFieldParser = new TextFieldParser(tempPath, Encoding.Default);
                textFieldParser.Delimiters = new string[] { "," };
                textFieldParser.HasFieldsEnclosedInQuotes = true;

                string[] fields = null;
                int lineCounter = 0;
                while (!textFieldParser.EndOfData)
                {
                    try
                    {
                        // A malformed line throws here before the counter moves on, so the logged
                        // number is the count of good lines before it; if the first line is
                        // malformed, the next good line is taken as the header.
                        fields = textFieldParser.ReadFields();
                        lineCounter++;
                        // The header must have at least ten fields; fewer throw an index
                        // exception, which ends the parse through the outer catch.
                        if (lineCounter == 1)
                        {
                            priceFile.Version = fields[0];
                            priceFile.Identity = fields[1];
                            // DateTime.Parse uses the current culture, so the date format of the
                            // machine decides how this field is read.
                            priceFile.ValidFrom = DateTime.Parse(fields[2]);

                            SupplierKey supplierKey;
                            // An unknown supplier is ignored silently and the supplier keeps its
                            // default value.
                            if (Enum.TryParse(fields[3], out supplierKey))
                            {
                                priceFile.SupplierKey = supplierKey;
                            }
                            // Groups are separated by ';' and each must name a PriceGroup member,
                            // or the whole file is rejected.
                            foreach (string priceGroupString in fields[4].Split(new char[] { ';' }))
                            {
                                PriceGroup priceGroup;
                                if (Enum.TryParse(priceGroupString, out priceGroup))
                                {
                                    priceFile.PriceGroups.Add(priceGroup);
                                }
                                else
                                {
                                    throw new Exception(string.Format("Für den Wert '{0}' konnte keine entsprechende Preisgruppe ermittelt werden.", priceGroupString));
                                }
                            }
                            priceFile.Title = fields[5];
                            // Associations are read from the title: "Name (A,B)" splits on the
                            // parentheses into "Name ", "A,B" and "", and the middle part is split
                            // on commas.
                            if (priceFile.Title.Contains("("))
                            {
                                string[] associations = priceFile.Title.Split(new char[] { '(', ')' });
                                if (associations.Length >= 2)
                                {
                                    foreach (string association in associations[1].Split(new char[] { ',' }))
                                    {
                                        Association association2;
                                        // An unknown association stops the parse, except "LKK",
                                        // which is skipped without being added.
                                        if (Enum.TryParse(association, out association2))
                                        {
                                            priceFile.Associations.Add(association2);
                                        }
                                        else if (association != "LKK")
                                        {
                                            throw new Exception(string.Format("Für den Wert '{0}' konnte kein entsprechender Verband ermittelt werden.", association));
                                        }
                                    }
                                }
                            }

                            priceFile.ScopeText = fields[6];
                            priceFile.Description = fields[7];

                            // The scope comes from its own field when that field is filled,
                            // otherwise from the description text.
                            if (priceFile.ScopeText != "")
                            {
                                priceFile.ScopeKeys = ParseScopeKeys(priceFile.ScopeText);
                            }
                            else
                            {
                                priceFile.ScopeKeys = ParseScopeKeys(priceFile.Description);
                            }

                            // A "0" in this field means co-payment is required; any other value,
                            // empty included, means it is not.
                            if (fields[8] == "0")
                                priceFile.CoPaymentRequired = true;
                            else
                                priceFile.CoPaymentRequired = false;

                            Enumerations.Separation separation;
                            // An unknown separation is ignored and the default is kept, which
                            // GetSeparation then maps to the database default.
                            if (Enum.TryParse(fields[9], out separation))
                            {
                                priceFile.Separation = separation;
                            }
                        }
                        else
                        {
                            // Rate lines use fields 0 to 5: position number, insurance position
                            // number, price, description, co-payment flag and item type.
                            PriceRate priceRate = new PriceRate();
                            priceRate.ItemKey = fields[0];
                            priceRate.InsuranceItemKeys.Add(fields[1]);
                            string insuranceitemkeyHelper = priceRate.InsuranceItemKeys[0];
                            string itemKeyHelper = priceRate.ItemKey;
                            // The invariant culture makes '.' the decimal separator whatever the
                            // machine culture is, so "12.50" reads as 12.5.
                            priceRate.Price = double.Parse(fields[2], CultureInfo.InvariantCulture);

                            // Lines with a price of zero or less are dropped before any mapping,
                            // so their position numbers never have to be in the mapping file.
                            if (priceRate.Price > 0)
                            {
                                // The raw insurance key from field 1 is replaced by the mapped
                                // list; a position number that cannot be mapped to exactly one
                                // entry ends the whole parse.
                                priceRate.InsuranceItemKeys = ParseInsuranceItemKeys(itemKeyHelper, insuranceitemkeyHelper, lineCounter);
                                priceRate.Description = fields[3];
                                // Same convention as the header: "0" means co-payment is required.
                                if (fields[4] == "0")
                                    priceRate.CoPaymentRequired = true;
                                else
                                    priceRate.CoPaymentRequired = false;

                                Enumerations.ItemType itemType;
                                // An unknown item type is ignored and the default of ItemType is
                                // kept.
                                if (Enum.TryParse(fields[5], out itemType))
                                {
                                    priceRate.ItemType = itemType;
                                }
                                priceFile.Rates.Add(priceRate);
                            }

                        }
                    }
                    catch (Microsoft.VisualBasic.FileIO.MalformedLineException mle)
                    {
                        // Only this exception is handled per line; the line is logged and the loop
                        // continues with the next one.
                        Logging.WriteException(new Exception(string.Format("Line Number '{0}' is invalid. Skipping ...", lineCounter), mle));
                    }
                }
            }
            catch (Exception ex)
            {
                // Any other exception is logged once here and rethrown, so a single bad rate line
                // stops the import.
                Logging.WriteException(ex);
                throw ex;
            }
            finally
            {
                // The parser is closed before the temporary file is deleted, because it still
                // holds the file open.
                if (textFieldParser != null)
                    textFieldParser.Close();
                // File.Exists returns false for a null path, so a failure before the copy was
                // written skips the delete.
                if (File.Exists(tempPath))
                    File.Delete(tempPath);
            }

            return priceFile;
        }

        /// <summary>
        /// Turns a German scope sentence into scope keys. Nationwide wording gives the nationwide
        /// key. Otherwise the text after " in " is split into state names and converted into enum
        /// names, and fixed groups of states are then collapsed or kept.
        /// </summary>
        private List<ScopeKey> ParseScopeKeys(string scopeText)
        {
            List<ScopeKey> scopeKeys = new List<ScopeKey>();

            try
            {
                // State names are collected here first, and only the rules at the end decide what
                // goes into the result.
                List<ScopeKey> scopeKeysHelper = new List<ScopeKey>();

                // Nationwide texts, including the LKK billing texts, go straight to the result;
                // the helper list stays empty, so the rules below add nothing more.
                if (scopeText.Contains("in allen Bundesländern") || scopeText.Contains("bundesweit"))
                    scopeKeys.Add(ScopeKey.Bundeseinheitlich);
                else if (scopeText.Contains("alle SVLFG (LKK)-Abrechnungen") || scopeText.Contains("alle SVLFG(LKK)-Abrechnungen") || scopeText.Contains("alle LKK-Abrechnungen"))
                    scopeKeys.Add(ScopeKey.Bundeseinheitlich);
                else if (scopeText.Contains("in"))
                {
                    // The test above matches any "in" inside a word, but only " in " with spaces
                    // splits; text without that separator yields an empty list, and the import
                    // then creates nothing for this file.
                    string[] scopeTextHelper1 = scopeText.Split(new string[] { " in " }, StringSplitOptions.RemoveEmptyEntries);
                    if (scopeTextHelper1.Length >= 2)
                    {
                        string[] scopeTextHelper2;
                        // Commas and "und" can both separate names, for example "Bayern, Berlin
                        // und Bremen" gives three pieces; empty pieces are dropped only when
                        // splitting on "und".
                        if (scopeTextHelper1[1].Contains(",") && scopeTextHelper1[1].Contains("und"))
                            scopeTextHelper2 = scopeTextHelper1[1].Split(new string[] { ",", "und" }, StringSplitOptions.RemoveEmptyEntries);
                        else if (scopeTextHelper1[1].Contains(","))
                            scopeTextHelper2 = scopeTextHelper1[1].Split(new char[] { ',' });
                        else if (scopeTextHelper1[1].Contains("und"))
                            scopeTextHelper2 = scopeTextHelper1[1].Split(new string[] { "und" }, StringSplitOptions.RemoveEmptyEntries);
                        else
                            scopeTextHelper2 = new string[] { scopeTextHelper1[1] };

                        foreach (string scopeNameUnformated in scopeTextHelper2)
                        {
                            ScopeKey scopeKey;
                            // Turns display names into enum names: "Sachsen-Anhalt" becomes
                            // "Sachsen_Anhalt" and "Thüringen" becomes "Thueringen".
                            string scopeName = scopeNameUnformated.Trim().Replace(" ", "_").Replace("ä", "ae").Replace("ö", "oe").Replace("ü", "ue").Replace("-", "_");
                            // An unknown name stops the parse, so every listed state must exist in
                            // ScopeKey under its converted spelling.
                            if (Enum.TryParse(scopeName, out scopeKey))
                            {
                                scopeKeysHelper.Add(scopeKey);
                            }
                            else
                            {
                                throw new Exception(string.Format("Für den Wert '{0}' konnte kein entsprechender ScopeKey ermittelt werden.", scopeName));
                            }
                        }
                    }
                }
                // When all ten listed western keys are present, they are replaced by the single
                // western nationwide key, and any other names in the text are dropped.
                if (scopeKeysHelper.Contains(ScopeKey.Berlin) && scopeKeysHelper.Contains(ScopeKey.Bayern) && scopeKeysHelper.Contains(ScopeKey.Bremen) && scopeKeysHelper.Contains(ScopeKey.Hamburg) && scopeKeysHelper.Contains(ScopeKey.Niedersachsen) && scopeKeysHelper.Contains(ScopeKey.Rheinland_Pfalz) && scopeKeysHelper.Contains(ScopeKey.Saarland) && scopeKeysHelper.Contains(ScopeKey.Schleswig_Holstein) && scopeKeysHelper.Contains(ScopeKey.Nordrhein) && scopeKeysHelper.Contains(ScopeKey.Westfalen_Lippe))
                    scopeKeys.Add(ScopeKey.Bundeseinheitlich_West);
                else if (scopeKeysHelper.Contains(ScopeKey.Brandenburg) && scopeKeysHelper.Contains(ScopeKey.Sachsen) && scopeKeysHelper.Contains(ScopeKey.Sachsen_Anhalt) && scopeKeysHelper.Contains(ScopeKey.Mecklenburg_Vorpommern) && scopeKeysHelper.Contains(ScopeKey.Thueringen))
                {
                    // When all five eastern keys are present, exactly these five are returned, so
                    // other names are dropped and repeated names appear only once.
                    scopeKeys.Add(ScopeKey.Brandenburg);
                    scopeKeys.Add(ScopeKey.Sachsen);
                    scopeKeys.Add(ScopeKey.Sachsen_Anhalt);
                    scopeKeys.Add(ScopeKey.Mecklenburg_Vorpommern);
                    scopeKeys.Add(ScopeKey.Thueringen);
                }
                else
                {
                    // In every other case the names are kept in text order, repeats included.
                    foreach (ScopeKey scopeKey in scopeKeysHelper)
                        scopeKeys.Add(scopeKey);
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }

            return scopeKeys;
        }


        /// <summary>
        /// Maps a CSV position number to the nationwide insurance item keys listed in the mapping
        /// file. The position number is tried first, then the insurance number from the same line.
        /// Exactly one mapping entry must match, or an exception naming the line is thrown.
        /// </summary>
        private List<string> ParseInsuranceItemKeys(string itemkey, string insuranceItemKey, int lineCounter)
        {
            List<string> insuranceItemKeysToReturn = new List<string>();

            try
            {
                // An empty position number fails at once, even if the insurance number is filled.
                if (itemkey == string.Empty)
                {
                    throw new Exception(string.Format("Die Positionsnummer in Zeile '{0}' darf nicht leer sein.", lineCounter));
                }

                // Five-character numbers are looked up with "X" as their first character, so
                // "M1234" and "X1234" find the same mapping entry.
                if (itemkey.Length == 5 && itemkey.Substring(0, 1) != "X")
                {
                    //Positionsnummernwechsel von X nach M addieren
                    //Aktuell nur für den Hilfsmittelbereich - denke es gibt keine Hilfsmittelpositionsnummern mehr
                    itemkey = string.Format("X{0}", itemkey.Substring(1));
                }

                // The mapping is searched with exact, case-sensitive string equality on Itemkey.
                IEnumerable<InsuranceItemKeyMapping> result = _InsuranceItemKeyMappingFile.Mappings.Where(insuranceItemKeyMapping => insuranceItemKeyMapping.Itemkey == itemkey);
                // The insurance number is tried only when the position number found nothing and
                // the insurance number is not empty; otherwise the else branch reports on the
                // position number.
                if (result.Count() == 0 && insuranceItemKey != string.Empty)
                {
                    // The same "X" rewrite is applied to the fallback number before it is looked
                    // up.
                    if (insuranceItemKey.Length == 5 && insuranceItemKey.Substring(0, 1) != "X")
                    {
                        //Positionsnummernwechsel von X nach M addieren
                        //Aktuell nur für den Hilfsmittelbereich - denke es gibt keine Hilfsmittelpositionsnummern mehr
                        insuranceItemKey = string.Format("X{0}", insuranceItemKey.Substring(1));
                    }
                    IEnumerable<InsuranceItemKeyMapping> result2 = _InsuranceItemKeyMappingFile.Mappings.Where(insuranceItemKeyMapping => insuranceItemKeyMapping.Itemkey == insuranceItemKey);
                    // Both no match and more than one match are errors, so the mapping file must
                    // list each number once.
                    if (result2.Count() == 0)
                    {
                        throw new Exception(string.Format("Es kann keine bundeseinheitliche Positionsnummer für die Positionsnummer '{0}' in Zeile '{1}' ermittelt werden.", insuranceItemKey, lineCounter));
                    }
                    else if (result2.Count() > 1)
                    {
                        throw new Exception(string.Format("Es wurde mehr als eine bundeseinheitliche Positionsnummer für die Positionsnummer '{0}' in Zeile '{1}' ermittelt.", insuranceItemKey, lineCounter));
                    }
                    else
                    {
                        // The fallback entry's key list becomes the rate's insurance item keys.
                        insuranceItemKeysToReturn = result2.First().InsuranceItemkeys;
                    }
                }
                else
                {
                    // This branch also handles the case of no match on the position number with an
                    // empty insurance number, which ends in the "none found" error.
                    if (result.Count() == 0)
                    {
                        throw new Exception(string.Format("Es kann keine bundeseinheitliche Positionsnummer für die Positionsnummer '{0}' in Zeile '{1}' ermittelt werden.", itemkey, lineCounter));
                    }
                    else if (result.Count() > 1)
                    {
                        throw new Exception(string.Format("Es wurde mehr als eine bundeseinheitliche Positionsnummer für die Positionsnummer '{0}' in Zeile '{1}' ermittelt.", itemkey, lineCounter));
                    }
                    else
                    {
                        // Exactly one entry matched the position number, and its key list becomes
                        // the rate's insurance item keys.
                        insuranceItemKeysToReturn = result.First().InsuranceItemkeys;
                    }
                }
            }
            catch (Exception ex)
            {
                // The error is logged here and again by the caller's catch in the file parser
                // before the import ends.
                Logging.WriteException(ex);
                throw ex;
            }

            return insuranceItemKeysToReturn;
        }
    }
}
