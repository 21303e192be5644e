namespace sytevel.Common.Core.Xpo
{
    /// <summary>
    /// Database layer that belongs to one account.
    /// </summary>
    public interface IDBAccountDataLayer : IDBDataLayer
    {
        /// <summary>
        /// The registration that identifies the account.
        /// </summary>
        string Registration { get; }
    }
}
