using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using DevExpress.Xpo;
using DevExpress.Xpo.DB;
using sytevel.Common.Core.Xpo;
using sytevel.Tests.TZalravia.Part1;
using PriceListFileHelper = sytevel.Components.Preislistendienst.bl.CSVImport.Model.PriceListFileHelper;
using PriceList = sytevel.Core.bl.XPO.TZalravia.RS.PriceList;
using Group = sytevel.Core.bl.XPO.TZalravia.RS.Group;
using Item = sytevel.Core.bl.XPO.TZalravia.RS.Item;
using Rate = sytevel.Core.bl.XPO.TZalravia.RS.Rate;
using Xunit;

namespace sytevel.Tests.TZalravia.Components
{
    public class PriceListImportTests
    {
        /// <summary>
        /// The import reads its item key mapping file from the setting
        /// Service.SYREVAN.Preislistendienst.InsuranceItemKeyMapping, so it runs in a domain whose config file names one.
        /// </summary>
        private static T InDomain<T>(string mappingFile) where T : MarshalByRefObject
        {
            string configFile = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".config");
            new XDocument(new XElement("configuration", new XElement("appSettings", new XElement("add",
                new XAttribute("key", "Service.SYREVAN.Preislistendienst.InsuranceItemKeyMapping"), new XAttribute("value", mappingFile))))).Save(configFile);
            var domain = AppDomain.CreateDomain("price lists", null, new AppDomainSetup { ApplicationBase = AppDomain.CurrentDomain.BaseDirectory, ConfigurationFile = configFile });
            return (T)domain.CreateInstanceAndUnwrap(typeof(T).Assembly.FullName, typeof(T).FullName);
        }

        /// <summary>
        /// A CSV price list (header line, then one rate per line) and the item key mapping file beside it; gives the
        /// mapping file.
        /// </summary>
        private static string Files(out string csv, string priceGroups, string scopeText, string description, params string[] rates)
        {
            string folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "tz031-" + Guid.NewGuid().ToString("N"))).FullName;
            string mapping = Path.Combine(folder, "mapping.xml");
            File.WriteAllText(mapping, "<InsuranceItemKeyMappingFile><Mappings>" + string.Concat(new[] { "X0501", "X0601" }.Select(key =>
                $"<InsuranceItemKeyMapping><Itemkey>{key}</Itemkey><InsuranceItemkeys><string>{key}</string></InsuranceItemkeys></InsuranceItemKeyMapping>")) + "</Mappings></InsuranceItemKeyMappingFile>");
            csv = Path.Combine(folder, "liste.csv");
            File.WriteAllText(csv, string.Join("\r\n", new[] { $"1.0,PL7,2024-01-01,Physiotherapie,{priceGroups},\"Physiotherapie (IFK,ZVK)\",\"{scopeText}\",{description},0,CreationDate" }.Concat(rates)), Encoding.Default);
            return mapping;
        }

        /// <summary>
        /// A re-import: the practice database holds the lists of an earlier import of this file (same identity, date,
        /// scope and group) with the rates of its items; lists or rates new to the database would draw their UOIDs from
        /// the licence seat, which cannot be had here (DBEntity.GetNextUOID).
        /// </summary>
        [Fact]
        public void Csv_price_list_reprices_the_rates_of_its_list_per_item_and_interval_and_is_saved()
        {
            string mapping = Files(out string csv, "VDAK", "gültig in allen Bundesländern", "Preise",
                "X0501,X0501,40.00,Krankengymnastik Zeitintervalle: 200 (CV200),0,Prior",
                "M0601,X0601,25.50,Massage,0,Prior",
                "X0601,X0601,\"99.00\"x,Massage,0,Prior",
                "X0701,X0701,0.00,Fango,0,Prior");

            Assert.Equal(new[] { "PriceList VDEK Bundeseinheitlich [PL7] IFK-ZVK 2024-01: X0501 0.20 200, X0601 25.50 1" }, InDomain<Import>(mapping).Run(csv));
        }

        [Theory]
        [InlineData("gültig in Berlin, Bayern, Bremen, Hamburg, Niedersachsen, Rheinland-Pfalz, Saarland, Schleswig-Holstein, Nordrhein und Westfalen-Lippe", "Preise", "Bundeseinheitlich_West")]
        [InlineData("", "Preise in Hessen", "Hessen")]
        public void Scope_text_of_the_csv_gives_the_scope_of_the_list(string scopeText, string description, string scope)
        {
            string mapping = Files(out string csv, "VDAK", scopeText, description);

            Assert.Equal(scope, InDomain<Import>(mapping).Run(csv).Single().Split(' ')[2]);
        }

        [Theory]
        [InlineData("AOK;BKK", "gültig in Berlin und Atlantis", "'Atlantis'")]
        [InlineData("AOK;XYZ", "gültig in Berlin", "'XYZ'")]
        public void Csv_header_with_an_unknown_scope_or_price_group_is_refused(string priceGroups, string scopeText, string named)
        {
            string mapping = Files(out string csv, priceGroups, scopeText, "Preise", "X0501,X0501,40.00,Krankengymnastik Zeitintervalle: 200 (CV200),0,Prior");

            Assert.Contains(named, InDomain<Import>(mapping).Refusal(csv));
        }

        /// <summary>Runs in the domain with the mapping setting.</summary>
        public class Import : MarshalByRefObject
        {
            /// <summary>
            /// Imports into a practice database holding the items, the price group and the lists of an earlier import,
            /// saves, and gives each list the import touched as read back (type, group, scope, user key, rates).
            /// </summary>
            public string[] Run(string csv)
            {
                using (var database = new PracticeDatabase())
                {
                    database.Insert<Item>("000100000071", ("UserKey", "KG"), ("InsuranceItemKey", "X0501"));
                    database.Insert<Item>("000100000072", ("UserKey", "KMT"), ("InsuranceItemKey", "X0601"));
                    database.Insert<Group>("000100000073", ("UserKey", "VDEK"));
                    foreach (var (uoid, scope) in new[] { ("000100000074", "00"), ("000100000075", "24"), ("000100000076", "06") })
                        database.Insert<PriceList>(uoid, ("UserKey", "[PL7] IFK-ZVK 2024-01"), ("ValidFrom", new DateTime(2024, 1, 1)), ("ScopeKey", scope), ("Group", "000100000073"));
                    database.Insert<Rate>("000100000077", ("PriceList", "000100000074"), ("Item", "000100000071"), ("Price", 0.19m), ("Volume", 200));
                    database.Insert<Rate>("000100000078", ("PriceList", "000100000074"), ("Item", "000100000072"), ("Price", 24m), ("Volume", 1));
                    string[] uoids;
                    using (var unitOfWork = new UnitOfWork(database.DataLayer))
                    {
                        uoids = new PriceListFileHelper().ParsePriceListFile(unitOfWork, csv).Select(list => list.UOID).ToArray();
                        unitOfWork.CommitChanges();
                    }
                    using (var unitOfWork = new UnitOfWork(database.DataLayer))
                    {
                        return uoids.Select(uoid => unitOfWork.GetObjectByKey<PriceList>(uoid)).Select(list => $"{list.GetType().Name} {list.Group.UserKey} {list.ScopeKey} {list.UserKey}: " +
                            string.Join(", ", list.Rates.OrderBy(rate => rate.Item.InsuranceItemKey).Select(rate => FormattableString.Invariant($"{rate.Item.InsuranceItemKey} {rate.Price:0.00} {rate.Volume}")))).ToArray();
                    }
                }
            }

            /// <summary>Gives the messages of the refusal.</summary>
            public string Refusal(string csv)
            {
                using (var unitOfWork = new XPUnitOfWork(InMemoryConnectionHelper.GetInMemoryDataLayer(new[] { typeof(PriceList) }, AutoCreateOption.DatabaseAndSchema)))
                {
                    Exception exception = Record.Exception(() => new PriceListFileHelper().ParsePriceListFile(unitOfWork, csv));
                    string messages = string.Empty;
                    for (; exception != null; exception = exception.InnerException)
                        messages += exception.Message + "\n";
                    return messages;
                }
            }
        }
    }
}
