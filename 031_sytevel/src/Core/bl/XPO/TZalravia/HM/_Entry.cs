/*
 * Defines an abstract persistent entity stored in its parent class's table. It adds caption, user
 * key and sub-URL string columns limited to 200, 10 and 50 characters, and bases its caption on
 * UserKey.
 */
using sytevel.Core.bl.XPO.TZalravia.DB;

namespace sytevel.Core.bl.XPO.TZalravia.HM {
    using DevExpress.Xpo;
    using sytevel.Core.bl.XPO.TZalravia.Attributes;

    [MapInheritance(MapInheritanceType.ParentTable), DBObjectType(ClassID = "HM2")]
  public abstract class _Entry : _Abstract {

    public _Entry(Session session) : base(session) { }

    private string caption;
    [Persistent("Caption"), Size(200)]
    public string Caption {
      get { return this.caption; }
      set { SetPropertyValue("Caption", ref this.caption, value); }
    }

    private string userKey;
    [Persistent("UserKey"), Size(10)]
    public string UserKey {
      get { return this.userKey; }
      set { SetPropertyValue("UserKey", ref this.userKey, value); }
    }

    private string subUrl;
    [Persistent("SubUrl"), Size(50)]
    public string SubUrl {
      get { return this.subUrl; }
      set { SetPropertyValue("SubUrl", ref this.subUrl, value); }
    }

    protected override string GetCaption() {
      // Formatting through "{0}" turns a null UserKey into an empty string.
      return string.Format("{0}", UserKey);
    }
  }
}
