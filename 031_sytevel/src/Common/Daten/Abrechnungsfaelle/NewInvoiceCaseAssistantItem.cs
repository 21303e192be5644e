/*
 * Models one editable remedy row of the invoice-case assistant: caption, frequency, quantity,
 * multiplier, chosen price item, price per item and a search string. BuildMetadata registers two
 * conditional required checks that tie Quantity and PriceItem to the other row fields. When only a
 * caption is known, SelectPriceItemByCaption asks the master-data service for matching HPN keys
 * and looks them up among active Item records in the row's Session. It then either assigns
 * PriceItem or writes the keys to SearchString. The parent assistant passed to the constructor
 * supplies the group-therapy flag used in that search.
 */
using System;
using System.Linq;
using DevExpress.Xpo;
using sytevel.Common.Core.Validation;
using sytevel.Common.Core.Xpo;
using sytevel.Common.Core.Xpo.Attributes;
using sytevel.Common.Core.Xpo.DataAnnotations.MetadataBuilders;
using sytevel.Common.Stammdatendienst.Contract;
using sytevel.Common.Stammdatendienst.Model.Enumerations;
using sytevel.Core.bl.XPO.TZalravia.RS;
using sytevel.Client.Stammdatendienst;
using NLog;

namespace sytevel.Common.Daten.Abrechnungsfaelle
{
    [NonPersistent]
    public class NewInvoiceCaseAssistantItem : NonPersistentEntity
    {
        private static readonly Logger logger = LogManager.GetCurrentClassLogger();

        NewInvoiceCaseAssistant newInvoiceCaseAssistant;
        [NonPersistent]
        public NewInvoiceCaseAssistant NewInvoiceCaseAssistant
        {
            get { return newInvoiceCaseAssistant; }
            set { SetPropertyValue(nameof(NewInvoiceCaseAssistant), ref newInvoiceCaseAssistant, value); }
        }

        string caption;
        [NonPersistent]
        public string Caption
        {
            get { return caption; }
            set { SetPropertyValue(nameof(Caption), ref caption, value); }
        }

        /// <summary>
        /// Frequency, Quantity and PriceItem each name the other row fields in ValidationGroup;
        /// Caption carries no such attribute.
        /// </summary>
        string frequency;
        [NonPersistent]
        [ValidationGroup(nameof(PriceItem), nameof(Quantity), nameof(Caption))]
        public string Frequency
        {
            get { return frequency; }
            set { SetPropertyValue(nameof(Frequency), ref frequency, value); }
        }

        double? multiplier;
        [NonPersistent]
        public double? Multiplier
        {
            get { return multiplier; }
            set { SetPropertyValue(nameof(Multiplier), ref multiplier, value); }
        }

        double? quantity;
        [NonPersistent]
        [ValidationGroup(nameof(PriceItem), nameof(Frequency), nameof(Caption))]
        public double? Quantity
        {
            get { return quantity; }
            set { SetPropertyValue(nameof(Quantity), ref quantity, value); }
        }

        private Item priceItem;
        [NonPersistent]
        [EntityContext(typeof(ItemContext))]
        [ValidationGroup(nameof(Quantity), nameof(Frequency), nameof(Caption))]
        public Item PriceItem
        {
            get { return priceItem; }
            set { SetPropertyValue(nameof(PriceItem), ref priceItem, value); }
        }

        decimal? pricePerItem;
        [NonPersistent]
        public decimal? PricePerItem
        {
            get { return pricePerItem; }
            set { SetPropertyValue(nameof(PricePerItem), ref pricePerItem, value); }
        }

        /// <summary>
        /// Receives the HPN key or keys from SelectPriceItemByCaption when no single active Item
        /// could be picked.
        /// </summary>
        private string searchString;
        [NonPersistent]
        public string SearchString
        {
            get { return searchString; }
            set { SetPropertyValue(nameof(SearchString), ref searchString, value); }
        }

        public static void BuildMetadata(XPMetadataBuilder<NewInvoiceCaseAssistantItem> builder)
        {
            // The Quantity check returns true for any non-zero value, negatives included. A null
            // or zero quantity returns false only if PriceItem, Frequency or Caption is set, so an
            // untouched empty row yields true. For example, Quantity 0 with Caption "KG" gives
            // false.
            builder.Property(x => x.Quantity)
                .Required((p, x) =>
                {
                    if (x.Quantity != null && x.Quantity != 0)
                    {
                        return true;
                    }
                    else if (x.PriceItem != null || !string.IsNullOrEmpty(x.Frequency) || !string.IsNullOrEmpty(x.Caption))
                    {
                        return false;
                    }
                    return true;
                }, (p, x) =>
                {
                    return "Bitte geben Sie eine Menge für das Heilmittel an.";
                });
            // A set PriceItem yields true. A null one yields false when Quantity is above zero or
            // Frequency or Caption is non-empty. For example, Quantity -1 alone passes the
            // Quantity check above (it is non-zero) but fails this one only if Frequency or
            // Caption is also set.
            builder.Property(x => x.PriceItem)
                .Required((p, x) =>
                {
                    if (x.PriceItem == null)
                    {
                        if (x.Quantity != null && x.Quantity > 0)
                        {
                            return false;
                        }
                        else if (!string.IsNullOrEmpty(x.Frequency) || !string.IsNullOrEmpty(x.Caption))
                        {
                            return false;
                        }
                    }
                    return true;
                }, (p, x) =>
                {
                    return "Bitte wählen Sie eine Leistung aus.";
                });
        }

        /// <summary>
        /// Keeps the parent assistant; SelectPriceItemByCaption dereferences it, so a null parent
        /// makes that lookup throw, and the catch block there only logs it.
        /// </summary>
        public NewInvoiceCaseAssistantItem(Session session, NewInvoiceCaseAssistant newInvoiceCaseAssistant) : base(session)
        {
            NewInvoiceCaseAssistant = newInvoiceCaseAssistant;
        }

        /// <summary>
        /// Fills Caption from the chosen item only while Caption is empty, so a caption that is
        /// already present is kept.
        /// </summary>
        private void OnPriceItemChanged()
        {
            if (PriceItem != null && string.IsNullOrEmpty(Caption))
            {
                Caption = PriceItem.Caption;
            }
        }

        /// <summary>
        /// Starts the service lookup only while no PriceItem is chosen; when the lookup then
        /// assigns one, Caption is already set, so OnPriceItemChanged leaves it unchanged.
        /// </summary>
        private void OnCaptionChanged()
        {
            if (PriceItem == null)
            {
                SelectPriceItemByCaption();
            }
        }

        public void SelectPriceItemByCaption()
        {
            try
            {
                if (string.IsNullOrEmpty(Caption))
                {
                    return;
                }
                logger.Debug("SelectPriceItemByCaption - begin");
                using (StammdatendienstServiceClient svc = StammdatendienstServiceClient.Create())
                {
                    string resultCaption = Caption;
                    // When the parent's flag is true, the caption "KG" is searched as "KG Gruppe".
                    if (NewInvoiceCaseAssistant.IsGroupTherapy == true)
                    {
                        resultCaption += " Gruppe";
                    }
                    logger.Debug("SelectPriceItemByCaption - SucheHPN from StammdatendienstService begin");
                    // Waits on the task's Result inside the using block, so the client stays open
                    // until the answer arrives; Muster.Muster13 is passed for every search.
                    string[] resultHPNs = svc.GetChannel<IStammdatendienstService>().SucheHPN(resultCaption, Muster.Muster13).Result;
                    logger.Debug("SelectPriceItemByCaption - SucheHPN from StammdatendienstService finished");
                    // With exactly one key, the item is taken only if exactly one active Item has
                    // that InsuranceItemKey; with zero or several matches, the key goes to
                    // SearchString instead. Count() and FirstOrDefault() each run the query.
                    if (resultHPNs != null && resultHPNs.Length == 1)
                    {
                        var resultHPN = resultHPNs[0];
                        var items = new XPQuery<Item>(Session).Where(pi => pi.InsuranceItemKey == resultHPN && pi.IsInactive == false);
                        if (items.Count() == 1)
                        {
                            PriceItem = items.FirstOrDefault();
                        }
                        else
                        {
                            SearchString = resultHPN;
                        }
                    } else if (resultHPNs != null && resultHPNs.Length > 1)
                    {
                        // With several keys, each key adds at most its first active Item, so a key
                        // with several active items still counts once. For example, keys A and B
                        // with only A matching give one item, and PriceItem becomes that item.
                        var items = new System.Collections.Generic.List<Item>();
                        var queryItems = new XPQuery<Item>(Session);
                        foreach (var resultHPN in resultHPNs)
                        {
                            var item = queryItems.Where(pi => pi.InsuranceItemKey == resultHPN && pi.IsInactive == false).FirstOrDefault();
                            if(item != null)
                            {
                                items.Add(item);
                            }
                        }
                        if(items.Count == 1)
                        {
                            PriceItem = items.FirstOrDefault();
                        } else
                        {
                            // Otherwise all keys are joined, each followed by a space, so A and B
                            // give "A B " with a trailing space; a null or empty key array changes
                            // nothing.
                            var sResultHPN = string.Empty;
                            foreach (var resultHPN in resultHPNs)
                            {
                                sResultHPN += string.Format("{0} ", resultHPN);
                            }
                            SearchString = sResultHPN;
                        }
                    }
                    logger.Debug("SelectPriceItemByCaption - finished");
                }
            }
            catch (Exception ex)
            {
                // Any failure, including service errors and a null parent assistant, is logged and
                // swallowed, so the method never throws to the caller and PriceItem and
                // SearchString keep whatever they held.
                logger.Error(ex);
            }
        }
    }
}
