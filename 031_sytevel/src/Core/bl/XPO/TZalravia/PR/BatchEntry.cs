/*
 * Persisted line of a batch holding quantities, prices, totals, a tax rate, flags, and references
 * to its batch, a provider, a source item and three invoice-case roles. It only stores values:
 * nothing here computes Total or TotalExclusiveTax from Quantity, PricePerItem, Multiplier or
 * TaxRate, so whoever sets one must keep the others consistent. Every setter uses XPO
 * SetPropertyValue, which records the change for the session's next commit.
 */
using System;

using DevExpress.Xpo;
using sytevel.Core.bl.XPO.TZalravia.DB;
using sytevel.Core.bl.XPO.TZalravia.Attributes;
using sytevel.Core.bl.XPO.TZalravia.PR;
using DevExpress.Data.Filtering;
using System.ComponentModel;

namespace sytevel.Core.bl.XPO.TZalravia.PR
{
    [MapInheritance(MapInheritanceType.OwnTable), DBObjectType(ClassID = "C2")]
    public class BatchEntry : _BatchEntry
    {
        #region Constructors...

        public BatchEntry(Session session) : base(session)
        {
        }

        #endregion
		
		#region Attributes...
	
		private string caption;
		/// <summary>
		/// Size(30) gives this caption a narrower column than Batch.Caption, which allows 50
		/// characters.
		/// </summary>
		[Persistent("Caption")]
		[Size(30)]
		public string Caption
		{
			get { return caption; }
			set { SetPropertyValue<string>("Caption", ref caption, value); }
		}
	
		private bool? isReadOnly;
		[Persistent("ReadOnly")]
        public bool? IsReadOnly
		{
			get { return isReadOnly; }
			set { SetPropertyValue<bool?>("IsReadOnly", ref isReadOnly, value); }
		}
	
		private DateTime? dateTime;
		[Persistent("DateTime")]
		public DateTime? DateTime
		{
			get { return dateTime; }
			set { SetPropertyValue<DateTime?>("DateTime", ref dateTime, value); }
		}
	
		private string userKey;
		[Persistent("UserKey")]
		[Size(10)]
		public string UserKey
		{
			get { return userKey; }
			set { SetPropertyValue<string>("UserKey", ref userKey, value); }
		}
	
		/// <summary>
		/// Quantity and PackingUnit are whole numbers, and Multiplier and TaxRate are double. The
		/// money amounts below use decimal, so they avoid binary floating-point rounding.
		/// </summary>
		private int? quantity;
		[Persistent("Quantity")]
		public int? Quantity
		{
			get { return quantity; }
			set { SetPropertyValue<int?>("Quantity", ref quantity, value); }
		}
	
		private int? packingUnit;
		[Persistent("PackingUnit")]
		public int? PackingUnit
		{
			get { return packingUnit; }
			set { SetPropertyValue<int?>("PackingUnit", ref packingUnit, value); }
		}
	
		private double? multiplier;
		[Persistent("Multiplier")]
		public double? Multiplier
		{
			get { return multiplier; }
			set { SetPropertyValue<double?>("Multiplier", ref multiplier, value); }
		}
	
		private decimal? pricePerItem;
		[Persistent("PricePerItem")]
		public decimal? PricePerItem
		{
			get { return pricePerItem; }
			set { SetPropertyValue<decimal?>("PricePerItem", ref pricePerItem, value); }
		}
	
		private decimal? total;
		[Persistent("Total")]
		public decimal? Total
		{
			get { return total; }
			set { SetPropertyValue<decimal?>("Total", ref total, value); }
		}
	
		private decimal? totalExclusiveTax;
		[Persistent("TotalExclusiveTax")]
		public decimal? TotalExclusiveTax
		{
			get { return totalExclusiveTax; }
			set { SetPropertyValue<decimal?>("TotalExclusiveTax", ref totalExclusiveTax, value); }
		}
	
		private double? taxRate;
		[Persistent("TaxRate")]
		public double? TaxRate
		{
			get { return taxRate; }
			set { SetPropertyValue<double?>("TaxRate", ref taxRate, value); }
		}

		/// <summary>
		/// Stored flag only; nothing in this class checks it against Multiplier.
		/// </summary>
		private bool? isMultiplied;
		[Persistent("Multiplied")]
		public bool? IsMultiplied
		{
			get { return isMultiplied; }
			set { SetPropertyValue<bool?>("IsMultiplied", ref isMultiplied, value); }
		}
	
		private string description;
		[Persistent("Description")]
		[Size(50)]
		public string Description
		{
			get { return description; }
			set { SetPropertyValue<string>("Description", ref description, value); }
		}
	
		private int? flowState;
		[Persistent("FlowState")]
		public int? FlowState
		{
			get { return flowState; }
			set { SetPropertyValue<int?>("FlowState", ref flowState, value); }
		}
	
		/// <summary>
		/// SubSystemReference and SubSystemClassID are plain strings, 23 and 8 characters wide,
		/// rather than a typed association. They can therefore name an object of any class, but XPO
		/// creates no foreign key for them.
		/// </summary>
		private string subSystemReference;
		[Persistent("SubSystemReference")]
		[Size(23)]
		public string SubSystemReference
		{
			get { return subSystemReference; }
			set { SetPropertyValue<string>("SubSystemReference", ref subSystemReference, value); }
		}
	
		private string subSystemClassID;
		[Persistent("SubSystemClassID")]
		[Size(8)]
		public string SubSystemClassID
		{
			get { return subSystemClassID; }
			set { SetPropertyValue<string>("SubSystemClassID", ref subSystemClassID, value); }
		}
	
		private bool? isBackPosted;
		[Persistent("BackPosted")]
		public bool? IsBackPosted
		{
			get { return isBackPosted; }
			set { SetPropertyValue<bool?>("IsBackPosted", ref isBackPosted, value); }
		}
	
		/// <summary>
		/// A free string of up to 23 characters, separate from UserKey, which holds at most 10.
		/// </summary>
		private string user;
		[Persistent("User")]
		[Size(23)]
		public string User
		{
			get { return user; }
			set { SetPropertyValue<string>("User", ref user, value); }
		}

		private DateTime? transferDateTime;
		[Persistent("TransferDateTime")]
		public DateTime? TransferDateTime
		{
			get { return transferDateTime; }
			set { SetPropertyValue<DateTime?>("TransferDateTime", ref transferDateTime, value); }
		}


		/// <summary>
		/// Reverse end of Batch.Entries. Assigning a batch adds the entry to that batch's
		/// collection, and assigning null removes it.
		/// </summary>
		private Batch batch;
		[Association]
		public Batch Batch
		{
			get { return batch; }
			set { SetPropertyValue<Batch>("Batch", ref batch, value); }
		}
	
		private TZalravia.DI.Provider provider;
		[Association]
		public TZalravia.DI.Provider Provider
		{
			get { return provider; }
			set { SetPropertyValue<TZalravia.DI.Provider>("Provider", ref provider, value); }
		}
	
		/// <summary>
		/// The association name must match a SourceBatchEntries collection on Item for XPO to pair
		/// the two ends.
		/// </summary>
		private TZalravia.RS.Item source;
		[Association("SourceBatchEntries")]
		public TZalravia.RS.Item Source
		{
			get { return source; }
			set { SetPropertyValue<TZalravia.RS.Item>("Source", ref source, value); }
		}
	
		/// <summary>
		/// Three references point at _InvoiceCase. XPO pairs this unnamed one by type, while
		/// Recipient and UsedByInvoiceCase use the names RecipientBatchEntries and UsedBy so each
		/// finds its own collection on the invoice case.
		/// </summary>
		private TZalravia.IC._InvoiceCase invoiceCase;
		[Association]
		public TZalravia.IC._InvoiceCase InvoiceCase
		{
			get { return invoiceCase; }
			set { SetPropertyValue<TZalravia.IC._InvoiceCase>("InvoiceCase", ref invoiceCase, value); }
		}
	
		private TZalravia.IC._InvoiceCase recipient;
		[Association("RecipientBatchEntries")]
		public TZalravia.IC._InvoiceCase Recipient
		{
			get { return recipient; }
			set { SetPropertyValue<TZalravia.IC._InvoiceCase>("Recipient", ref recipient, value); }
		}

		private TZalravia.IC._InvoiceCase usedByInvoiceCase;
		[Association("UsedBy")]
		public TZalravia.IC._InvoiceCase UsedByInvoiceCase
		{
			get { return usedByInvoiceCase; }
			set { SetPropertyValue<TZalravia.IC._InvoiceCase>("UsedByInvoiceCase", ref usedByInvoiceCase, value); }
		}


        [DBSet("CRITERIASET", 0)]
        private string criteriaSetDummy = string.Empty;

        #endregion
    }
}
