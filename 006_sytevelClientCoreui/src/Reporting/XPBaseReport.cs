using DevExpress.XtraReports.UI;

namespace sytevel.Client.Core.Reporting {
    /// <summary>
    /// Base of the suite's reports. The report centre lists every non-abstract subclass found in
    /// the configured report assemblies whose name does not contain "Base".
    /// </summary>
    public abstract class XPBaseReport : XtraReport {
    }
}
