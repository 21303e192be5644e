/*
 * Keeps a persistent commission profile in its own table through XPO. Each profile holds a short
 * key, a caption, a nullable default flag, a default percentage and description, a salary source
 * and a payee. Every setter goes through SetPropertyValue, so XPO records each change before
 * saving. Profiles own CommissionRate objects through the Rates association, which XPO pairs with
 * the unnamed CommissionProfile association on CommissionRate. A private association links
 * profiles to Provider objects.
 */
using System;

using DevExpress.Xpo;

using NLog;

using sytevel.Common.Core.Xpo;
using sytevel.Common.Core.Xpo.Extensions;
using sytevel.Common.Core.Xpo.Enumerations;

using sytevel.Core.bl.XPO.TZalravia.Enumerations;
using sytevel.Core.bl.XPO.TZalravia.Attributes;
using sytevel.Core.bl.XPO.TZalravia.IC;
using sytevel.Core.bl.XPO.TZalravia.IN;
using sytevel.Core.bl.XPO.TZalravia.IC.Enumerations;
using sytevel.Core.bl.XPO.TZalravia.IN.Enumerations;
using sytevel.Core.bl.XPO.TZalravia.DI;
using sytevel.Core.bl.XPO.TZalravia.RS;
using sytevel.Core.bl.XPO.TZalravia.CS.Enumerations;

namespace sytevel.Core.bl.XPO.TZalravia.CS
{
  /// <summary>
  /// XPO (eXpress Persisent Object) implementation of entity class sytevel.Core.bl.XPO.TZalravia.CS.CommissionProfile.
  /// </summary>
  [MapInheritance(MapInheritanceType.OwnTable)]
  [DBObjectType(ClassID = "E1")]

  public class CommissionProfile : _CommissionProfile
  {

    #region Constructor

    #region Constructor

    /// <summary>
    /// Preferred Constructor for loading entity object.
    /// </summary>
    /// <param name="session">XPO Session.</param>
    public CommissionProfile(Session session) : base(session)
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
    [Size(5)]
    public string UserKey
    {
      get { return userKey; }
      // Size(5) caps the mapped column at five characters. The setter reports the change through
      // SetPropertyValue, which marks the object as modified for XPO.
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
    /// IsDefaultCommissionProfile
    /// </summary>
    [Persistent("DefaultCommissionProfile")]
    public bool? IsDefaultCommissionProfile
    {
      get { return isDefaultCommissionProfile; }
      // Nullable, so besides true and false a profile can hold no value at all, and null is what
      // gets stored until something is assigned.
      set { SetPropertyValue<bool?>("IsDefaultCommissionProfile", ref isDefaultCommissionProfile, value); }
    }

    /// <summary>
    /// DefaultPercentage
    /// </summary>
    [Persistent("DefaultPercentage")]
    public double? DefaultPercentage
    {
      get { return defaultPercentage; }
      // Stored as a double, while CommissionRate keeps its Amount as a decimal, so this percentage
      // is subject to binary floating-point rounding.
      set { SetPropertyValue<double?>("DefaultPercentage", ref defaultPercentage, value); }
    }

    /// <summary>
    /// DefaultDescription
    /// </summary>
    [Persistent("DefaultDescription")]
    [Size(35)]
    public string DefaultDescription
    {
      // Uses nameof with the inferred generic overload of SetPropertyValue. It works the same way
      // as the string-literal form the other setters use, and the change name stays correct if the
      // property is renamed.
      get => defaultDescription; set => SetPropertyValue(nameof(DefaultDescription), ref defaultDescription, value);
    }

    /// <summary>
    /// SalarySource
    /// </summary>
    [Persistent("SalarySource")]
    public SalarySource SalarySource
    {
      get { return salarySource; }
      set { SetPropertyValue<SalarySource>("SalarySource", ref salarySource, value); }
    }

    /// <summary>
    /// Payee
    /// </summary>
    [Association("CSCommissionProfile-Payee")]
    public _NoName Payee
    {
      get { return payee; }
      // A named association, so XPO pairs it with the member on the _NoName side that carries the
      // same name.
      set { SetPropertyValue<_NoName>("Payee", ref payee, value); }
    }    

    /// <summary>
    /// Collection Rates.
    /// </summary>
    [Association()]
    [DBSet("RATESET", 0)]
    public XPCollection<CommissionRate> Rates
    {
      // GetCollection returns the XPO-managed collection for this association. The DBSet attribute
      // tags it with the set name RATESET and index 0.
      get { return GetCollection<CommissionRate>("Rates"); }
    }

    /// <summary>
    /// Collection _ProfileOfBehandler.
    /// </summary>
    [Association()]
    private XPCollection<Provider> _ProfileOfBehandler
    {
      // Private, so no caller outside the class can reach it. It gives XPO this class's end of the
      // association with Provider.
      get { return GetCollection<Provider>("_ProfileOfBehandler"); }
    }

    #endregion
    #endregion Persistent Properties & Collections

    #region Private Variables

    private string userKey;
    private string caption;
    private Nullable<bool> isDefaultCommissionProfile;
    private Nullable<double> defaultPercentage;
    private string defaultDescription;
    private SalarySource salarySource;

    private _NoName payee;

    #endregion
  }
}
