/*
 * Represents one invoice, with its header fields and the prescriptions it bills, and serializes it
 * to a Rechnung XML element. Root.WriteToXml calls ToXml for each invoice, and ToXml in turn calls
 * Verordnung.ToXml for each entry that MLXParser placed in Verordnungen. Leistungsbereich is not
 * stored: it is derived from AbrechnungsCode on every read.
 */
using System;
using System.Collections.Generic;
using System.Xml.Linq;

namespace sytevel.Core.bl.EDI.TPMLX.Model
{
    public class Rechnung
    {
        //2.2.2.4	IK Leistungserbringer
        public virtual string IK_Leistungserbringer { get; set; }

        //2.2.2.5	IK Kostenträger
        public virtual string IK_Kostentraeger { get; set; }

        //2.2.2.6	Verarbeitungskennzeichen
        public virtual string Verarbeitungskennzeichen { get; set; }

        //2.2.2.8	Rechnungsnummer
        public virtual string Rechnungsnummer { get; set; }

        //2.2.2.9	Rechnungsbetrag
        public virtual decimal Rechnungsbetrag { get; set; }

        //2.2.2.10	Rechnungsdatum
        public virtual string Rechnungsdatum { get; set; }

        //2.2.2.11	Rechnungsart
        public virtual string Rechnungsart { get; set; }

        //2.2.2.12	Lokalisierungsschl
        public virtual string Lokalisierungsschluessel { get; set; }

        //2.2.2.17	TAVersion
        public virtual string TAVersion { get; set; }

        //Platzhalter Hub
        public List<Verordnung> Verordnungen
        {
            // Returns the backing list itself. Callers add prescriptions to it directly, and it is
            // never null because the field is initialized inline.
            get { return _Verordnungen; }
        }
        public virtual string AbrechnungsCode { get; set; }

        /// <summary>
        /// Maps a numeric AbrechnungsCode to a one-letter area. 11–19 give A; 21–29, 71 and 72 give
        /// B; 61, 62, 65 and 66 give H, I, J and K; 63 or 67 give L; 68, 69 and 75 give M, N and O.
        /// A non-numeric or null code, or any other number, yields an empty string. For example,
        /// "23" gives B and "70" gives empty.
        /// </summary>
        public string Leistungsbereich
        {
            get
            {
                string _l = string.Empty;
                int _code = 0;
                // int.TryParse with default styles accepts surrounding whitespace and a leading
                // sign, so " 61" still maps to H.
                if (int.TryParse(AbrechnungsCode, out _code))
                {
                    if (_code >= 11 && _code <= 19)
                    {
                        _l = "A";
                    }
                    else if ((_code >= 21 && _code <= 29) || _code == 71 || _code == 72)
                    {
                        _l = "B";
                    }
                    else if (_code == 61)
                    {
                        _l = "H";
                    }
                    else if (_code == 62)
                    {
                        _l = "I";
                    }
                    else if (_code == 65)
                    {
                        _l = "J";
                    }
                    else if (_code == 66)
                    {
                        _l = "K";
                    }
                    else if (_code == 63 || _code == 67)
                    {
                        _l = "L";
                    }
                    else if (_code == 68)
                    {
                        _l = "M";
                    }
                    else if (_code == 69)
                    {
                        _l = "N";
                    }
                    else if (_code == 75)
                    {
                        _l = "O";
                    }
                    else
                    {
                        _l = string.Empty;
                    }
                }
                return _l;
            }
        }
        #region public

        /// <summary>
        /// Writes the header elements in a fixed order, placing the derived Leistungsbereich
        /// between IK_Kostentraeger and Rechnungsnummer. A Verordnungen wrapper follows, and it is
        /// present even when the list is empty.
        /// </summary>
        public XElement ToXml()
        {
            var _r = new XElement("Rechnung");
            try
            {
                //Wenn das schon ein singuläres Objekt in der Rechnung ist, dann genügt ein tiefergehendes Element!

                _r.Add(new XElement("IK_Leistungserbringer", IK_Leistungserbringer));
                _r.Add(new XElement("Verarbeitungskennzeichen", Verarbeitungskennzeichen));

                _r.Add(new XElement("IK_Kostentraeger", IK_Kostentraeger));

                _r.Add(new XElement("Leistungsbereich", Leistungsbereich));

                _r.Add(new XElement("Rechnungsnummer", Rechnungsnummer));
                _r.Add(new XElement("Rechnungsbetrag", Rechnungsbetrag));
                _r.Add(new XElement("Rechnungsdatum", Rechnungsdatum));

                // A Rechnungsart of 99 is written as 2. Every other value passes through
                // unchanged.
                _r.Add(new XElement("Rechnungsart", Rechnungsart == "99" ? "2" : Rechnungsart));


                XElement _xmlVerordnungen = new XElement("Verordnungen");
                foreach (Verordnung v in Verordnungen)
                {
                    _xmlVerordnungen.Add(v.ToXml());
                }
                _r.Add(_xmlVerordnungen);
            }
            catch (Exception e)
            {
                throw e;
            }
            return _r;
        }

        #endregion
        #region private

        /// <summary>
        /// Initialized inline so that Verordnungen can be filled right after construction without a
        /// null check.
        /// </summary>
        private List<Verordnung> _Verordnungen = new List<Verordnung>();
        #endregion

    }
}
