using DevExpress.Xpo;

namespace sytevel.Common.Core.Xpo
{
    /// <summary>
    /// Gives access to the XPO session that owns the object.
    /// </summary>
    public interface IXPSessionProvider
    {
        /// <summary>
        /// Gibt die Session zurück
        /// </summary>
        Session Session { get; }
    }
}
