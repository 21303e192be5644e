using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using sytevel.Common.Data.Validation;
using sytevel.Model.Data.Abstractions.Abstract;
using sytevel.Model.Data.Abstractions.Abstract.Enumerations;
using sytevel.Model.Data.Abstractions.Abstract.Extensions;
using sytevel.Model.Data.Abstractions.HMR.Enumerations;
using sytevel.Model.Data.Abstractions.Kartei;
using sytevel.Model.Data.Abstractions.Kartei.Enumerations;
using sytevel.Model.Data.Abstractions.Rechnungen;
using Xunit;

namespace sytevel.Tests.Model
{
    public class ModelRulesTests
    {
        private sealed class Leistung : ILeistung
        {
            public Guid Id { get; set; } = Guid.NewGuid();
            public string Kennung { get; set; } = "X0501";
            public string Bezeichnung { get; set; }
            public int Menge { get; set; } = 1;
            public decimal Faktor { get; set; } = 1;
            public decimal Preis { get; set; } = 119;
            public bool IsAusgerechnet { get; set; } = true;
            public decimal Bruttobetrag { get; set; } = 119;
            public decimal Steuersatz { get; set; } = 19;
            public decimal Steuerbetrag { get; set; } = 19;
            public decimal Nettobetrag { get; set; } = 100;
            public IBegegnung Begegnung { get; set; }
            public int Zeile { get; set; } = 1;
            public int Wiederholungen { get; set; }
            public decimal Zuzahlung { get; set; }
            public decimal Zuzahlungsbetrag { get; set; }
        }

        private sealed class Stammdaten : ISupportPerson, ISupportAdresse, ISupportInstitution, ISupportIBAN, ISupportRechnungszuordnung
        {
            public string Name { get; set; }
            public string Vorname { get; set; }
            public DateTime? Geburtsdatum { get; set; }
            public Geschlecht Geschlecht { get; set; }
            public string Strasse { get; set; }
            public string PLZ { get; set; }
            public string Ort { get; set; }
            public string Land { get; set; }
            public string Telefon { get; set; }
            public string Telefax { get; set; }
            public string Mobiltelefon { get; set; }
            public string TelefonGeschaeftlich { get; set; }
            public string Email { get; set; }
            public string IK { get; set; }
            public string Name1 { get; set; }
            public string Name2 { get; set; }
            public string IBAN { get; set; }
            public string BIC { get; set; }
            public string Kreditinstitut { get; set; }
            public Verordnungstyp Verordnungstyp { get; set; } = Verordnungstyp.PhysiotherapieGKV;
            public Guid? AndererRechnungsempfaengerId { get; set; }
            public string RechnungsempfaengerIK { get; set; }
            public Guid PatientId { get; set; } = Guid.NewGuid();
            public string RechnungsstellerIK { get; set; }
            public string Rechnungskreis { get; set; }
        }

        private static IEnumerable<string> Failing(IEnumerable<ValidationRule> rules) => rules.Where(r => !r.IsValid()).Select(r => r.PropertyName).ToList();

        [Fact]
        public void Leistung_with_VAT_passes_and_a_wrong_tax_fails()
        {
            var leistung = new Leistung();
            Assert.Empty(Failing(leistung.GetValidationRules()));

            leistung.Steuerbetrag = 20;
            Assert.Equal(new[] { "Nettobetrag", "Steuerbetrag" }, Failing(leistung.GetValidationRules()));
        }

        [Fact]
        public void Person_address_institution_iban_and_invoice_rules()
        {
            var daten = new Stammdaten { Name = "Muster", Email = "info@example.de", IK = "123456780", Name1 = "Praxis", IBAN = "DE89 3704 0044 0532 0130 00", RechnungsempfaengerIK = "123456780" };
            Assert.Empty(Failing(((ISupportPerson)daten).GetValidationRules().Concat(daten.GetAdresseValidationRules()).Concat(daten.GetInstitutionValidationRules(true))
                .Concat(daten.GetIBANValidationRules()).Concat(((ISupportRechnungszuordnung)daten).GetValidationRules())));

            daten = new Stammdaten { Geburtsdatum = DateTime.Today.AddDays(1), Email = "info@", IK = "123456789", IBAN = "DE88370400440532013000", AndererRechnungsempfaengerId = Guid.NewGuid(), RechnungsempfaengerIK = "1" };
            Assert.Equal(new[] { "Name", "Geburtsdatum" }, Failing(((ISupportPerson)daten).GetValidationRules()));
            Assert.Equal(new[] { "Email" }, Failing(daten.GetAdresseValidationRules()));
            Assert.Equal(new[] { "IK", "Name1" }, Failing(daten.GetInstitutionValidationRules()));
            Assert.Equal(new[] { "IBAN" }, Failing(daten.GetIBANValidationRules()));
            Assert.Equal(new[] { "RechnungsempfaengerIK" }, Failing(((ISupportRechnungszuordnung)daten).GetValidationRules()));
        }

        [Fact]
        public void Identifier_checks()
        {
            Assert.True("DE89370400440532013000".IsValidDEIBAN());
            Assert.False("DE89370400440532013001".IsValidDEIBAN());
            Assert.True("123456780".IsValidIK());
            Assert.False("123456781".IsValidIK());
            Assert.True("A123456780".IsValidVSNR());
            Assert.False("A123456781".IsValidVSNR());
            Assert.True("123456601".IsValidLANR());
            Assert.True("M54.5G".IsValidICD10());
            Assert.Equal("10000", "1".FormatVersichertenstatus());
            Assert.True("104012345".IsKrankenkassenIK());
            Assert.True("103612345".IsHeilfuersorgeIK());
        }

        [Fact]
        public void Doctor_and_site_numbers_with_extra_characters_are_invalid()
        {
            Assert.False(" 123456601".IsValidLANR());
            Assert.False("1012345678".IsValidBSNR());
        }

        [Fact]
        public void Prescription_type_and_kind_helpers()
        {
            Assert.True(Verordnungstyp.RehasportGRV.IsGRV());
            Assert.False(Verordnungstyp.RehasportGKV.IsGRV());
            Assert.Equal("13", Verordnungstyp.Muster13.GetVersionTA());
            Assert.Equal("14", Verordnungstyp.PhysiotherapieGKV.GetVersionTA());
            Assert.True(Verordnungsart.Erstverordnung.IsZulaessigTA13());
            Assert.True(Verordnungsart.Blankoverordnung.IsZulaessigTA14());
            Assert.Equal("10", Verordnungsart.AusserhalbRegelfall.ToMLAString());
            Assert.Equal("11", new[] { Leitsymptomatik.a, Leitsymptomatik.x }.ToMLAKennzeichen());

            var liste = new Collection<int> { 1 };
            liste.AddRange(new Collection<int> { 2, 3 });
            Assert.Equal(new[] { 1, 2, 3 }, liste);
        }
    }
}
