/*
 * Describes address and contact fields as settable strings; IPerson and IInstitution both inherit
 * it, so people and institutions share one contact shape.
 */
using sytevel.Common.Core.Daten;

namespace sytevel.Common.SYREVAN.Daten.Stammdaten
{
    public interface IAdresse : IEntity
    {
        string Strasse { get; set; }
        string Plz { get; set; }
        string Ort { get; set; }
        string Land { get; set; }
        string Telefon { get; set; }
        string Fax { get; set; }
        string Mobil { get; set; }
        string Geschaeftlich { get; set; }
        string EMail { get; set; }
    }
}
