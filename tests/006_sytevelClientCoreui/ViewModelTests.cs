using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using DevExpress.Mvvm;
using DevExpress.XtraPrinting;
using DevExpress.XtraReports.UI;
using sytevel.Client.Core.ui.Launcher;
using sytevel.Client.Core.ui.ViewModel;
using sytevel.Common.Core.CloudService.Enumerations;
using sytevel.Common.Core.Xml;
using Xunit;

namespace sytevel.Tests.ClientCoreUi
{
    public class ViewModelTests
    {
        /// <summary>The document service of the main window, reduced to its active document.</summary>
        private class DocumentManagerService : IDocumentManagerService
        {
            private class Document : IDocument
            {
                public object Id { get; set; }
                public object Content { get; set; }
                public object Title { get; set; }
                public void Show() { }
                public void Close(bool force = true) { }
            }

            public IDocument ActiveDocument { get; set; }
            public IEnumerable<IDocument> Documents => new[] { ActiveDocument };
            public event ActiveDocumentChangedEventHandler ActiveDocumentChanged;
            public IDocument CreateDocument(string documentType, object parameter, object parentViewModel) => ActiveDocument = new Document { Content = parameter };
        }

        [Fact]
        public void Ribbon_asks_the_active_document_by_command_name()
        {
            var ribbon = UIPdfViewerRibbonBarViewModel.Create();
            var documents = new DocumentManagerService();
            ((ISupportServices)ribbon).ServiceContainer.RegisterService(documents);
            var pdfViewer = UIPdfViewerViewModel.Create();

            Assert.False(ribbon.CanPreviousPage());
            documents.CreateDocument("UIPdfViewerView", pdfViewer, null);
            pdfViewer.CurrentPageNumber = 1;
            Assert.False(ribbon.CanPreviousPage());
            pdfViewer.CurrentPageNumber = 2;
            Assert.True(ribbon.CanPreviousPage());
        }

        [Fact]
        public void Pdf_viewer_shows_a_copy_of_the_report_stream()
        {
            var report = new XtraReport { DisplayName = "Tagesliste" };
            var stream = new MemoryStream();
            report.ExportToPdf(stream, new PdfExportOptions());
            var pdfViewer = UIPdfViewerViewModel.Create();

            pdfViewer.Parameter = stream;
            SpinWait.SpinUntil(() => pdfViewer.DocumentSource != null, 5000);

            var shown = Assert.IsAssignableFrom<MemoryStream>(pdfViewer.DocumentSource);
            Assert.NotSame(stream, shown);
            Assert.Equal(stream.ToArray(), shown.ToArray());
        }

        [Fact]
        public void News_open_without_a_message_when_every_message_is_marked_do_not_show_again()
        {
            string folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(folder);
            try
            {
                string messageCenterFile = Path.Combine(folder, "MessageCenter.xml");
                File.WriteAllText(Path.Combine(folder, "news.html"), "<p>Neu</p>");
                XmlHelper.XmlSerialize(new MessageCenter { Messages = new List<Message> { new Message { File = "news.html", DomainGroups = "" } } }, messageCenterFile);
                var settings = new MessageCenterSettings();
                settings.MessageSettings.Add(new MessageSettings { File = "news.html", DoNotShowAgain = true });
                settings.LoadMessages(EnvironmentType.CloudService, new List<string>(), messageCenterFile);
                var news = UINewsViewModel.Create();

                news.Parameter = settings;

                Assert.Null(news.CurrentMessage);
                Assert.False(news.CanNext());
            }
            finally
            {
                Directory.Delete(folder, true);
            }
        }
    }
}
