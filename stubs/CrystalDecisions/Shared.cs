// Stand-in for CrystalDecisions.Shared (Crystal Reports runtime): the enumerations, parameter fields, page
// margins and connection infos the suite uses.
using System;

namespace CrystalDecisions.Shared
{
    public enum ExportFormatType
    {
        NoFormat = 0,
        PortableDocFormat = 5
    }

    public enum PaperOrientation
    {
        DefaultPaperOrientation = 0,
        Portrait = 1,
        Landscape = 2
    }

    /// <summary>
    /// Paper sizes by their Windows DMPAPER numbers (the code casts stored numbers to it).
    /// </summary>
    public enum PaperSize
    {
        DefaultPaperSize = 0,
        PaperLetter = 1,
        PaperA3 = 8,
        PaperA4 = 9,
        PaperA5 = 11
    }

    public enum PaperSource
    {
        Auto = 7,
        Upper = 1,
        Lower = 2,
        Manual = 4
    }

    public enum ParameterValueKind
    {
        NumberParameter = 0,
        CurrencyParameter = 1,
        BooleanParameter = 2,
        DateParameter = 3,
        StringParameter = 4,
        DateTimeParameter = 5,
        TimeParameter = 6
    }

    public enum ParameterFieldUsage2
    {
        InUse = 1,
        NotInUse = 2
    }

    /// <summary>
    /// Page margins in twips.
    /// </summary>
    public struct PageMargins
    {
        public int leftMargin;
        public int topMargin;
        public int rightMargin;
        public int bottomMargin;

        public PageMargins(int leftMargin, int topMargin, int rightMargin, int bottomMargin)
        {
            this.leftMargin = leftMargin;
            this.topMargin = topMargin;
            this.rightMargin = rightMargin;
            this.bottomMargin = bottomMargin;
        }
    }

    public class ParameterField
    {
        public string Name { get; set; }

        public string PromptText { get; set; }

        public ParameterValueKind ParameterValueType { get; set; }

        public ParameterFieldUsage2 Usage { get; set; }

        public bool Linked { get; set; }

        public bool HasCurrentValue { get; internal set; }

        public object CurrentValue { get; internal set; }
    }

    public interface IConnectionInfo
    {
        void SetLogon(string user, string password);

        void SetConnection(string server, string database, bool useIntegratedSecurity);
    }

    public class ConnectionInfo : IConnectionInfo
    {
        public string ServerName { get; set; }

        public string DatabaseName { get; set; }

        public void SetLogon(string user, string password)
        {
        }

        public void SetConnection(string server, string database, bool useIntegratedSecurity)
        {
            ServerName = server;
            DatabaseName = database;
        }
    }

    public class TableLogOnInfo
    {
        public ConnectionInfo ConnectionInfo { get; set; }
    }
}
