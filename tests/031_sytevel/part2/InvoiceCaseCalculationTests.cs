using System;
using System.Globalization;
using DevExpress.Xpo;
using sytevel.Core.bl.XPO.TZalravia.DI;
using sytevel.Core.bl.XPO.TZalravia.IC;
using sytevel.Core.bl.XPO.TZalravia.IC.Enumerations;
using sytevel.Core.bl.XPO.TZalravia.RS;
using sytevel.Tests.TZalravia.Part1;
using Xunit;

namespace sytevel.Tests.TZalravia.Part2
{
    /// <summary>
    /// Case totals: transit items with a positive sign are expenses, with a negative sign payments;
    /// the case amount and tax are the sums of its service templates.
    /// </summary>
    public class InvoiceCaseCalculationTests
    {
        [Fact]
        public void Calculate_sums_the_transit_items_of_the_case()
        {
            using (var database = new PracticeDatabase())
            {
                database.Insert<SimpleTransitCase>("000100000201", ("Total", 99m), ("Tax", 9m));
                database.Insert<TransitItem>("000100000211", ("InvoiceCase", "000100000201"), ("CalculationMode", (int)TransitItemCalculationMode.Auslagen),
                    ("Total", 30m), ("SigningFactor", 1));
                database.Insert<TransitItem>("000100000212", ("InvoiceCase", "000100000201"), ("CalculationMode", (int)TransitItemCalculationMode.Reisekosten),
                    ("Total", 12.5m), ("SigningFactor", 1));
                database.Insert<TransitItem>("000100000213", ("InvoiceCase", "000100000201"), ("CalculationMode", (int)TransitItemCalculationMode.Uebertrag),
                    ("Total", 20m), ("SigningFactor", -1));

                using (var unitOfWork = new UnitOfWork(database.DataLayer))
                {
                    var transitCase = unitOfWork.GetObjectByKey<SimpleTransitCase>("000100000201");

                    transitCase.Calculate(false);

                    Assert.Equal(42.5m, transitCase.Expenses);
                    Assert.Equal(20m, transitCase.Payments);
                    Assert.Equal(0m, transitCase.Total);
                    Assert.Equal(0m, transitCase.Tax);
                }
            }
        }

        /// <summary>
        /// A service template of a private case: tax is taken out of each unit and rounded there,
        /// then multiplied (10.00 at 19 % gives 1.60 a unit, 4.80 for three, not 4.79). With
        /// treatment records the template sums them, pricing units not yet recorded like the
        /// latest record.
        /// </summary>
        [Theory]
        [InlineData(false, "30.00", "4.80")]
        [InlineData(true, "36.00", "5.76")]
        public void Service_template_amount_and_tax(bool withRecord, string amount, string tax)
        {
            using (var database = new PracticeDatabase())
            {
                database.Insert<SimpleTransitCase>("000100000201", ("CreationDate", new DateTime(2024, 3, 1)));
                database.Insert<Leistungsvorlage>("000100000221", ("Verordnung", "000100000201"), ("Menge", 3d), ("Einheiten", 1d), ("Faktor", 1d),
                    ("Einzelpreis", 10m), ("Steuersatz", 19d), ("IsEinzelpreisGeaendert", true));
                if (withRecord)
                {
                    database.Insert<Einzelfallnachweis>("000100000222", ("Verordnung", "000100000201"), ("Leistungsvorlage", "000100000221"),
                        ("Datum", new DateTime(2024, 3, 5)), ("Betrag", 12m), ("Steuer", 1.92m));
                }

                using (var unitOfWork = new UnitOfWork(database.DataLayer))
                {
                    var template = unitOfWork.GetObjectByKey<Leistungsvorlage>("000100000221");

                    template.Calculate(true, "Menge");

                    Assert.Equal(decimal.Parse(amount, CultureInfo.InvariantCulture), template.Betrag);
                    Assert.Equal(decimal.Parse(tax, CultureInfo.InvariantCulture), template.Steuer);
                }
            }
        }

        /// <summary>
        /// A treatment record of a case without price group, whose unit price was not changed by
        /// hand, has no price list to price it from.
        /// </summary>
        [Fact]
        public void Treatment_record_without_price_group_is_refused()
        {
            using (var database = new PracticeDatabase())
            {
                database.Insert<SimpleTransitCase>("000100000201", ("CreationDate", new DateTime(2024, 3, 1)));
                database.Insert<Leistungsvorlage>("000100000221", ("Verordnung", "000100000201"), ("Menge", 3d));
                database.Insert<Einzelfallnachweis>("000100000222", ("Verordnung", "000100000201"), ("Leistungsvorlage", "000100000221"), ("Datum", new DateTime(2024, 3, 5)));

                using (var unitOfWork = new UnitOfWork(database.DataLayer))
                {
                    var record = unitOfWork.GetObjectByKey<Einzelfallnachweis>("000100000222");

                    Assert.StartsWith("Ohne Preisgruppe", Assert.Throws<InvalidOperationException>(() => record.Calculate()).Message);
                }
            }
        }

        /// <summary>
        /// Choosing the service of a template takes price and units from the price list's rate; a
        /// rate without a volume gives one unit.
        /// </summary>
        [Fact]
        public void Service_chosen_from_a_rate_without_volume_gives_one_unit()
        {
            using (var database = new PracticeDatabase())
            {
                database.Insert<Company>("000100000231", ("UserKey", "B1"));
                database.Insert<SimpleTransitCase>("000100000201", ("Company", "000100000231"), ("CreationDate", new DateTime(2024, 3, 1)));
                database.Insert<PriceList>("000100000232", ("Currency", "EUR"), ("TaxRate", 19d));
                database.Insert<Item>("000100000233", ("UserKey", "KG"));
                database.Insert<Rate>("000100000234", ("PriceList", "000100000232"), ("Item", "000100000233"), ("Price", 24m), ("InsuranceItemKey", "20501"));
                database.Insert<Leistungsvorlage>("000100000221", ("Verordnung", "000100000201"), ("Preisliste", "000100000232"), ("Menge", 3d), ("Faktor", 1d));

                using (var unitOfWork = new UnitOfWork(database.DataLayer))
                {
                    var template = unitOfWork.GetObjectByKey<Leistungsvorlage>("000100000221");

                    template.Leistung = unitOfWork.GetObjectByKey<Item>("000100000233");

                    Assert.Equal(24m, template.Einzelpreis);
                    Assert.Equal(1d, template.Einheiten);
                }
            }
        }
    }
}
