using System;
using System.IO;
using DevExpress.Xpo;
using sytevel.Core.bl.XPO.TZalravia.DB;
using sytevel.Core.bl.XPO.TZalravia.OF;
using sytevel.Core.bl.XPO.TZalravia.Storage;
using sytevel.Tests.TZalravia.Part1;
using Xunit;

namespace sytevel.Tests.TZalravia.Part2
{
    /// <summary>
    /// Documents keep their file in a storage object. Opening one locks its record and writes the
    /// work file through the practice data layer (its lock connection and WORK folder), which opens
    /// only with the hidden ADS accounts: Open stops there (DB/DBEntity.cs:382, also before
    /// DocumentOLE unpacks a compound file).
    /// </summary>
    public class DocumentTests
    {
        [Fact]
        public void A_document_takes_a_file_into_its_storage_once()
        {
            using (var database = new PracticeDatabase())
            {
                database.Insert<Storage>("000100000601");
                database.Insert<DocumentFile>("000100000602", ("Caption", "Befund"), ("StorageObject", "000100000601"));
                string file = Path.Combine(database.Folder, "Scan.pdf");
                File.WriteAllBytes(file, new byte[] { 37, 80, 68, 70 });

                using (var unitOfWork = new UnitOfWork(database.DataLayer))
                {
                    var document = unitOfWork.GetObjectByKey<DocumentFile>("000100000602");
                    document.CreateFromFile(file);
                    unitOfWork.CommitChanges();

                    Assert.Throws<InvalidOperationException>(() => document.CreateFromFile(file));
                }

                using (var unitOfWork = new UnitOfWork(database.DataLayer))
                {
                    var document = unitOfWork.GetObjectByKey<DocumentFile>("000100000602");
                    Assert.Equal(new byte[] { 37, 80, 68, 70 }, document.StorageObject.Data);
                    Assert.Equal("Befund.pdf", document.FileName);
                }
            }
        }

        [Theory]
        [InlineData(false, ".docx")]
        [InlineData(true, ".OLE")]
        public void An_OLE_file_keeps_the_documents_extension_unless_it_is_taken_as_template(bool asTemplate, string extension)
        {
            using (var database = new PracticeDatabase())
            {
                database.Insert<Storage>("000100000611");
                database.Insert<DocumentOLE>("000100000612", ("Extension", ".docx"), ("StorageObject", "000100000611"));
                string file = Path.Combine(database.Folder, "Brief.OLE");
                File.WriteAllBytes(file, new byte[] { 1, 2, 3 });

                using (var unitOfWork = new UnitOfWork(database.DataLayer))
                {
                    var document = unitOfWork.GetObjectByKey<DocumentOLE>("000100000612");
                    if (asTemplate)
                        document.CreateFromTemplate(file);
                    else
                        document.CreateFromFile(file);

                    Assert.Equal(extension, document.Extension);
                    Assert.Equal(new byte[] { 1, 2, 3 }, document.StorageObject.Data);
                }
            }
        }

        [Theory]
        [InlineData(typeof(DocumentFile))]
        [InlineData(typeof(DocumentOLE))]
        public void A_document_without_storage_cannot_be_opened(Type documentType)
        {
            using (var database = new PracticeDatabase())
            {
                if (documentType == typeof(DocumentOLE))
                    database.Insert<DocumentOLE>("000100000621");
                else
                    database.Insert<DocumentFile>("000100000621");

                using (var unitOfWork = new UnitOfWork(database.DataLayer))
                {
                    var document = (_Document)unitOfWork.GetObjectByKey(documentType, "000100000621");
                    Assert.Throws<InvalidOperationException>(() => document.Open());
                }
            }
        }

        /// <summary>
        /// The file control shows a work file: a copy of a template, or the caller's own file. An
        /// HR form (*.hmr) is shown through its report; one of a class without a report is not.
        /// </summary>
        [Fact]
        public void Closing_removes_the_copy_of_a_template_but_keeps_a_file_opened_in_place()
        {
            string folder = Path.Combine(Path.GetTempPath(), "fc-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            try
            {
                string template = Path.Combine(folder, "Vorlage.txt");
                File.WriteAllText(template, "Vorlage");
                var fromTemplate = new FileControl();
                Assert.True(fromTemplate.CreateFromTemplate(template));
                string copy = fromTemplate.WorkFile;
                Assert.Equal("Vorlage", File.ReadAllText(copy));

                string form = FormTests.WriteFormData(folder, "D12");
                var inPlace = new FileControl();
                Assert.True(inPlace.CreateFromFile(form));

                fromTemplate.Close();
                inPlace.Close();

                Assert.False(File.Exists(copy));
                Assert.True(File.Exists(template));
                Assert.True(File.Exists(form));
            }
            finally
            {
                Directory.Delete(folder, true);
            }
        }
    }
}
