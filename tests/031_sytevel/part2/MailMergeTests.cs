using System;
using System.IO;
using sytevel.Core.bl.XPO.TZalravia.OpenDocument;
using Xunit;

namespace sytevel.Tests.TZalravia.Part2
{
    /// <summary>
    /// Mail merge into an OpenDocument text: the arguments are checked in order (template, class
    /// ID of a patient or a billing case, UOID, target folder), then the fields are read from the
    /// view of the class through the practice data layer, which opens only with the hidden ADS
    /// accounts (OpenDocument/Database/TZalraviaDatabase.cs:75): the merge stops there, before the
    /// template is read.
    /// </summary>
    public class MailMergeTests : IDisposable
    {
        private readonly string folder = Path.Combine(Path.GetTempPath(), "odt-" + Guid.NewGuid().ToString("N"));

        public MailMergeTests()
        {
            Directory.CreateDirectory(folder);
            File.WriteAllBytes(Path.Combine(folder, "Brief.odt"), new byte[0]);
        }

        public void Dispose() => Directory.Delete(folder, true);

        [Theory]
        [InlineData("Fehlt.odt", "1111", "000100000701", "", typeof(FileNotFoundException))]
        [InlineData("Brief.odt", "2222", "000100000701", "", typeof(ArgumentException))]
        [InlineData("Brief.odt", "5101", "00010000070Z", "", typeof(ArgumentException))]
        [InlineData("Brief.odt", "5101", "000100000701", "Fehlt", typeof(DirectoryNotFoundException))]
        public void Arguments_are_refused_in_order(string template, string classId, string uoid, string outFolder, Type refusal)
        {
            var controller = new OpenDocumentController();

            Exception error = Record.Exception(() => controller.DoWork(Path.Combine(folder, template), classId, uoid, Path.Combine(folder, outFolder, "Serienbrief.odt")));

            Assert.IsType(refusal, error);
        }

        [Fact]
        public void A_patient_letter_reads_its_fields_through_the_practice_data_layer()
        {
            string outFile = Path.Combine(folder, "Serienbrief.odt");

            var stop = Assert.Throws<InvalidOperationException>(() => new OpenDocumentController().DoWork(Path.Combine(folder, "Brief.odt"), "1111", "000100000701", outFile));

            Assert.Contains("TZalraviaDataLayer", stop.Message);
            Assert.False(File.Exists(outFile));
        }
    }
}
