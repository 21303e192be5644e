/*
 * Represents one prescription: the insured person's data, the totals, supplementary details and
 * the billed items. It serializes them as a Verordnung element. MLXParser creates one of these for
 * each non-ROOT INI section and adds it to a Rechnung. Rechnung.ToXml then calls ToXml here, which
 * in turn calls Position.ToXml for each item. Zusatzinfos_Verordnungen holds Zusatzinfo_Verordnung
 * entries with their approvals.
 */
using sytevel.Common.Core.Extensions;
using System;
using System.Collections.Generic;
using System.Xml.Linq;

namespace sytevel.Core.bl.EDI.TPMLX.Model
{
    public class Verordnung
    {
        //      - Einzelrechnungsnummer
        public virtual string Einzelrechnungsnummer { get; set; }

        //2.2.3.3	Belegnummer
        //2.3.3	Belegnummer
        //2.4.3	Belegnummer
        public virtual string Belegnummer { get; set; }

        //      - IK Krankenkasse
        public virtual string IK_Krankenkasse { get; set; }

        //      - IK Leistungserbringer
        public virtual string IK_Leistungserbringer { get; set; }

        //      - Verarbeitungskennzeichen
        public virtual string Verarbeitungskennzeichen { get; set; }

        //2.2.5.7	Nachname
        //2.3.7	Nachname
        //2.4.7	Nachname
        public virtual string Versicherten_Nachname { get; set; }

        //2.2.5.8	Vorname
        //2.3.8	Vorname
        //2.4.8	Vorname
        public virtual string Versicherten_Vorname { get; set; }

        //2.2.5.5	Geburtsdatum
        //2.3.5	Geburtsdatum
        //2.4.5	Geburtsdatum
        public virtual string Versicherten_Geburtsdatum { get; set; }

        //2.2.5.9	Straße & Nr.
        //2.3.9	Straße & Nr.
        //2.4.9	Straße & Nr.
        public virtual string Vers_Strasse_Nr { get; set; }

        //2.2.5.13	PLZ
        //2.3.13	PLZ
        //2.4.11	PLZ
        public virtual string Vers_PLZ { get; set; }

        //2.2.5.10	Wohnort
        //2.3.10	Wohnort
        //2.4.10	Wohnort
        public virtual string Vers_Wohnort { get; set; }

        //      - Versichertennummer
        public virtual string Versichertennummer { get; set; }

        //2.2.6.4	Gesamtbetrag_brutto
        //2.3.5.2	Gesamtbetrag_brutto
        //2.4.3.1	Gesamtbetrag_brutto
        public virtual decimal Gesamtbetrag_brutto { get; set; }

        //2.2.6.6	Gesamt_Eigenanteil_brutto
        public virtual decimal Gesamt_Eigenanteil_brutto { get; set; }

        //2.2.6.7	Gesamt_Zuzahlungsbetrag_brutto
        //2.3.5.5	Gesamt_Zuzahlungsbetrag_brutto
        //2.4.3.6	Gesamt_Zuzahlungsbetrag_brutto
        public virtual decimal Gesamt_Zuzahlungsbetrag_brutto { get; set; }

        //2.2.6.9	Pauschaler_Zuzahlungsbetrag
        public virtual decimal Pauschaler_Zuzahlungsbetrag { get; set; }

        /// <summary>
        /// Both list properties expose their backing field directly. Callers add entries through
        /// them but cannot replace the list.
        /// </summary>
        public List<Zusatzinfo_Verordnung> Zusatzinfos_Verordnungen
        {
            get { return _Zusatzinfos_Verordnungen; }
        }
        public List<Position> Positionen
        {
            get { return _Positionen; }
        }

        #region public

        /// <summary>
        /// Emits children in a fixed sequence. The result is validated later against the schema
        /// file in Root.WriteToXml, so any change to element names or order must match that schema.
        /// String fields are always written, even when null or empty, which produces empty
        /// elements.
        /// </summary>
        public XElement ToXml()
        {
            var _v = new XElement("Verordnung");
            try
            {
                // Belegnummer is the INI section name, as set by MLXParser.
                _v.Add(new XElement("Belegnummer", Belegnummer));

                // IK_Krankenkasse holds either the section's VersichertenIK or the invoice's
                // IK_Kostentraeger, as chosen by MLXParser.
                _v.Add(new XElement("IK_Krankenkasse", IK_Krankenkasse));
                _v.Add(new XElement("IK_Leistungserbringer", IK_Leistungserbringer));
                _v.Add(new XElement("Verarbeitungskennzeichen", Verarbeitungskennzeichen));

                _v.Add(new XElement("Versicherten_Nachname", Versicherten_Nachname));
                _v.Add(new XElement("Versicherten_Vorname", Versicherten_Vorname));
                _v.Add(new XElement("Versicherten_Geburtsdatum", Versicherten_Geburtsdatum));

                //Laut Neuem XML-Schema Straße und Nummer in der aktuellen Interface-Varinate nicht mitschicken


                //Laut Hotline-Rücksprache PLZ und Wohnort auch nicht sicher
                _v.Add(new XElement("Vers_PLZ", Vers_PLZ));
                _v.Add(new XElement("Vers_Wohnort", Vers_Wohnort));


                // Versichertennummer is the only conditional field here: it is omitted when null
                // or empty.
                if (!string.IsNullOrEmpty(Versichertennummer))
                {
                    _v.Add(new XElement("Versichertennummer", Versichertennummer));
                }

                //Modifikation TA v5.7: es muss Bruttobetrag geschickt werden
                _v.Add(new XElement("Gesamtbetrag_brutto", Gesamtbetrag_brutto));

                // MLXParser sets Gesamt_Eigenanteil_brutto to 0, so for parsed data this element
                // always holds 0.
                _v.Add(new XElement("Gesamt_Eigenanteil_brutto", Gesamt_Eigenanteil_brutto));


                // Holds the section's FallAnteil. With FallSumme 100 and FallAnteil 10, the output
                // shows Gesamtbetrag_brutto 90 and Gesamt_Zuzahlungsbetrag_brutto 10.
                _v.Add(new XElement("Gesamt_Zuzahlungsbetrag_brutto", Gesamt_Zuzahlungsbetrag_brutto));

                // The Positionen wrapper is always written, even when there are no items.
                XElement _xmlPositionen = new XElement("Positionen");
                foreach (Position _p in Positionen)
                {
                    _xmlPositionen.Add(_p.ToXml());
                }
                _v.Add(_xmlPositionen);
            }
            catch (Exception e)
            {
                throw e;
            }
            return _v;
        }
        #endregion
        #region private

        /// <summary>
        /// Both lists are created inline, so the properties never return null and entries can be
        /// added straight after construction.
        /// </summary>
        private List<Zusatzinfo_Verordnung> _Zusatzinfos_Verordnungen = new List<Zusatzinfo_Verordnung>();
        private List<Position> _Positionen = new List<Position>();
        #endregion
    }
}
