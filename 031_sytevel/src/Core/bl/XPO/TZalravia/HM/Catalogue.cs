/*
 * Persistent catalogue record stored in the shared HM table that holds a caption, a root URL and
 * an optional validity start date. Each property setter goes through SetPropertyValue, so changes
 * are tracked for saving.
 */
namespace sytevel.Core.bl.XPO.TZalravia.HM
{
  using System;
  using Attributes;
  using DevExpress.Xpo;
  using DB;

  [MapInheritance(MapInheritanceType.ParentTable)]
  [DBObjectType(ClassID = "HM1")]
  public class Catalogue : _Abstract
  {
    private string caption;
    private string rootUrl;
    private DateTime? validFrom;

    #region fields & properties

    /// <summary>
    /// The column holds at most 0x78 (120) characters.
    /// </summary>
    [PersistentAttribute("Caption")]
    [Size(0x78)]
    public string Caption
    {
      get { return this.caption; }
      set { base.SetPropertyValue<string>(nameof(this.Caption), ref this.caption, value); }
    }

    /// <summary>
    /// The column holds at most 0x32 (50) characters.
    /// </summary>
    [PersistentAttribute("RootUrl")]
    [Size(0x32)]
    public string RootUrl
    {
      get { return this.rootUrl; }
      set { base.SetPropertyValue<string>(nameof(this.RootUrl), ref this.rootUrl, value); }
    }

    /// <summary>
    /// Mapped to a date column, so only the day part of a value is kept when stored; null means no
    /// start date is set.
    /// </summary>
    [PersistentAttribute("ValidFrom")]
    [DbType("date")]
    public DateTime? ValidFrom
    {
      get { return this.validFrom; }
      set { base.SetPropertyValue<DateTime?>(nameof(this.ValidFrom), ref this.validFrom, value); }
    }


    #endregion

    public Catalogue(Session session) : base(session)
    {
    }
  }
}
