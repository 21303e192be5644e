/*
 * Provides the string ID that every interface in these files inherits.
 */
namespace sytevel.Common.Core.Daten
{
    public interface IEntity
    {
        string ID { get; }
    }
}
