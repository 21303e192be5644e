/*
 * Holds one diagnosis block of an imported prescription as a non-persistent entity with seven
 * string properties, each written through the base class's SetPropertyValue. Four of them carry
 * XmlElement attributes whose element names contain umlauts or hyphens, which a C# identifier
 * cannot hold. These names apply when the object is read or written with XmlSerializer. The other
 * three properties use their own names as element names.
 */
using System.Xml.Serialization;
using DevExpress.Xpo;
using sytevel.Common.Core.Xpo;

namespace sytevel.Common.Daten.Abrechnungsfaelle.Import
{
    /// <summary>
    /// Kapselung für die Diagnose
    /// </summary>
    [NonPersistent]
    public class Diagnose : DBEntity
    {
        /// <summary>
        /// Konstruktor
        /// </summary>
        /// <param name="session"></param>
        public Diagnose(Session session) : base(session)
        { }

        private string diagnosetext;
        /// <summary>
        /// Diagnoseschlüssel --> Diagnosetext
        /// </summary>
        [NonPersistent]
        public string Diagnosetext
        {
            get { return diagnosetext; }
            set { SetPropertyValue(nameof(Diagnosetext), ref diagnosetext, value); }
        }

        private string begruendung;
        /// <summary>
        /// Erläuterung der Diagnose
        /// </summary>
        [NonPersistent, XmlElement(ElementName = "Begründung")]
        public string Begruendung
        {
            get { return begruendung; }
            // The C# name stays Begruendung and only the XML element is spelled Begründung, so
            // code that looks the property up by name must use nameof, not the element name.
            set { SetPropertyValue(nameof(Begruendung), ref begruendung, value); }
        }

        private string indikationsschluessel;
        /// <summary>
        /// Indikationsschlüssel
        /// </summary>
        [NonPersistent, XmlElement(ElementName = "Indikationsschlüssel")]
        public string Indikationsschluessel
        {
            get { return indikationsschluessel; }
            set { SetPropertyValue(nameof(Indikationsschluessel), ref indikationsschluessel, value); }
        }

        /// <summary>
        /// The element name ICD-10-Code uses hyphens instead of underscores; renaming the property
        /// leaves the XML unchanged, but editing ElementName does not.
        /// </summary>
        private string icd_10_Code;
        /// <summary>
        /// ICD 10 Code
        /// </summary>
        [NonPersistent, XmlElement(ElementName = "ICD-10-Code")]
        public string ICD_10_Code
        {
            get { return icd_10_Code; }
            set { SetPropertyValue(nameof(ICD_10_Code), ref icd_10_Code, value); }
        }

        /// <summary>
        /// This is a separate field next to ICD_10_Code; nothing here checks that either code is
        /// present or well-formed, so both may stay null.
        /// </summary>
        private string icd_10_Code_02;
        /// <summary>
        /// Sekundärer ICD-10-GM G-Code für die Kodierung des Krankheitszustandes
        /// </summary>
        [NonPersistent, XmlElement(ElementName = "ICD-10-Code-02")]
        public string ICD_10_Code_02
        {
            get { return icd_10_Code_02; }
            set { SetPropertyValue(nameof(ICD_10_Code_02), ref icd_10_Code_02, value); }
        }

        private string therapieziele;
        /// <summary>
        /// Therapieziele
        /// </summary>
        [NonPersistent]
        public string Therapieziele
        {
            get { return therapieziele; }
            set { SetPropertyValue(nameof(Therapieziele), ref therapieziele, value); }
        }

        private string befunde;
        /// <summary>
        /// Befunde
        /// </summary>
        [NonPersistent]
        public string Befunde
        {
            get { return befunde; }
            set { SetPropertyValue(nameof(Befunde), ref befunde, value); }
        }
    }
}
