using DevExpress.Mvvm.UI;
using DevExpress.Xpf.Grid;

namespace sytevel.Client.Core.ui.Converters
{
    /// <summary>
    /// Class for creating DevExpress EventArgsConverter from GridCellValidationEventArgs.
    /// </summary>
    /// <seealso cref="DevExpress.Mvvm.UI.EventArgsConverterBase{DevExpress.Xpf.Grid.GridCellValidationEventArgs}" />
    public class GridCellValidationEventArgsConverter : EventArgsConverterBase<GridCellValidationEventArgs>
    {
        protected override object Convert(object sender, GridCellValidationEventArgs e)
        {
            // The whole args object is passed on, so the view model can set IsValid and
            // ErrorContent on it.
            return e;
        }
    }
}
