using System;
using System.IO;
using System.Text;
using sytevel.Core.bl.EDI.TPMLA;
using Xunit;

namespace sytevel.Tests.CoreBl
{
    public class MlaFileTests : IDisposable
    {
        private readonly string folder = Path.Combine(Path.GetTempPath(), "mla-" + Guid.NewGuid().ToString("N"));

        public void Dispose()
        {
            if (Directory.Exists(folder))
            {
                Directory.Delete(folder, true);
            }
        }

        [Fact]
        public void MLA_folders_numbers_status_and_EDIFACT_file_are_handled()
        {
            string mla = Path.Combine(folder, "MLA"), temp = Path.Combine(folder, "TEMP");
            TPMLAInterface.PrepareMLADirectory(mla, true);
            Assert.True(Directory.Exists(Path.Combine(mla, "TP5Versand")));

            Assert.Equal(Path.Combine(temp, "00000000.MLA"), TPMLAInterface.MLAFileName(mla, temp));
            string second = TPMLAInterface.MLAFileName(mla, temp);
            Assert.Equal(Path.Combine(temp, "00000001.MLA"), second);

            string status = Path.Combine(folder, "STATUS.TXT");
            File.WriteAllText(status, "Start\r\n>>4711:12<< Kostenträger unbekannt\r\n", Encoding.GetEncoding(437));
            Assert.Equal("Kostenträger unbekannt (12) für Fall 4711", TPMLAInterface.MLAError(status).Message);

            File.WriteAllText(Path.Combine(mla, "MLACOPY", "00000001.MLA"), "[ROOT]\nDakotareferenz=EDI00001.\n");
            File.WriteAllText(Path.Combine(mla, "MLACOPY", "EDI00001"), "UNB");
            Assert.Equal("EDI00001", TPMLAInterface.FindEdifactFile(mla, new FileInfo(second)).Name);

            TPMLAInterface.ClearMLADirectory(mla);
            Assert.False(Directory.Exists(mla));
        }
    }
}
