/*
 * Three database kinds with implicit values 0 to 2 by position.
 */
namespace sytevel.Components.Statistik.bl.TPBCL
{
    public enum DatabaseType
    {
        TPBCL,
        XMIG,
        EXTENSION
    }
}
