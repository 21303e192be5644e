/*
 * Where content is kept: File at 0, the default, or Blob at 1.
 */
namespace sytevel.Core.bl.XPO.TZalravia.DB.Enumerations {
    public enum StorageType {
        File = 0,
        Blob = 1
    }
}
