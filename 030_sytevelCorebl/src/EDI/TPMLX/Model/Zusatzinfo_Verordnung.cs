/*
 * Carries additional prescription details: the practice and physician numbers, the issue date, a
 * co-payment indicator from an enumeration, and a list of Genehmigung approvals. It only holds
 * data and has no XML output of its own.
 */
using System.Collections.Generic;
using sytevel.Core.bl.EDI.TPMLX.Model.Enumerations;
using sytevel.Common.Core.Extensions;

namespace sytevel.Core.bl.EDI.TPMLX.Model
{
    public class Zusatzinfo_Verordnung
    {
        //2.2.3.8	Betriebsstättennummer
        //2.3.8	Betriebsstättennummer
        //2.4.8	Betriebsstättennummer
        public virtual string Betriebsstaettennummer { get; set; }

        //2.2.3.7	Arztnummer
        //2.3.7	Arztnummer
        //2.4.7	Arztnummer
        public virtual string Vertragsarztnummer { get; set; }

        //2.2.3.8	Ausstelldatum
        //2.3.9	Ausstelldatum
        //2.4.9	Ausstelldatum
        public virtual string Ausstelldatum { get; set; }

        //2.2.4.1	Zuzahlungskennzeichen
        //2.3.4.1	Zuzahlungskennzeichen
        //2.4.4.1	Zuzahlungskennzeichen
        public virtual Zuzahlungskennzeichen Zuzahlungskennzeichen { get; set; }

        public List<Genehmigung> Genehmigungen
        {
            get { return _Genehmigungen; }
        }
        #region private

        /// <summary>
        /// Created inline so that Genehmigungen never returns null and approvals can be added at
        /// once.
        /// </summary>
        private List<Genehmigung> _Genehmigungen = new List<Genehmigung>();
        #endregion
    }
}
