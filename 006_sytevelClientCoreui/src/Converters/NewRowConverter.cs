/*
 * Turns a grid's new-row event into a NewRowEventArgs that carries the grid's current item as an
 * IEntity together with the active editor's value. This gives a command one object holding the new
 * row and the typed value.
 */
using DevExpress.Mvvm.UI;
using DevExpress.Xpf.Grid;
using sytevel.Client.Core.ui.Controls;
using sytevel.Common.Core.Xpo;

namespace sytevel.Client.Core.ui.Converters
{
    public class NewRowEventArgs
    {
        public NewRowEventArgs(IEntity newEntity, object editValue)
        {
            NewEntity = newEntity;
            EditValue = editValue;
        }

        public IEntity NewEntity { get; private set; }

        public object EditValue { get; private set; }
    }

    /// <summary>
    /// Class for creating DevExpress EventArgsConverter from InitNewRowEventArgs.
    /// </summary>
    /// <seealso cref="DevExpress.Mvvm.UI.EventArgsConverterBase{DevExpress.Xpf.Grid.InitNewRowEventArgs}" />
    public class InitNewRowEventArgsConverter : EventArgsConverterBase<InitNewRowEventArgs>
    {
        protected override object Convert(object sender, InitNewRowEventArgs args)
        {
            // Because the type check is exact, a view derived from UITableView falls through to
            // null, just like missing args or a missing source.
            if (args != null &&
                args.Source != null &&
                args.Source.GetType() == typeof(UITableView))
            {
                var tableView = args.Source as UITableView;
                if (tableView.ActiveEditor != null &&
                    tableView.ActiveEditor.EditValue != null)
                {
                    // CurrentItem is cast with as, so NewEntity is null when the current item is
                    // not an IEntity. EditValue is never null here because of the check above.
                    return new NewRowEventArgs(tableView.Grid.CurrentItem as IEntity, tableView.ActiveEditor.EditValue);
                }
            }
            return null;
        }
    }
}
