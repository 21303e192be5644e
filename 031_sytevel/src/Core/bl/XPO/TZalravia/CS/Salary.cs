/*
 * Keeps a persistent, entity-root record in its own table that gathers
 * Provisionsabrechnungsposition items in Positionen and tracks totals, co-payment figures and a
 * flow state. Default fills in a new object, taking its key from Preferences. Positions are
 * created with AddProvisionsabrechnungsposition. Calculate sums their Betrag into Total, and
 * CalculateFromTZalravia wraps it and reports whether the session has positions waiting to be
 * saved. Propagate moves Flowstate between Not_Cleared, Cleared and Invoiced, VerifyCase runs
 * validation for a flow step on top of the required Provider rule, and deleting the record deletes
 * its positions too.
 */
using System;
using System.Linq;
using DevExpress.Xpo;

using NLog;

using sytevel.Common;
using sytevel.Common.Core.Xpo;
using sytevel.Common.Core.Xpo.Extensions;
using sytevel.Common.Core.Xpo.Attributes;
using sytevel.Common.Core.Xpo.Converters;
using sytevel.Common.Core.Xpo.Enumerations;

using sytevel.Core.bl.XPO.TZalravia.Enumerations;
using sytevel.Core.bl.XPO.TZalravia.IC.Enumerations;
using sytevel.Core.bl.XPO.TZalravia.CS.Enumerations;
using sytevel.Core.bl.XPO.TZalravia.Attributes;
using sytevel.Core.bl.XPO.TZalravia.IC;
using sytevel.Core.bl.XPO.TZalravia.IN;
using sytevel.Core.bl.XPO.TZalravia.DI;
using sytevel.Core.bl.XPO.TZalravia.RS;

namespace sytevel.Core.bl.XPO.TZalravia.CS
{
  /// <summary>
  /// XPO (eXpress Persisent Object) implementation of entity class sytevel.Core.bl.XPO.TZalravia.CS.Salary.
  /// </summary>
  [EntityRoot()]
  [MapInheritance(MapInheritanceType.OwnTable)]
  [Attributes.DBObjectType(ClassID = "513")]

  public class Salary : _Salary
  {

    /// <summary>
    /// A single static logger, named after the current class, shared by every instance.
    /// </summary>
    private static readonly ILogger _logger = LogManager.GetCurrentClassLogger();

    public string GetProvisionsabrechnungspositionenFromTZalravia()
    {
      // Orders the positions by ErstelltAm, uses Datum to break ties, and joins each
      // GetLinkReference with semicolons. Three positions with references a, b and c give "a;b;c",
      // and an empty Positionen gives an empty string.
      var result = string.Join(";", Positionen.OrderBy(e => e.ErstelltAm).ThenBy(e => e.Datum).Select(e => e.GetLinkReference()).ToList());
      _logger.Debug("GetProvisionsabrechnungspositionenFromTZalravia -> Count: '{0}', Result: '{1}'", Positionen.Count, result);


      return result;
    }

    public bool CalculateFromTZalravia()
    {
      // Recomputes Total and Tax before the session is inspected.
      Calculate();

      // Counts every Provisionsabrechnungsposition the session has pending to save. That includes
      // positions belonging to other objects in the same session, not only those in this
      // Positionen.
      var count = Session.GetObjectsToSave().OfType<Provisionsabrechnungsposition>().Count();
      _logger.Debug("{0} CalculateFromTZalravia -> ObjectsToSave: '{1}', Positionen: '{2}'", this, Session.GetObjectsToSave().Count, count);
      // A count of 2 returns true and a count of 0 returns false.
      if (count > 0)
      {
        return true;
      }

      return false;
    }

    #region DBSet & Collection References
    #region DBSet & Collection References

    /// <summary>
    /// Each of these fields only carries a DBSet attribute with a set name and index. The indexes
    /// here are 0, 2, 3 and 4, in the same pattern as RATESET on CommissionProfile.Rates.
    /// </summary>
    [DBSet("LOCATIONMAPPINGSET", 0)]
    protected string locationMappingSetDummy = string.Empty;

    [DBSet("JOURNALSET", 2)]
    protected string journalSetDummy = string.Empty;

    [DBSet("TRANSITITEMSET", 3)]
    protected string transitItemSetDummy = string.Empty;

    [DBSet("BATCHENTRYSET", 4)]
    protected string batchEntrySetDummy = string.Empty;



    #endregion
    #endregion DBSet & Collection References
    #region Constructor

    #region Constructor

    /// <summary>
    /// Preferred Constructor for loading entity object.
    /// </summary>
    /// <param name="session">XPO Session.</param>
    public Salary(Session session) : base(session)
    {

    }

    #endregion
    #endregion Constructor

    #region Persistent Properties & Collections
    #region Persistent Properties & Collections

    /// <summary>
    /// IsReadOnly
    /// </summary>
    [Persistent("ReadOnly")]
    public bool? IsReadOnly
    {
      get { return isReadOnly; }
      // Default starts this at false. Propagate sets it to true when a Cleared record moves on to
      // Invoiced.
      set { SetPropertyValue<bool?>("IsReadOnly", ref isReadOnly, value); }
    }

    /// <summary>
    /// ClearingDate
    /// </summary>
    [Persistent("ClearingDate")]
    [DbType("date")]
    public DateTime? ClearingDate
    {
      get { return clearingDate; }
      // The column type is date, so only the day is stored. Propagate fills it with today's date
      // on clearing, but only if no value is present yet.
      set { SetPropertyValue<DateTime?>("ClearingDate", ref clearingDate, value); }
    }

    /// <summary>
    /// CoPaymentBalance
    /// </summary>
    [Persistent("CoPaymentBalance")]
    public decimal? CoPaymentBalance
    {
      get { return coPaymentBalance; }
      set { SetPropertyValue<decimal?>("CoPaymentBalance", ref coPaymentBalance, value); }
    }

    /// <summary>
    /// IsCoPaymentOverDue
    /// </summary>
    [NonPersistent]
    public bool? IsCoPaymentOverDue
    {
      get { return isCoPaymentOverDue; }
      // NonPersistent, so this value is never written to the database. The false that Default
      // assigns exists only in memory.
      set { SetPropertyValue<bool?>("IsCoPaymentOverDue", ref isCoPaymentOverDue, value); }
    }

    /// <summary>
    /// CoPaymentReceived
    /// </summary>
    [Persistent("CoPaymentReceived")]
    public decimal? CoPaymentReceived
    {
      get { return coPaymentReceived; }
      set { SetPropertyValue<decimal?>("CoPaymentReceived", ref coPaymentReceived, value); }
    }

    /// <summary>
    /// CoPaymentTotal
    /// </summary>
    [Persistent("CoPaymentTotal")]
    public decimal? CoPaymentTotal
    {
      get { return coPaymentTotal; }
      // Unlike the other co-payment fields, Default here does not assign this one.
      set { SetPropertyValue<decimal?>("CoPaymentTotal", ref coPaymentTotal, value); }
    }

    /// <summary>
    /// CreationDate
    /// </summary>
    [Persistent("CreationDate")]
    [DbType("date")]
    public DateTime? CreationDate
    {
      get { return creationDate; }
      set { SetPropertyValue<DateTime?>("CreationDate", ref creationDate, value); }
    }
    /// <summary>
    /// FlowMaxState
    /// </summary>
    [NonPersistent()]
    public virtual int FlowMaxState { get { return 0; } }
    /// <summary>
    /// Flowstate
    /// </summary>
    [Persistent("Flowstate")]
    public Flowstate Flowstate
    {
      get { return flowstate; }
      // Propagate changes this value. It allows Not_Cleared to Cleared, Cleared back to
      // Not_Cleared, and Cleared to Invoiced.
      set { SetPropertyValue<Flowstate>("Flowstate", ref flowstate, value); }
    }

    /// <summary>
    /// ReadyForClearing
    /// </summary>
    [Persistent("ReadyForClearing")]
    public bool? IsReadyForClearing
    {
      get { return isReadyForClearing; }
      // Propagate sets this to true on clearing and back to false when clearing is undone. Moving
      // to Invoiced leaves it unchanged.
      set { SetPropertyValue<bool?>("IsReadyForClearing", ref isReadyForClearing, value); }
    }

    /// <summary>
    /// ReferenceDate
    /// </summary>
    [Persistent("ReferenceDate")]
    [DbType("date")]
    public DateTime? ReferenceDate
    {
      get { return referenceDate; }
      set { SetPropertyValue<DateTime?>("ReferenceDate", ref referenceDate, value); }
    }

    /// <summary>
    /// SortIdentifier
    /// </summary>
    [Persistent("SortIdentifier")]
    [Size(80)]
    public string SortIdentifier
    {
      get { return sortIdentifier; }
      set { SetPropertyValue<string>("SortIdentifier", ref sortIdentifier, value); }
    }

    /// <summary>
    /// Total
    /// </summary>
    [Persistent("Total")]
    public decimal? Total
    {
      get { return total; }
      // Calculate overwrites this with the sum of the positions' Betrag, so a value assigned by
      // hand lasts only until the next Calculate.
      set { SetPropertyValue<decimal?>("Total", ref total, value); }
    }

    /// <summary>
    /// Tax
    /// </summary>
    [Persistent("Tax")]
    public decimal? Tax
    {
      get { return tax; }
      set { SetPropertyValue<decimal?>("Tax", ref tax, value); }
    }

    /// <summary>
    /// TotalExclusiveTax
    /// </summary>
    [NonPersistent]
    public decimal? TotalExclusiveTax
    {
      // A null Total gives 0. Otherwise the result is Total minus Tax, falling back to Total when
      // Tax is null: Total 100 with Tax 19 gives 81, and Total 100 with a null Tax gives 100.
      get { return Total.HasValue ? (Total - Tax ?? Total) : 0M; }
    }

    /// <summary>
    /// RecordNo
    /// </summary>
    [Persistent("RecordNo")]
    [Size(6)]
    public string RecordNo
    {
      get { return recordNo; }
      set { SetPropertyValue<string>("RecordNo", ref recordNo, value); }
    }

    /// <summary>
    /// DocumentType
    /// </summary>
    [Persistent("DocumentType")]
    [ValueConverter(typeof(EnumStringValueConverter<DocumentType>))]
    [Size(2)]
    public DocumentType DocumentType
    {
      get { return documentType; }
      // EnumStringValueConverter converts the value before storage into a two-character column.
      set { SetPropertyValue<DocumentType>("DocumentType", ref documentType, value); }
    }

    /// <summary>
    /// Currency
    /// </summary>
    [Persistent("Currency")]
    [ValueConverter(typeof(EnumStringValueConverter<Currency>))]
    [Size(3)]
    public Currency Currency
    {
      get { return currency; }
      // Uses the same converter pattern as DocumentType but with a three-character column. Default
      // sets EUR.
      set { SetPropertyValue<Currency>("Currency", ref currency, value); }
    }

    /// <summary>
    /// IsDPSCCase
    /// </summary>
    [Persistent("IsDPSCCase")]
    public bool? IsDPSCCase
    {
      get { return isDPSCCase; }
      set { SetPropertyValue<bool?>("IsDPSCCase", ref isDPSCCase, value); }
    }

    /// <summary>
    /// UserKey
    /// </summary>
    [Persistent("UserKey")]
    [Size(10)]
    public string UserKey
    {
      get { return userKey; }
      set { SetPropertyValue<string>("UserKey", ref userKey, value); }
    }
    /// <summary>
    /// Description
    /// </summary>
    [Persistent("Description")]
    [Size(255)]
    public string Description { get => description; set => SetPropertyValue(nameof(Description), ref description, value); }

    /// <summary>
    /// Expenses
    /// </summary>
    [Persistent("Expenses")]
    public decimal? Expenses
    {
      get { return expenses; }
      set { SetPropertyValue<decimal?>("Expenses", ref expenses, value); }
    }

    /// <summary>
    /// Payments
    /// </summary>
    [Persistent("Payments")]
    public decimal? Payments
    {
      get { return payments; }
      set { SetPropertyValue<decimal?>("Payments", ref payments, value); }
    }

    /// <summary>
    /// CostObjectNo
    /// </summary>
    [Persistent("CostObjectNo")]
    [Size(10)]
    public string CostObjectNo
    {
      get { return costobjectNo; }
      set { SetPropertyValue<string>("CostObjectNo", ref costobjectNo, value); }
    }

    /// <summary>
    /// Invoice
    /// </summary>
    [Association]
    public Invoice Invoice
    {
      get { return invoice; }
      set { SetPropertyValue<Invoice>("Invoice", ref invoice, value); }
    }

    /// <summary>
    /// Company
    /// </summary>
    [Association]
    public Company Company
    {
      get { return company; }
      set { SetPropertyValue<Company>("Company", ref company, value); }
    }

    /// <summary>
    /// PayMaster
    /// </summary>
    [Association]
    public _NoName PayMaster
    {
      get { return payMaster; }
      set { SetPropertyValue<_NoName>("PayMaster", ref payMaster, value); }
    }

    /// <summary>
    /// PriceGroup
    /// </summary>
    [Association]
    public Group PriceGroup
    {
      get { return priceGroup; }
      set { SetPropertyValue<Group>("PriceGroup", ref priceGroup, value); }
    }

    /// <summary>
    /// Provider
    /// </summary>
    [Association("CSSalary-Provider")]
    public Provider Provider
    {
      get { return provider; }
      // OnBuildValidationRules adds a required rule for this property, so validation fails when it
      // is null.
      set { SetPropertyValue<Provider>("Provider", ref provider, value); }
    }

    /// <summary>
    /// Collection Positionen.
    /// </summary>
    [Association()]
    public XPCollection<Provisionsabrechnungsposition> Positionen
    {
      // AddProvisionsabrechnungsposition creates the items in this collection. Calculate sums
      // them, the listing method orders and joins them, and OnEntityRemove deletes them.
      get { return GetCollection<Provisionsabrechnungsposition>("Positionen"); }
    }

    #endregion
    #endregion Persistent Properties & Collections
    #region Object Default

    /// <summary>
    /// Initializes a new instance of the Salary class.
    /// </summary>
    protected override void Default()
    {
      try
      {
        // The base defaults run first, so the assignments below replace any value the base sets
        // for the same properties.
        base.Default();

        IC.Preferences optionen = IC.Preferences.GetPreferences(Session);

        // Each new object takes its UserKey from Preferences.GetNextCaseNo, read through this
        // object's own session.
        this.UserKey = optionen.GetNextCaseNo();
        // DateTime.Now includes the time of day, but both columns are typed date, so only the day
        // is kept.
        this.CreationDate = DateTime.Now;
        this.ReferenceDate = DateTime.Now;
        this.Currency = Currency.EUR;
        this.IsReadOnly = false;
        // The money fields start at zero rather than null, so sums and differences on a fresh
        // record are numbers, not null.
        this.CoPaymentBalance = 0.0M;
        this.CoPaymentReceived = 0.0M;
        this.IsCoPaymentOverDue = false;
        this.IsReadyForClearing = false;
        this.Tax = 0M;
        this.Total = 0M;
        this.IsDPSCCase = false;

        this.Expenses = 0.0M;
        this.Payments = 0.0M;
        this.DocumentType = DocumentType.Privat;
      }
      catch (Exception)
      {

        throw;
      }
    }
    #endregion Object Default
    #region Connected Actions

    /// <summary>
    /// IsCaseOfAbrechnungsdienst.
    /// </summary>
    /// <returns>Returns boolean IsCaseOfAbrechnungsdienst.</returns>
    public bool IsCaseOfAbrechnungsdienst()
    {
      return false;
    }

    /// <summary>
    /// Provisionsabrechnungsposition.
    /// </summary>
    /// <param name="einzelfallnachweis">Parameter einzelfallnachweis.</param>
    /// <returns>Returns Provisionsabrechnungsposition.</returns>
    public Provisionsabrechnungsposition AddProvisionsabrechnungsposition(Einzelfallnachweis einzelfallnachweis)
    {


      // The position is created through this object's unit of work and is linked back to this
      // record straight away.
      Provisionsabrechnungsposition result = this.GetXPUnitOfWork().CreateEntity<Provisionsabrechnungsposition>();
      result.Provisionsabrechnung = this;

      // Each copied field uses ?., so a null einzelfallnachweis gives a position with null
      // Verordnung, Behandler, Leistung, Patient and Datum. Patient is also null whenever the
      // Verordnung is null.
      result.Verordnung = einzelfallnachweis?.Verordnung;
      result.Einzelfallnachweis = einzelfallnachweis;
      result.Behandler = einzelfallnachweis?.Behandler;
      result.Leistung = einzelfallnachweis?.Leistung;
      result.Patient = einzelfallnachweis?.Verordnung?.Patient;
      // Provisionstyp starts at None. Betrag is not assigned here, so the caller sets the amount
      // that Calculate later adds up.
      result.Provisionstyp = Provisionstyp.None;
      // Datum is one of the two keys that GetProvisionsabrechnungspositionenFromTZalravia orders
      // by.
      result.Datum = einzelfallnachweis?.Datum;

      return result;
    }

    /// <summary>
    /// Calculate.
    /// </summary>
    public void Calculate()
    {
      // Both totals are rebuilt from scratch on every call. Positions with Betrag 10.00, 25.50 and
      // 4.50 give a Total of 40.00, and an empty Positionen gives 0.
      decimal total = 0M;
      // Tax is written back as 0 on every run of this method.
      decimal tax = 0M;

      foreach (var position in Positionen)
      {
        total += position.Betrag;
      }

      Total = total;
      Tax = tax;
    }

    /// <summary>
    /// Propagate.
    /// </summary>
    /// <param name="step">Parameter step.</param>
    public void Propagate(int step)
    {
      // A step of 1 moves forward and -1 moves back. Any other state and step pair leaves the
      // object unchanged, for example Invoiced with -1 or Not_Cleared with -1.
      if (Flowstate == Flowstate.Not_Cleared && step == 1)
      {
        IsReadyForClearing = true;
        Flowstate = Flowstate.Cleared;
        // If the record was cleared, moved back and cleared again, the first clearing date is
        // kept, because the backward step does not erase it.
        if (!ClearingDate.HasValue)
        {
          ClearingDate = DateTime.Today;
        }
      }
      else if (Flowstate == Flowstate.Cleared && step == -1)
      {
        // Moving back drops IsReadyForClearing, but ClearingDate keeps its value.
        IsReadyForClearing = false;
        Flowstate = Flowstate.Not_Cleared;
      }
      else if (Flowstate == Flowstate.Cleared && step == 1)
      {
        // Invoicing locks the record through IsReadOnly. No branch here leads out of Invoiced.
        IsReadOnly = true;
        Flowstate = Flowstate.Invoiced;
      }
    }
    #endregion Connected Actions
    #region OnEvents

    /// <summary>
    /// override OnEntityRemove() is called at deletion for one Salary entry
    /// </summary>
    protected override void OnEntityRemove()
    {
      // The base removal logic runs before the positions are deleted.
      base.OnEntityRemove();

      // ToList takes a copy first, so the loop is not disturbed even if Delete removes items from
      // the live collection.
      foreach (Provisionsabrechnungsposition position in Positionen.ToList())
      {
        position.Delete();
      }
    }

    /// <summary>
    /// override OnBuildValidationRules() is called at time of construction.
    /// </summary>
    protected override void OnBuildValidationRules()
    {
      base.OnBuildValidationRules();

      this.AddRequiredRule(nameof(Provider));
    }

    /// <summary>
    /// Function to run validation rules before specified flowState change takes effect.
    /// </summary>
    /// <param name="flowState">Parameter flowState
    /// Data type: System.Int32.</param>
    public void VerifyCase(int flowState)
    {
      try
      {
        this.ResetValidationRules(); // We want to add additional validation rules each time BuildVerifyCaseRules is called.
        this.OnBuildVerifyCaseRules(flowState);
        // Validate sees the base rules plus any added for this flowState. If it throws, the
        // finally block still resets the rules before the exception leaves.
        this.Validate();
      }
      finally
      {
        this.ResetValidationRules(); // Finally, reset the validation rule collection such that we don't accidentally add more validation rules with another call to BuildVerifyCaseRules.
      }
    }

    /// <summary>
    /// Override this method in subclasses to provide different rules for specified flowState change.
    /// </summary>
    /// <param name="flowState">Parameter flowState
    /// Data type: System.Int32.</param>
    protected virtual void OnBuildVerifyCaseRules(int flowState)
    {
      switch (flowState)
      {
        case 1:
          switch (FlowMaxState)
          {
            default:
              break;
          }
          break;
      }
    }
    #endregion OnEvents
    #region Private Variables

    private Nullable<bool> isReadOnly;
    private Nullable<DateTime> clearingDate;
    private Nullable<decimal> coPaymentBalance;
    private Nullable<bool> isCoPaymentOverDue;
    private Nullable<decimal> coPaymentReceived;
    private Nullable<decimal> coPaymentTotal;
    private Nullable<DateTime> creationDate;
    private Flowstate flowstate;
    private Nullable<bool> isReadyForClearing;
    private Nullable<DateTime> referenceDate;
    private string sortIdentifier;
    private Nullable<decimal> total;
    private Nullable<decimal> tax;
    private string recordNo;
    private DocumentType documentType;
    private Currency currency;
    private Nullable<bool> isDPSCCase;
    private string userKey;
    private string description;
    private Nullable<decimal> expenses;
    private Nullable<decimal> payments;
    private string costobjectNo;

    private Invoice invoice;
    private Company company;
    private _NoName payMaster;
    private Group priceGroup;
    private Provider provider;

    #endregion
  }
}
