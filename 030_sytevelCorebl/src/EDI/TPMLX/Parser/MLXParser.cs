/*
 * Reads an INI-style interface file and turns it into a Root holding one Rechnung. The ROOT
 * section supplies the invoice header. Each other section becomes one Verordnung whose Belegnummer
 * is the section name, and each key in that section starting with Position becomes one Position.
 * Any failure while reading or converting is wrapped in an InvalidOperationException naming the
 * file.
 */
using IniParser;
using IniParser.Model;
using sytevel.Common.Core.Extensions;
using sytevel.Core.bl.EDI.TPMLX.Model;
using System;
using System.Globalization;
using System.Text;

namespace sytevel.Core.bl.EDI.TPMLX.Parser
{
    public static class MLXParser
    {
        /// <summary>
        /// Name of the section that holds the invoice-level fields. Every other section is treated
        /// as a prescription.
        /// </summary>
        public const string ROOT ="ROOT";

        /// <summary>
        /// Amounts use "." as the decimal separator and no group separator, so "123,45" is refused.
        /// </summary>
        private static decimal ParseAmount(string value)
        {
            // Masking AllowThousands out of NumberStyles.Number leaves a sign, whitespace and one
            // decimal point. So "-12.5" gives -12.5, while "1,234.50" and an empty string throw
            // FormatException.
            return decimal.Parse(value, NumberStyles.Number & ~NumberStyles.AllowThousands, new NumberFormatInfo { NumberDecimalSeparator = "." });
        }

       
        /// <summary>
        /// liest eine MLX-Datei und liefert ein Root-Objekt zurück
        /// </summary>
        /// <param name="file">MLX Datei</param>
        /// <returns>Root Objekt</returns>
        public static Root Parse(string file)
        {
            Root _r = null;
            try
            {
                #region neues Interface
                
                // Invalid lines are skipped rather than failing the read. Duplicate keys within a
                // section are not allowed.
                FileIniDataParser parser = new FileIniDataParser();
                parser.Parser.Configuration.SkipInvalidLines = true;
                parser.Parser.Configuration.AllowDuplicateKeys = false;
               
                // The bytes are decoded with Encoding.Default, so umlauts in names come out right
                // only if the file matches that platform encoding.
                IniData data = parser.ReadFile(file, Encoding.Default);

                //--// Rechnung
                _r = new Root();
                var _rechnung = new Rechnung();
                _rechnung.IK_Leistungserbringer = data.GetValue(ROOT, "Leistungserbringer", "");
                _rechnung.IK_Kostentraeger = data.GetValue(ROOT, "Kostentraeger", "");
                _rechnung.Rechnungsnummer = data.GetValue(ROOT, "Rechnungsnummer", "");
                // The amount is passed "0" as its fallback, so when the key is absent the invoice
                // total becomes 0.
                _rechnung.Rechnungsbetrag = ParseAmount(data.GetValue(ROOT, "Rechnungsendbetrag", "0"));
                _rechnung.Rechnungsart = data.GetValue(ROOT, "Rechnungsart","");
                _rechnung.Verarbeitungskennzeichen = data.GetValue(ROOT, "VerarbeitungsKZ", "01");
                _rechnung.TAVersion = data.GetValue(ROOT, "TAVersion", "13");
                _rechnung.AbrechnungsCode = data.GetValue(ROOT, "Abrechnungscode", "");
                _rechnung.Rechnungsdatum = data.GetValue(ROOT, "Rechnungsdatum", "");
                _rechnung.Lokalisierungsschluessel = data.GetValue(ROOT, "Lokalisierungsschluessel", "");

                //--// Verordnungen 
                foreach (SectionData section in data.Sections)
                {
                    // Every section other than ROOT, whatever its name, becomes a prescription, so
                    // any extra section in the file produces an extra Verordnung.
                    if (section.SectionName != ROOT)
                    {
                        var section_name = section.SectionName;
                        var _Verordnung = new Verordnung();
                        _Verordnung.Belegnummer = section.SectionName;

                        string VersichertenIK = data.GetValue(section_name, "VersichertenIK", "");
                        // The section's VersichertenIK is used only if it is non-empty and passes
                        // IsValidInstitutionNo. Otherwise the prescription falls back to the
                        // invoice's Kostentraeger IK.
                        if (!string.IsNullOrEmpty(VersichertenIK) && VersichertenIK.IsValidInstitutionNo(false))
                        {
                            _Verordnung.IK_Krankenkasse = VersichertenIK;
                        }
                        else
                        {
                            _Verordnung.IK_Krankenkasse = _rechnung.IK_Kostentraeger;
                        }
                        // The provider IK is copied from the invoice header for every
                        // prescription, not read per section.
                        _Verordnung.IK_Leistungserbringer = _rechnung.IK_Leistungserbringer;
                        //Modifikation TA v5.7: Wert auf 01 gesetzt -> Rechnungen werden in der Edifact über eine separate BGM Konstruktion gesondert ausgewiesen.
                        _Verordnung.Verarbeitungskennzeichen = "01";
                        _Verordnung.Versicherten_Nachname = data.GetValue(section_name, "Name", "");
                        _Verordnung.Versicherten_Vorname = data.GetValue(section_name, "Vorname", "");
                        _Verordnung.Vers_Strasse_Nr = data.GetValue(section_name, "Strasse", "");
                        _Verordnung.Vers_PLZ = data.GetValue(section_name, "PLZ", "");
                        _Verordnung.Vers_Wohnort = data.GetValue(section_name, "Ort", "");
                        _Verordnung.Versicherten_Geburtsdatum = data.GetValue(section_name, "Geburt", "");
                        _Verordnung.Versichertennummer = data.GetValue(section_name, "Versichertennummer", "");

                        decimal FallSumme = ParseAmount(data.GetValue(section_name, "FallSumme", "0"));
                        decimal FallAnteil = ParseAmount(data.GetValue(section_name, "FallAnteil", "0"));

                        // The gross total is the case sum minus the patient share. FallSumme
                        // 120.00 and FallAnteil 10.00 give 110.00, while
                        // Gesamt_Zuzahlungsbetrag_brutto receives the 10.00 itself.
                        var _brutto = FallSumme - FallAnteil;
                        _Verordnung.Gesamtbetrag_brutto = _brutto;
                        _Verordnung.Gesamt_Eigenanteil_brutto = 0;
                        _Verordnung.Gesamt_Zuzahlungsbetrag_brutto = ParseAmount(data.GetValue(section_name, "FallAnteil", "0"));

                        foreach (KeyData key in section.Keys)
                        {
                            // Items follow the key order of the section. Any key whose name starts
                            // with Position, compared case-sensitively, is parsed as one item.
                            if (key.KeyName.StartsWith("Position"))
                            {
                                var part_key = key.KeyName;
                                var position = new Position();
                                var v = data.GetValue(section_name, part_key, "");
                                // The fields are date;number;quantity;kilometres;unit price;…;VAT,
                                // and index 5 is skipped. A value with fewer than seven parts
                                // throws IndexOutOfRangeException, which reaches the caller
                                // through the wrapping InvalidOperationException.
                                var parts = v.Split(';');
                                position.Datum_Leistungserbringung = parts[0];
                                position.Positionsnummer = parts[1];
                                position.Anzahl_Menge = ParseAmount(parts[2]);
                                position.Gefahrene_Kilometer = ParseAmount(parts[3]);
                                position.Einzelbetrag = ParseAmount(parts[4]);
                                position.Betrag_MwSt = ParseAmount(parts[6]);
                                // Zuzahlungsart is a section-level key copied into every item of
                                // the section. string.Format turns a null into an empty string.
                                position.Zuzahlungsart = string.Format("{0}", data.GetValue(section_name, "Zuzahlungsart", ""));
                                _Verordnung.Positionen.Add(position);
                            }
                        }
                        _rechnung.Verordnungen.Add(_Verordnung);
                    }
                }
                // The single invoice is added only after all sections have been processed, so a
                // failure in any section yields no Root at all.
                _r.Rechnungen.Add(_rechnung);
                #endregion
            }
            catch (Exception e)
            {
                // The original exception is kept as InnerException, so INI, format and index
                // errors stay visible behind the file name.
                throw new InvalidOperationException(string.Format("Fehler beim lesen der Interfacedatei '{0}'.", file), e);
            }

            return _r;
        }
    }
}
