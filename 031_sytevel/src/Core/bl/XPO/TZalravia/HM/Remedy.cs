/*
 * Persistent remedy record stored in the shared HM table, with a short user key, a caption and a
 * nullable exceptional-primary flag. It is linked to RS items through a private association
 * collection.
 */
namespace sytevel.Core.bl.XPO.TZalravia.HM
{
  using Attributes;
  using DevExpress.Xpo;
  using PF;
  using HM;
  using RS;

  [MapInheritance(MapInheritanceType.ParentTable)]
  [DBObjectType(ClassID = "HM4")]
  public class Remedy : _Abstract
  {
    private string userKey;
    private string caption;
    private bool? isExceptionalPrimary;

    #region fields & properties
    /// <summary>
    /// Private back side of the association with RS.Item; it exists so XPO can pair the link and is
    /// not exposed.
    /// </summary>
    [Association]
    private XPCollection<RS.Item> RS_Items
    {
      get
      {
        return GetCollection<RS.Item>(nameof(this.RS_Items));
      }
    }

    /// <summary>
    /// The column holds at most 0x0A (10) characters.
    /// </summary>
    [PersistentAttribute("UserKey")]
    [Size(0x0A)]
    public string UserKey
    {
      get { return this.userKey; }
      set { SetPropertyValue<string>(nameof(this.UserKey), ref this.userKey, value); }
    }

    /// <summary>
    /// The column holds at most 0xC8 (200) characters.
    /// </summary>
    [PersistentAttribute("Caption")]
    [Size(0xC8)]
    public string Caption
    {
      get { return this.caption; }
      set { SetPropertyValue<string>(nameof(this.Caption), ref this.caption, value); }
    }

    /// <summary>
    /// Stored in the column ExceptionalPrimary; being nullable, it can also record that the flag is
    /// not set.
    /// </summary>
    [PersistentAttribute("ExceptionalPrimary")]
    public bool? IsExceptionalPrimary
    {
      get { return this.isExceptionalPrimary; }
      set { SetPropertyValue<bool?>(nameof(this.IsExceptionalPrimary), ref this.isExceptionalPrimary, value); }
    }
    #endregion

    public Remedy(Session session) : base(session)
    {
    }
  }
}
