/*
 * Plain data model for one price list. It carries identifying and descriptive values, a validity
 * start date, a co-payment flag and a separation value, plus collections of price groups,
 * associations, scope keys and rates.
 */
namespace sytevel.Components.Preislistendienst.bl.CSVImport.Model
{
    using System;
    using System.Collections.Generic;

    using sytevel.Components.Preislistendienst.bl.CSVImport.Model.Enumerations;

    public class PriceList
    {
        public string Version { get; set; }

        public string Identity { get; set; }

        public DateTime ValidFrom { get; set; }

        public SupplierKey SupplierKey { get; set; }

        public List<PriceGroup> PriceGroups { get; set; }

        public string Title { get; set; }

        public string ScopeText { get; set; }

        public string Description { get; set; }

        public bool CoPaymentRequired { get; set; }

        public Separation Separation { get; set; }

        /// <summary>
        /// The setter is private, so callers fill this list through the existing reference and
        /// cannot replace it. Rates works the same way.
        /// </summary>
        public List<Association> Associations { get; private set; }

        public List<ScopeKey> ScopeKeys { get; set; }

        public List<PriceRate> Rates { get; private set; }

        public PriceList()
        {
            // All four lists start empty rather than null once the object is constructed.
            this.PriceGroups = new List<PriceGroup>();
            this.Associations = new List<Association>();
            this.Rates = new List<PriceRate>();
            this.ScopeKeys = new List<ScopeKey>();
        }
    }
}
