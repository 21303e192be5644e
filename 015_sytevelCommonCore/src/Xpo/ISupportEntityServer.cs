namespace sytevel.Common.Core.Xpo
{
    /// <summary>
    /// Interfance für EntityServer abhängige Funktionen
    /// </summary>
    public interface ISupportEntityServer
    {
        /// <summary>
        /// True for a new object of this kind on the entity server.
        /// </summary>
        bool IsNewTZalraviaEntity { get; }

        /// <summary>
        /// True while the object has not yet been saved.
        /// </summary>
        bool IsNewObject { get; }
    }
}
