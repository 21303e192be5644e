// Stand-in for CrystalDecisions.CrystalReports.Engine (Crystal Reports runtime, a renderer these machines lack).
// A report file holds the stand-in's report definition as XML:
//   <Report Title="" Comments="" Subject="" Keywords="" Orientation="Portrait" PaperSize="PaperA4" PaperSource="Upper"
//           LeftMargin="0" TopMargin="0" Server="" Subreports="0">
//     <Parameter Name="Von" Prompt="Von Datum" Type="DateParameter" Usage="InUse" Linked="false"/>
//     <Record Name="Muster" Betrag="12.50"/>   (records saved with the report, one attribute per field)
//   </Report>
// Export renders a PDF listing the title, the parameters with their current values and the records.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using CrystalDecisions.Shared;

namespace CrystalDecisions.CrystalReports.Engine
{
    public class ParameterFieldCurrentValueException : Exception
    {
        public ParameterFieldCurrentValueException(string message) : base(message) { }
    }

    public class SummaryInfo
    {
        public string ReportTitle { get; set; }
        public string ReportComments { get; set; }
        public string ReportSubject { get; set; }
        public string KeywordsInReport { get; set; }
    }

    public class PrintOptions
    {
        public PaperOrientation PaperOrientation { get; set; } = PaperOrientation.Portrait;
        public CrystalDecisions.Shared.PaperSize PaperSize { get; set; } = CrystalDecisions.Shared.PaperSize.PaperA4;
        public PaperSource PaperSource { get; set; } = PaperSource.Auto;
        public PageMargins PageMargins { get; private set; }

        public void ApplyPageMargins(PageMargins margins)
        {
            PageMargins = margins;
        }
    }

    public class ParameterFieldDefinition
    {
        internal ParameterFieldDefinition(ParameterField field)
        {
            Field = field;
        }

        internal ParameterField Field { get; }

        public string Name => Field.Name;

        public string PromptText => Field.PromptText;

        public ParameterFieldUsage2 ParameterFieldUsage2 => Field.Usage;

        public bool IsLinked() => Field.Linked;
    }

    public class ParameterFields : IEnumerable
    {
        private readonly List<ParameterField> fields;

        internal ParameterFields(List<ParameterField> fields)
        {
            this.fields = fields;
        }

        public ParameterField this[string name] => fields.FirstOrDefault(f => string.Equals(f.Name, name, StringComparison.OrdinalIgnoreCase));

        public int Count => fields.Count;

        public IEnumerator GetEnumerator() => fields.GetEnumerator();
    }

    public class DataDefinition
    {
        internal DataDefinition(IEnumerable<ParameterField> fields)
        {
            ParameterFields = fields.Select(f => new ParameterFieldDefinition(f)).ToList();
        }

        public List<ParameterFieldDefinition> ParameterFields { get; }
    }

    public class Table
    {
        public TableLogOnInfo LogOnInfo { get; internal set; }
    }

    public class Database
    {
        public List<Table> Tables { get; } = new List<Table>();
    }

    public class Subreports
    {
        public int Count { get; internal set; }
    }

    public class ReportDocument : IDisposable
    {
        private readonly List<ParameterField> parameters = new List<ParameterField>();
        private readonly List<List<KeyValuePair<string, string>>> records = new List<List<KeyValuePair<string, string>>>();
        private readonly ConnectionInfo connection = new ConnectionInfo();

        public SummaryInfo SummaryInfo { get; } = new SummaryInfo();
        public PrintOptions PrintOptions { get; } = new PrintOptions();
        public DataDefinition DataDefinition { get; private set; }
        public ParameterFields ParameterFields { get; }
        public Database Database { get; } = new Database();
        public List<IConnectionInfo> DataSourceConnections { get; } = new List<IConnectionInfo>();
        public Subreports Subreports { get; } = new Subreports();
        public bool IsLoaded { get; private set; }

        public ReportDocument()
        {
            ParameterFields = new ParameterFields(parameters);
            DataDefinition = new DataDefinition(parameters);
        }

        public bool HasRecords => records.Count > 0;

        public void Load(string fileName)
        {
            XElement report = XDocument.Load(fileName).Root;
            SummaryInfo.ReportTitle = (string)report.Attribute("Title") ?? "";
            SummaryInfo.ReportComments = (string)report.Attribute("Comments") ?? "";
            SummaryInfo.ReportSubject = (string)report.Attribute("Subject") ?? "";
            SummaryInfo.KeywordsInReport = (string)report.Attribute("Keywords") ?? "";
            PrintOptions.PaperOrientation = Parse(report, "Orientation", PaperOrientation.Portrait);
            PrintOptions.PaperSize = Parse(report, "PaperSize", CrystalDecisions.Shared.PaperSize.PaperA4);
            PrintOptions.PaperSource = Parse(report, "PaperSource", PaperSource.Auto);
            PrintOptions.ApplyPageMargins(new PageMargins((int?)report.Attribute("LeftMargin") ?? 0, (int?)report.Attribute("TopMargin") ?? 0, 0, 0));
            Subreports.Count = (int?)report.Attribute("Subreports") ?? 0;
            connection.ServerName = (string)report.Attribute("Server") ?? "";

            parameters.Clear();
            foreach (XElement p in report.Elements("Parameter"))
            {
                parameters.Add(new ParameterField
                {
                    Name = (string)p.Attribute("Name"),
                    PromptText = (string)p.Attribute("Prompt") ?? "",
                    ParameterValueType = Parse(p, "Type", ParameterValueKind.StringParameter),
                    Usage = Parse(p, "Usage", ParameterFieldUsage2.InUse),
                    Linked = (bool?)p.Attribute("Linked") ?? false
                });
            }
            DataDefinition = new DataDefinition(parameters);

            records.Clear();
            foreach (XElement r in report.Elements("Record"))
                records.Add(r.Attributes().Select(a => new KeyValuePair<string, string>(a.Name.LocalName, a.Value)).ToList());

            Database.Tables.Clear();
            Database.Tables.Add(new Table { LogOnInfo = new TableLogOnInfo { ConnectionInfo = connection } });
            DataSourceConnections.Clear();
            DataSourceConnections.Add(connection);
            IsLoaded = true;
        }

        public void SetParameterValue(string name, object value)
        {
            ParameterField field = ParameterFields[name];
            if (field == null)
                throw new ArgumentException($"Invalid parameter field name '{name}'.", nameof(name));

            field.CurrentValue = value;
            field.HasCurrentValue = true;
        }

        public void ExportToDisk(ExportFormatType formatType, string fileName)
        {
            File.WriteAllBytes(fileName, Render(formatType));
        }

        public Stream ExportToStream(ExportFormatType formatType)
        {
            return new MemoryStream(Render(formatType));
        }

        /// <summary>
        /// No printer here: the print job is written as PDF into the temporary folder
        /// ("&lt;title&gt;.print.pdf"), once per call.
        /// </summary>
        public void PrintToPrinter(int nCopies, bool collated, int startPageN, int endPageN)
        {
            string name = string.Concat((SummaryInfo.ReportTitle ?? "report").Split(Path.GetInvalidFileNameChars()));
            File.WriteAllBytes(Path.Combine(Path.GetTempPath(), name + ".print.pdf"), Render(ExportFormatType.PortableDocFormat));
        }

        public void Close()
        {
            IsLoaded = false;
        }

        public void Dispose()
        {
            Close();
        }

        private byte[] Render(ExportFormatType formatType)
        {
            if (formatType != ExportFormatType.PortableDocFormat)
                throw new NotSupportedException($"Export format '{formatType}' is not supported.");

            ParameterField missing = parameters.FirstOrDefault(p => !p.Linked && p.Usage != ParameterFieldUsage2.NotInUse && !p.HasCurrentValue);
            if (missing != null)
                throw new ParameterFieldCurrentValueException($"Missing parameter values: {missing.Name}");

            var lines = new List<string> { SummaryInfo.ReportTitle, "" };
            if (!string.IsNullOrEmpty(connection.DatabaseName))
                lines.Add("Database: " + connection.DatabaseName);
            lines.Add("Parameters:");
            lines.AddRange(parameters.Select(p => $"  {p.Name} = {p.CurrentValue}"));
            lines.Add("Records: " + records.Count);
            lines.AddRange(records.Select(r => "  " + string.Join("; ", r.Select(f => f.Key + "=" + f.Value))));

            return PdfText.Write(lines, PrintOptions.PaperOrientation == PaperOrientation.Landscape);
        }

        private static T Parse<T>(XElement element, string attribute, T defaultValue) where T : struct
        {
            string text = (string)element.Attribute(attribute);
            return text != null && Enum.TryParse(text, true, out T value) ? value : defaultValue;
        }
    }
}
