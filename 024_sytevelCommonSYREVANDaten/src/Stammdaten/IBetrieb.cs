/*
 * Extends IInstitution with read-only practice, name, IK and Info details, settable bank fields,
 * and a bool check that takes an IK string through GetIsVersendet.
 */
using sytevel.Common.Core.Daten;

namespace sytevel.Common.SYREVAN.Daten.Stammdaten
{
    public interface IBetrieb : IInstitution
    {
        string Praxisbezeichnung { get; }
        string Nachname { get; }
        string Vorname { get; }

        string IK { get; }

        string Bank1 { get; set; }
        string IBAN1 { get; set; }
        string BIC1 { get; set; }

        string Info { get; }

        bool GetIsVersendet(string ik);
    }
}
