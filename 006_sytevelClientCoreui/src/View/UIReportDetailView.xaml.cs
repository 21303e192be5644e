using System.Windows;
using System.Windows.Controls;

namespace sytevel.Client.Core.ui.View
{
    /// <summary>
    /// Interaktionslogik für UIReportDetailView.xaml
    /// </summary>
    public partial class UIReportDetailView : UserControl
    {
        public UIReportDetailView()
        {
            InitializeComponent();
            // Subscribed after InitializeComponent, because that call creates PreviewControl.
            PreviewControl.ParametersModel.Validate += (s, e) =>
            {
                Reporting.XPBaseReport report = PreviewControl.DocumentSource as Reporting.XPBaseReport;
                var parameter = report.Parameters[e.ParameterModel.Name];
                parameter.Value = e.ParameterModel.Value;
            };
        }
    }
}
