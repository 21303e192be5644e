/*
 * Holds one approval's identifier, date and kind as plain strings, collected in the Genehmigungen
 * list of a Zusatzinfo_Verordnung.
 */
using sytevel.Common.Core.Extensions;

namespace sytevel.Core.bl.EDI.TPMLX.Model
{
    public class Genehmigung
    {
        //1.6.3	Genehmigungskennzeichen
        public virtual string Genehmigungskennzeichen { get; set; }

        //1.6.4	Datum Genehmigung
        public virtual string Datum_Genehmigung { get; set; }

        //1.6.5	Art der Genehmigung
        public virtual string Art_Genehmigung { get; set; }
    }
}
