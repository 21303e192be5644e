/*
 * Defines a Salary subtype stored in its own table that reverses commission positions.
 * AddStornoProvisionsabrechnungsposition copies an original position's references, date, rates and
 * sign factor onto a new position of this cancellation. It negates revenue and amount, marks the
 * copy as Storno, links it to the original and flags the original as cancelled.
 */
using DevExpress.Xpo;
using DevExpress.Xpo.Metadata;
using sytevel.Core.bl.XPO.TZalravia.Attributes;
using sytevel.Core.bl.XPO.TZalravia.CS.Enumerations;

namespace sytevel.Core.bl.XPO.TZalravia.CS
{
    [MapInheritance(MapInheritanceType.OwnTable)]
    [DBObjectType(ClassID = "5131")]
    public class SalaryCancellation : Salary
    {
        public SalaryCancellation(Session session) : base(session) { }

        public Provisionsabrechnungsposition AddStornoProvisionsabrechnungsposition(Provisionsabrechnungsposition provisionsabrechnungsposition)
        {
            // Created in this cancellation's unit of work, so it is committed together with it.
            var wProvisionsabrechnungsPosition = this.GetXPUnitOfWork().CreateEntity<Provisionsabrechnungsposition>();

            wProvisionsabrechnungsPosition.Provisionsabrechnung = this;
            wProvisionsabrechnungsPosition.Verordnung = provisionsabrechnungsposition?.Verordnung;
            wProvisionsabrechnungsPosition.Behandler = provisionsabrechnungsposition?.Behandler;
            wProvisionsabrechnungsPosition.Leistung = provisionsabrechnungsposition?.Leistung;
            wProvisionsabrechnungsPosition.Patient = provisionsabrechnungsposition?.Verordnung?.Patient;

            wProvisionsabrechnungsPosition.Datum = provisionsabrechnungsposition.Datum;
            // Umsatz and Betrag are negated, e.g. 12.50 becomes -12.50, while Vorzeichenfaktor is
            // copied unchanged.
            wProvisionsabrechnungsPosition.Umsatz = provisionsabrechnungsposition.Umsatz * decimal.MinusOne;
            wProvisionsabrechnungsPosition.Prozentsatz = provisionsabrechnungsposition.Prozentsatz;
            wProvisionsabrechnungsPosition.Festbetrag = provisionsabrechnungsposition.Festbetrag;
            wProvisionsabrechnungsPosition.Vorzeichenfaktor = provisionsabrechnungsposition.Vorzeichenfaktor;
            wProvisionsabrechnungsPosition.Betrag = provisionsabrechnungsposition.Betrag * decimal.MinusOne;

            wProvisionsabrechnungsPosition.Provisionstyp = Provisionstyp.Storno;

            wProvisionsabrechnungsPosition.UrsprungsPosition = provisionsabrechnungsposition;
            provisionsabrechnungsposition.IsStorniert = true;

            return wProvisionsabrechnungsPosition;
        }
    }
}
