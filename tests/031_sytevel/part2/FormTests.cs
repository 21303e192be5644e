using System;
using System.IO;
using Advantage.Data.Provider;
using sytevel.Core.bl.XPO.TZalravia.HR;
using Xunit;

namespace sytevel.Tests.TZalravia.Part2
{
    /// <summary>
    /// An HR form is a data table (*.hmr) whose first row names the form class and the address
    /// salutation; classes D13 and D14 are printed through their report into a PDF beside it.
    /// The report folder is the Bin32 folder of the practice data layer, which opens only with the
    /// hidden ADS accounts, so the printing stops there (HR/Form.cs:84).
    /// </summary>
    public class FormTests : IDisposable
    {
        private readonly string folder = Path.Combine(Path.GetTempPath(), "hr-" + Guid.NewGuid().ToString("N"));

        public FormTests() => Directory.CreateDirectory(folder);

        public void Dispose() => Directory.Delete(folder, true);

        /// <summary>The form data as the legacy program leaves it: a free table in the work folder.</summary>
        internal static string WriteFormData(string folder, string classId)
        {
            string file = Path.Combine(folder, "A01.hmr");
            File.WriteAllBytes(file, new byte[0]);
            using (var connection = new AdsConnection("Data Source=" + file))
            {
                connection.Open();
                new AdsCommand("CREATE TABLE A01 (CLASSID VARCHAR(3), ADDRSALUT VARCHAR(40));", connection).ExecuteNonQuery();
                var insert = new AdsCommand("INSERT INTO A01 VALUES (:class, 'Frau');", connection);
                insert.Parameters.Add(new AdsParameter(":class", classId));
                insert.ExecuteNonQuery();
            }
            return file;
        }

        [Fact]
        public void A_form_of_a_class_without_report_is_read_but_not_printed()
        {
            var form = new Form(WriteFormData(folder, "D12"));

            Assert.False(form.Open());
            Assert.Equal("D12", form.ClassID);
            Assert.Equal("Frau", form.AddressSalutation);
            Assert.False(File.Exists(Path.Combine(folder, "A01.PDF")));
        }

        [Fact]
        public void A_form_with_a_report_asks_the_practice_data_layer_for_the_report_folder()
        {
            var form = new Form(WriteFormData(folder, "D13"));

            var stop = Assert.Throws<InvalidOperationException>(() => form.Open());

            Assert.Contains("TZalraviaDataLayer", stop.Message);
            Assert.Equal("D13", form.ClassID);
        }
    }
}
