using DevExpress.Mvvm.UI;
using DevExpress.Xpf.Editors;

namespace sytevel.Client.Core.ui.Converters
{
    /// <summary>
    /// Class for creating DevExpress EventArgsConverter from ProcessNewValueEventArgs.
    /// </summary>
    /// <seealso cref="DevExpress.Mvvm.UI.EventArgsConverterBase{DevExpress.Xpf.Editors.ProcessNewValueEventArgs}" />
    public class ProcessNewValueEventArgsConverter : EventArgsConverterBase<ProcessNewValueEventArgs>
    {
        protected override object Convert(object sender, ProcessNewValueEventArgs e)
        {
            // Only the text typed into the editor is passed on, not the args, so the view model
            // cannot set Handled here.
            return e.DisplayText;
        }
    }
}
