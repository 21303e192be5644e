namespace sytevel.Core.bl.XPO.TZalravia.DB {
    /// <summary>
    /// Implemented by the entities of the practice database: they are told when they are removed from it.
    /// </summary>
    public interface ITZalraviaEntity {
        void OnEntityRemoveFromTZalravia();
    }
}
