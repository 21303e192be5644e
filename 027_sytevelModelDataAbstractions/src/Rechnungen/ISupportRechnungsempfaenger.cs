/*
 * Holds invoice recipient data: name parts, postal address, email and IK. IK is the only settable
 * member, so an IK can be assigned while everything else stays read-only.
 */
using sytevel.Model.Data.Abstractions.Abstract;

namespace sytevel.Model.Data.Abstractions.Rechnungen
{
    public interface ISupportRechnungsempfaenger : ISupportVerweisExternesKonto
    {
        string Name1 { get; }
        string Name2 { get; }
        string Name { get; }
        string Vorname { get; }
        string Strasse { get; }
        string PLZ { get; }
        string Ort { get; }
        string Land { get; }
        string Email { get; }
        string IK { get; set; }
    }
}
