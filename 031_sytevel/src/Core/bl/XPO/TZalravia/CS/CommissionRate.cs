/*
 * Keeps a persistent commission rate in its own table. Each rate holds a ten-character key, a
 * caption, an optional percentage and an optional amount, and is linked to a source Item and to
 * its owning CommissionProfile. The CommissionProfile reference is the single-object end of the
 * association whose collection end is CommissionProfile.Rates. Like every property here, it is set
 * through SetPropertyValue so that XPO tracks the change.
 */
using System;

using DevExpress.Xpo;

using NLog;

using sytevel.Common.Core.Xpo;
using sytevel.Common.Core.Xpo.Extensions;
using sytevel.Common.Core.Xpo.Enumerations;

using sytevel.Core.bl.XPO.TZalravia.Enumerations;
using sytevel.Core.bl.XPO.TZalravia.CS.Enumerations;
using sytevel.Core.bl.XPO.TZalravia.Attributes;
using sytevel.Core.bl.XPO.TZalravia.IC;
using sytevel.Core.bl.XPO.TZalravia.IN;
using sytevel.Core.bl.XPO.TZalravia.IC.Enumerations;
using sytevel.Core.bl.XPO.TZalravia.DI;
using sytevel.Core.bl.XPO.TZalravia.RS;

namespace sytevel.Core.bl.XPO.TZalravia.CS
{
  /// <summary>
  /// XPO (eXpress Persisent Object) implementation of entity class sytevel.Core.bl.XPO.TZalravia.CS.CommissionRate.
  /// </summary>
  [MapInheritance(MapInheritanceType.OwnTable)]
  [DBObjectType(ClassID = "E2")]

  public class CommissionRate : _CommissionRate
  {

    #region Constructor

    #region Constructor

    /// <summary>
    /// Preferred Constructor for loading entity object.
    /// </summary>
    /// <param name="session">XPO Session.</param>
    public CommissionRate(Session session) : base(session)
    {

    }

    #endregion
    #endregion Constructor

    #region Persistent Properties & Collections
    #region Persistent Properties & Collections

    /// <summary>
    /// UserKey
    /// </summary>
    [Persistent("UserKey")]
    [Size(10)]
    public string UserKey
    {
      get { return userKey; }
      // The key column here is ten characters, twice the five allowed for a profile key.
      set { SetPropertyValue<string>("UserKey", ref userKey, value); }
    }

    /// <summary>
    /// Caption
    /// </summary>
    [Persistent("Caption")]
    [Size(35)]
    public string Caption
    {
      get { return caption; }
      set { SetPropertyValue<string>("Caption", ref caption, value); }
    }

    /// <summary>
    /// Percentage
    /// </summary>
    [Persistent("Percentage")]
    public double? Percentage
    {
      get { return percentage; }
      // Percentage is a double and Amount is a decimal. Both are nullable, so a rate may carry
      // either one, both or neither.
      set { SetPropertyValue<double?>("Percentage", ref percentage, value); }
    }

    /// <summary>
    /// Amount
    /// </summary>
    [Persistent("Amount")]
    public decimal? Amount
    {
      get { return amount; }
      set { SetPropertyValue<decimal?>("Amount", ref amount, value); }
    }

    /// <summary>
    /// Source
    /// </summary>
    [Association("CSCommissionRate-Source")]
    public Item Source
    {
      get { return source; }
      // A named association, so XPO pairs it with the member on Item that carries the same name.
      set { SetPropertyValue<Item>("Source", ref source, value); }
    }

    /// <summary>
    /// CommissionProfile
    /// </summary>
    [Association]
    public CommissionProfile CommissionProfile
    {
      get { return commissionProfile; }
      // Assigning a profile ties this rate to that profile's Rates collection. Assigning null
      // leaves the rate without an owning profile.
      set { SetPropertyValue<CommissionProfile>("CommissionProfile", ref commissionProfile, value); }
    }

    #endregion
    #endregion Persistent Properties & Collections

    #region Private Variables

    private string userKey;
    private string caption;
    private Nullable<double> percentage;
    private Nullable<decimal> amount;

    private Item source;
    private CommissionProfile commissionProfile;

    #endregion
  }
}
