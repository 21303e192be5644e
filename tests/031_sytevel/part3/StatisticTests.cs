using System;
using System.Data;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Xml;
using NLog;
using NLog.Config;
using NLog.Targets;
using sytevel.Common.Core.Enumerations;
using sytevel.Components.Statistik.bl.Model;
using sytevel.Components.Statistik.bl.Model.Enumerations;
using sytevel.Components.Statistik.bl.TPBCL;
using Xunit;

namespace sytevel.Tests.TZalravia.Components
{
    public class StatisticTests
    {
        [Theory]
        [InlineData("Umsatz|{Data|c2|Sum}", typeof(decimal), DataFieldType.Data, "c2", "Sum", "fldUmsatz")]
        [InlineData("Netto-Umsatz 2", typeof(decimal), DataFieldType.Column, "", "", "fldNettoUmsatz2")]
        [InlineData("Datum", typeof(DateTime), DataFieldType.Row, "", "", "fldDatum")]
        public void Column_name_gives_the_statistic_field_its_area_format_and_expression(string columnName, Type type, DataFieldType fieldType, string format, string expression, string name)
        {
            var field = new DataField();
            field.Parse(new DataColumn(columnName, type));

            Assert.Equal(fieldType, field.FieldType);
            Assert.Equal(format, field.CellFormat);
            Assert.Equal(expression, field.Expression);
            Assert.Equal(name, field.Name);
        }

        [Theory]
        [InlineData("Umsatz|Data")]
        [InlineData("Umsatz|{Unbekannt}")]
        public void Column_name_with_a_broken_description_is_refused(string columnName)
        {
            Assert.Throws<Exception>(() => new DataField().Parse(new DataColumn(columnName, typeof(string))));
        }

        /// <summary>
        /// The script runs on the practice database through the default practice data layer and its hidden account,
        /// which cannot be had here (Statistic.RunScript stops at CurrentDatabase.GetDefaultDataLayer); the script it
        /// was about to run is logged before.
        /// </summary>
        [Fact]
        public void Statistic_script_gets_its_date_range_before_it_runs_on_the_practice_database()
        {
            var statistic = new Statistic
            {
                DatabaseType = DatabaseType.TPBCL,
                SqlCommandAsCData = new XmlDocument().CreateCDataSection("SELECT * FROM FAELLE WHERE DATUM BETWEEN '%FROMDATE%' AND '%THROUGHDATE%';"),
                FromDate = new DateTime(2024, 1, 1),
                ThroughDate = new DateTime(2024, 3, 31),
            };
            var log = new MemoryTarget { Layout = "${message}" };
            LoggingConfiguration previous = LogManager.Configuration;
            var configuration = new LoggingConfiguration();
            configuration.AddRuleForAllLevels(log);
            LogManager.Configuration = configuration;
            try
            {
                Assert.Contains("Standard-Datenschicht", Assert.ThrowsAny<Exception>(() => statistic.Refresh()).Message);
                Assert.Contains(log.Logs, line => line.EndsWith("SELECT * FROM FAELLE WHERE DATUM BETWEEN '2024-01-01' AND '2024-03-31';"));
            }
            finally
            {
                LogManager.Configuration = previous;
            }
        }

        [Fact]
        public void Saved_cube_shorter_than_the_one_before_replaces_it_whole()
        {
            string folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "tz031-" + Guid.NewGuid().ToString("N"))).FullName;
            var statistic = new Statistic { Caption = "Umsatz", StatisticFile = Path.Combine(folder, "Umsatz.xml") };

            statistic.SaveCubeStream(new MemoryStream(new byte[] { 1, 2, 3, 4, 5, 6 }));
            statistic.SaveCubeStream(new MemoryStream(new byte[] { 7, 8 }));

            Assert.Equal(new byte[] { 7, 8 }, statistic.LoadCubeStream().ToArray());
        }

        [Fact]
        public async Task Layouts_of_a_statistic_come_from_its_template_folder_and_its_user_folder()
        {
            string folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "tz031-" + Guid.NewGuid().ToString("N"))).FullName;
            string templates = Directory.CreateDirectory(Path.Combine(folder, "Vorlagen", "Umsatz")).Parent.FullName;
            string user = Directory.CreateDirectory(Path.Combine(folder, "Benutzer", "Umsatz")).Parent.FullName;
            new Layout { Caption = "Altersgruppe", File = Path.Combine(templates, "Umsatz", "Altersgruppe.xml") }.Save();
            new Layout { Caption = "Meine Sicht", File = Path.Combine(user, "Umsatz", "Meine.xml") }.Save();
            var statistic = new Statistic { Caption = "Umsatz" };

            await statistic.LoadLayoutsAsync(templates, user);

            Assert.Equal(new[] { ("Umsatz - Altersgruppe.xml", LayoutType.Template), ("Meine.xml", LayoutType.User) }, statistic.Layouts.Select(l => (l.ID, l.LayoutType)));
            Assert.ThrowsAny<Exception>(() => statistic.Layouts[0].SaveLayoutStream(new MemoryStream()));
            statistic.Layouts[1].Delete();
            Assert.Equal(new[] { "Altersgruppe" }, statistic.Layouts.Select(l => l.Caption));
            Assert.False(File.Exists(Path.Combine(user, "Umsatz", "Meine.xml")));
        }
    }
}
