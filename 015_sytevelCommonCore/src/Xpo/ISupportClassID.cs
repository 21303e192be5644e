/*
 * Exposes a read-only string ClassID for implementing types.
 */
namespace sytevel.Common.Core.Xpo
{
    public interface ISupportClassID
    {
        string ClassID { get; }
    }
}
