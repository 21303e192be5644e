/*
 * Pairs a view name with its key column, both set once by the constructor.
 */
namespace sytevel.Core.bl.XPO.TZalravia.OpenDocument.Database {
  public class ViewInfo {
    public ViewInfo(string name, string uoidColumn) {
      Name = name;
      UOIDColumn = uoidColumn;
    }

    public string Name { get; private set; }
    public string UOIDColumn { get; private set; }
  }
}
