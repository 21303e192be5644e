using System;
using DevExpress.Xpo;
using sytevel.Core.bl.XPO.TZalravia.CS;
using sytevel.Core.bl.XPO.TZalravia.CS.Enumerations;
using sytevel.Core.bl.XPO.TZalravia.DI;
using sytevel.Core.bl.XPO.TZalravia.IC;
using sytevel.Core.bl.XPO.TZalravia.IC.Enumerations;
using Xunit;
using Item = sytevel.Core.bl.XPO.TZalravia.RS.Item;

namespace sytevel.Tests.TZalravia.Part1
{
    /// <summary>
    /// A therapist with a commission profile (12.5 % on one service, a fixed 3.00 on another, 10 %
    /// otherwise) and the commission lines of one cleared prescription. Making the statements
    /// (ProvisionsabrechnungsAssistent.ExecuteAsync) opens its unit of work on the practice data
    /// layer, and deleting a line builds its deletion rules per site of that data layer; it cannot
    /// be opened here.
    /// </summary>
    public class CommissionTests : IDisposable
    {
        private readonly PracticeDatabase database = new PracticeDatabase();

        public CommissionTests()
        {
            database.Insert<CommissionProfile>("000100000040", ("DefaultPercentage", 10.0));
            database.Insert<Item>("000100000041");
            database.Insert<Item>("000100000042");
            database.Insert<Item>("000100000043");
            database.Insert<CommissionRate>("000100000044", ("CommissionProfile", "000100000040"), ("Source", "000100000041"), ("Percentage", 12.5));
            database.Insert<CommissionRate>("000100000045", ("CommissionProfile", "000100000040"), ("Source", "000100000042"), ("Amount", 3m));
            database.Insert<Provider>("000100000046", ("Provisionsprofil", "000100000040"), ("Provisionsbeginn", new DateTime(2024, 1, 1)));
            database.Insert<SimpleTransitCase>("000100000047", ("ClearingDate", new DateTime(2024, 2, 1)));
            database.Insert<Salary>("000100000048");
            for (int i = 1; i <= 3; i++)
            {
                database.Insert<Einzelfallnachweis>($"00010000005{i}", ("Betrag", 238m), ("Steuer", 38m));
                database.Insert<Provisionsabrechnungsposition>($"00010000006{i}", ("Provisionsabrechnung", "000100000048"), ("Behandler", "000100000046"), ("Verordnung", "000100000047"),
                    ("Leistung", $"00010000004{i}"), ("Einzelfallnachweis", $"00010000005{i}"), ("Vorzeichenfaktor", -1),
                    ("ErstelltAm", new DateTime(2024, 2, i == 1 ? 2 : 1)), ("Datum", new DateTime(2024, 1, 31 - 10 * i)));
            }
            // Another statement with a reversed line and its reversal line.
            database.Insert<Salary>("000100000050");
            database.Insert<Provisionsabrechnungsposition>("000100000065", ("Provisionsabrechnung", "000100000050"), ("IsStorniert", true));
            database.Insert<Provisionsabrechnungsposition>("000100000066", ("Provisionsabrechnung", "000100000050"), ("UrsprungsPosition", "000100000065"),
                ("Provisionstyp", (int)Provisionstyp.Storno));
        }

        public void Dispose() => database.Dispose();

        [Fact]
        public void Commission_lines_take_the_service_rate_else_the_profile_rate_and_the_statement_sums_them()
        {
            using (var unitOfWork = new UnitOfWork(database.DataLayer))
            {
                var salary = unitOfWork.GetObjectByKey<Salary>("000100000048");
                foreach (var position in salary.Positionen)
                {
                    position.Calculate();
                }
                salary.Calculate();

                var special = unitOfWork.GetObjectByKey<Provisionsabrechnungsposition>("000100000061");
                Assert.Equal(Provisionstyp.Sondersatz, special.Provisionstyp);
                Assert.Equal(-25m, special.Betrag);
                Assert.Equal(-3m, unitOfWork.GetObjectByKey<Provisionsabrechnungsposition>("000100000062").Betrag);
                Assert.Equal(-20m, unitOfWork.GetObjectByKey<Provisionsabrechnungsposition>("000100000063").Betrag);
                Assert.Equal(-48m, salary.Total);
            }
        }

        [Fact]
        public void A_statement_steps_from_open_to_cleared_to_invoiced()
        {
            using (var unitOfWork = new UnitOfWork(database.DataLayer))
            {
                var salary = unitOfWork.GetObjectByKey<Salary>("000100000048");
                salary.Propagate(1);
                Assert.Equal(Flowstate.Cleared, salary.Flowstate);
                Assert.Equal(DateTime.Today, salary.ClearingDate);

                salary.Propagate(1);
                Assert.Equal(Flowstate.Invoiced, salary.Flowstate);
                Assert.True(salary.IsReadOnly);
            }
        }

        /// <summary>
        /// The legacy program reads a statement's lines as link references (character 255, class
        /// ID "CS1" padded to eight, UOID), in the order they were made, then by service date.
        /// </summary>
        [Fact]
        public void A_statement_hands_the_legacy_program_its_lines_in_order_of_making()
        {
            using (var unitOfWork = new UnitOfWork(database.DataLayer))
            {
                var salary = unitOfWork.GetObjectByKey<Salary>("000100000048");
                Assert.Equal("\u00ffCS1     000100000063;\u00ffCS1     000100000062;\u00ffCS1     000100000061", salary.GetProvisionsabrechnungspositionenFromTZalravia());
            }
        }

        /// <summary>
        /// A line that may be cancelled gets its reversal on an open cancellation statement; that
        /// reversal line is a new entity, which draws its UOID from the licence seat.
        /// </summary>
        [Theory]
        [InlineData("000100000065", "Eine stornierte Provisionsabrechnungsposition kann nicht erneut storniert werden.")]
        [InlineData("000100000066", "Eine Stornoposition kann nicht storniert werden.")]
        public void A_reversed_line_and_a_reversal_line_are_not_cancelled(string uoid, string message)
        {
            using (var unitOfWork = new UnitOfWork(database.DataLayer))
            {
                var position = unitOfWork.GetObjectByKey<Provisionsabrechnungsposition>(uoid);
                Assert.Equal(message, Assert.ThrowsAny<Exception>(() => position.StorniereProvisionsabrechnung()).Message);
            }
        }
    }
}
