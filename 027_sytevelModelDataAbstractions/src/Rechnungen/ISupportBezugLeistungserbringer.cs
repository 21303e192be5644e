/*
 * Exposes, read-only, the IK of the service provider that an object refers to.
 */
namespace sytevel.Model.Data.Abstractions.Rechnungen
{
    public interface ISupportBezugLeistungserbringer
    {
        string LeistungserbringerIK { get; }
    }
}
