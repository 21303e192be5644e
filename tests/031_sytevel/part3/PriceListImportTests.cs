using System;
using System.IO;
using System.Text;
using System.Xml.Linq;
using DevExpress.Xpo.DB;
using sytevel.Common.Core.Xpo;
using PriceListFileHelper = sytevel.Components.Preislistendienst.bl.CSVImport.Model.PriceListFileHelper;
using PriceList = sytevel.Core.bl.XPO.TZalravia.RS.PriceList;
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

        [Theory]
        [InlineData("AOK;BKK", "gültig in Berlin und Atlantis", "'Atlantis'")]
        [InlineData("AOK;XYZ", "gültig in Berlin", "'XYZ'")]
        public void Csv_header_with_an_unknown_scope_or_price_group_is_refused(string priceGroups, string scopeText, string named)
        {
            string folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "tz031-" + Guid.NewGuid().ToString("N"))).FullName;
            string mapping = Path.Combine(folder, "mapping.xml");
            File.WriteAllText(mapping, "<InsuranceItemKeyMappingFile><Mappings /></InsuranceItemKeyMappingFile>");
            string csv = Path.Combine(folder, "liste.csv");
            File.WriteAllText(csv, string.Join("\r\n",
                $"1.0,PL7,2024-01-01,Physiotherapie,{priceGroups},\"Physiotherapie (IFK,ZVK)\",{scopeText},Preise,0,CreationDate",
                "X0501,X0501,40.00,Krankengymnastik Zeitintervalle: 200 (CV200),0,Prior"), Encoding.Default);

            Assert.Contains(named, InDomain<Import>(mapping).Run(csv));
        }

        /// <summary>Runs in the domain with the mapping setting; gives the messages of the refusal.</summary>
        public class Import : MarshalByRefObject
        {
            public string Run(string csv)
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
