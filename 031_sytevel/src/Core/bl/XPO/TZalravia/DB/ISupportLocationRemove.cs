/*
 * Declares one parameterless void method, LocationRemove, that implementing types supply.
 */
namespace sytevel.Core.bl.XPO.TZalravia.DB {
    public interface ISupportLocationRemove {
        void LocationRemove();
    }
}
