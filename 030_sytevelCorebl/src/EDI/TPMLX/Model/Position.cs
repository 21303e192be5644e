/*
 * Models one billed line item of a prescription and renders it as a Position XML element.
 * MLXParser fills the fields from one semicolon-separated INI value. Verordnung.ToXml calls ToXml
 * here for each entry of its Positionen list, so the child order written here becomes the order
 * inside the validated output.
 */
using sytevel.Common.Core.Extensions;
using System;
using System.Xml.Linq;

namespace sytevel.Core.bl.EDI.TPMLX.Model
{
    public class Position
    {
        //2.4.24	Tarifkennzeichen
        public virtual string Tarifkennzeichen { get; set; }

        //      - Leistungsdatum
        public virtual string Datum_Leistungserbringung { get; set; }

        //      - interne Identifikationsnummer Position
        //Platzhalter Hub        
        public virtual int Identifikationsnummer { get; set; }

        // 2.2.8	Positionsnummer
        // 2.3.8	Positionsnummer
        public virtual string Positionsnummer { get; set; }

        //2.2.17	Beschreibung Position
        //2.3.17	Beschreibung Position
        public virtual string Beschreibung_Position { get; set; }

        // 2.2.20	Anzahl / Menge
        // 2.3.21	Anzahl / Menge
        public virtual decimal Anzahl_Menge { get; set; }

        //2.2.21	Einzelbetrag
        //2.3.22	Einzelbetrag
        public virtual decimal Einzelbetrag { get; set; }

        //2.2.22	Bruttobetrag
        //2.3.23	Bruttobetrag
        public virtual decimal Bruttobetrag { get; set; }

        //2.2.31	MwSt.-Betrag
        //2.3.32	MwSt.-Betrag
        public virtual decimal Betrag_MwSt { get; set; }

        // 2.2.35	Zuzahlungsart
        // 2.3.36	Zuzahlungsart
        public virtual string Zuzahlungsart { get; set; }

        //2.2.50	Gefahrene_Kilometer
        public virtual decimal Gefahrene_Kilometer { get; set; }
        #region public

        /// <summary>
        /// Builds the element with children in a fixed order. Decimal fields are always written, so
        /// an unset amount appears as 0, and the XElement constructor formats them with a '.'
        /// separator whatever the current culture. For example, Anzahl_Menge 2 and Einzelbetrag
        /// 12.50 give children holding 2 and 12.50.
        /// </summary>
        public XElement ToXml()
        {
            var _p = new XElement("Position");

            try
            {
                _p.Add(new XElement("Datum_Leistungserbringung", Datum_Leistungserbringung));
                // Positionsnummer is left out entirely when null or empty, rather than being
                // written as an empty element.
                if (!string.IsNullOrEmpty(Positionsnummer))
                {
                    _p.Add(new XElement("Positionsnummer", Positionsnummer));
                }
                _p.Add(new XElement("Anzahl_Menge", Anzahl_Menge));
                _p.Add(new XElement("Einzelbetrag", Einzelbetrag));
                _p.Add(new XElement("Bruttobetrag", Bruttobetrag));
                _p.Add(new XElement("Betrag_MwSt", Betrag_MwSt));
                // Zuzahlungsart is omitted when it is empty or the string "0". The parser copies
                // the section's Zuzahlungsart into every position, so a section value of 0 drops
                // this element from all of that section's items.
                if (!string.IsNullOrEmpty(Zuzahlungsart) && Zuzahlungsart != "0" )
                {
                    _p.Add(new XElement("Zuzahlungsart", Zuzahlungsart));
                }
                _p.Add(new XElement("Gefahrene_Kilometer", Gefahrene_Kilometer));
            }
            catch (Exception e)
            {
                throw e;
            }
            return _p;
        }

        #endregion
    }
}
