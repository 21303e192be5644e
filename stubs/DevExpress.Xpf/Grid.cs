// Plain stand-in for DevExpress.Xpf.Grid (DevExpress WPF grid): grid control with columns, sort
// info and a column layout saved to / restored from XML, the table view and its events, and the
// lookup editor with its popup grid, with the members the WPF parts call.
using System;
using System.Collections;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Xml.Linq;
using DevExpress.Xpf.Editors;
using DevExpress.Xpf.Editors.Helpers;
using DevExpress.Xpf.Editors.Internal;
using DevExpress.Xpf.Editors.Settings;
using DevExpress.XtraEditors.DXErrorProvider;

namespace DevExpress.Xpf.Grid
{
    public class ColumnBase : FrameworkContentElement
    {
        public string FieldName { get; set; }
        public BaseEditSettings EditSettings { get; set; }
        public BindingBase Binding { get; set; }
        public double Width { get; set; } = double.NaN;
        public bool Visible { get; set; } = true;
    }

    public class GridColumn : ColumnBase
    {
        public int GroupIndex { get; set; } = -1;
        public bool IsGrouped => GroupIndex >= 0;
    }

    public class GridColumnCollection : ObservableCollection<GridColumn>
    {
    }

    public class GridSortInfo
    {
        public GridSortInfo(string fieldName, ListSortDirection sortOrder)
        {
            FieldName = fieldName;
            SortOrder = sortOrder;
        }

        public string FieldName { get; private set; }
        public ListSortDirection SortOrder { get; private set; }
    }

    public class GridSortInfoCollection : ObservableCollection<GridSortInfo>
    {
    }

    /// <summary>Rows come from ItemsSource; a row handle is the row's index.</summary>
    public class DataControlBase : Control
    {
        public static readonly DependencyProperty ItemsSourceProperty = DependencyProperty.Register(nameof(ItemsSource), typeof(object), typeof(DataControlBase));
        public static readonly DependencyProperty CurrentItemProperty = DependencyProperty.Register(nameof(CurrentItem), typeof(object), typeof(DataControlBase),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        public object ItemsSource { get => GetValue(ItemsSourceProperty); set => SetValue(ItemsSourceProperty, value); }
        public object CurrentItem { get => GetValue(CurrentItemProperty); set => SetValue(CurrentItemProperty, value); }
        public GridColumnCollection Columns { get; } = new GridColumnCollection();

        public object GetRow(int rowHandle)
        {
            var rows = (ItemsSource as IEnumerable)?.Cast<object>().ToList();
            return rows != null && rowHandle >= 0 && rowHandle < rows.Count ? rows[rowHandle] : null;
        }

        public void BeginDataUpdate()
        {
        }

        public void EndDataUpdate()
        {
        }

        public void SaveLayoutToXml(string path)
        {
            CreateLayout().Save(path);
        }

        public void SaveLayoutToStream(Stream stream)
        {
            CreateLayout().Save(stream);
        }

        public void RestoreLayoutFromXml(string path)
        {
            ApplyLayout(XElement.Load(path));
        }

        public void RestoreLayoutFromStream(Stream stream)
        {
            ApplyLayout(XElement.Load(stream));
        }

        protected virtual XElement CreateLayout()
        {
            return new XElement("Layout", Columns.Select((column, index) => new XElement("Column",
                new XAttribute("FieldName", column.FieldName ?? string.Empty),
                new XAttribute("Width", column.Width),
                new XAttribute("Visible", column.Visible),
                new XAttribute("VisibleIndex", index),
                new XAttribute("GroupIndex", column.GroupIndex))));
        }

        protected virtual void ApplyLayout(XElement layout)
        {
            foreach (var element in layout.Elements("Column"))
            {
                var column = Columns.FirstOrDefault(c => c.FieldName == (string)element.Attribute("FieldName"));
                if (column == null) continue;
                column.Width = (double)element.Attribute("Width");
                column.Visible = (bool)element.Attribute("Visible");
                column.GroupIndex = (int)element.Attribute("GroupIndex");
                int index = Math.Min((int)element.Attribute("VisibleIndex"), Columns.Count - 1);
                Columns.Move(Columns.IndexOf(column), index);
            }
        }
    }

    public class GridControl : DataControlBase
    {
        private TableView view;

        public GridSortInfoCollection SortInfo { get; } = new GridSortInfoCollection();

        public TableView View
        {
            get { return view; }
            set { view = value; if (view != null) view.Grid = this; }
        }

        protected override XElement CreateLayout()
        {
            var layout = base.CreateLayout();
            layout.Add(SortInfo.Select(info => new XElement("Sort", new XAttribute("FieldName", info.FieldName), new XAttribute("SortOrder", info.SortOrder))));
            return layout;
        }

        protected override void ApplyLayout(XElement layout)
        {
            base.ApplyLayout(layout);
            if (!layout.Elements("Sort").Any()) return;
            SortInfo.Clear();
            foreach (var element in layout.Elements("Sort"))
            {
                SortInfo.Add(new GridSortInfo((string)element.Attribute("FieldName"),
                    (ListSortDirection)Enum.Parse(typeof(ListSortDirection), (string)element.Attribute("SortOrder"))));
            }
        }
    }

    public class ShowingEditorEventArgs : RoutedEventArgs
    {
        public ShowingEditorEventArgs(int rowHandle, object row, GridColumn column)
        {
            RowHandle = rowHandle;
            Row = row;
            Column = column;
        }

        public int RowHandle { get; private set; }
        public object Row { get; private set; }
        public GridColumn Column { get; private set; }
        public bool Cancel { get; set; }
    }

    public delegate void ShowingEditorEventHandler(object sender, ShowingEditorEventArgs e);

    public class CellValueChangedEventArgs : RoutedEventArgs
    {
        public CellValueChangedEventArgs(int rowHandle, GridColumn column, object value)
        {
            RowHandle = rowHandle;
            Column = column;
            Value = value;
        }

        public int RowHandle { get; private set; }
        public GridColumn Column { get; private set; }
        public object Value { get; private set; }
    }

    public delegate void CellValueChangedEventHandler(object sender, CellValueChangedEventArgs e);

    public class InitNewRowEventArgs : RoutedEventArgs
    {
        public InitNewRowEventArgs(RoutedEvent routedEvent, object source, int rowHandle) : base(routedEvent, source)
        {
            RowHandle = rowHandle;
        }

        public int RowHandle { get; private set; }
    }

    public class GridCellValidationEventArgs : RoutedEventArgs
    {
        public GridCellValidationEventArgs(object value, int rowHandle, GridColumn column)
        {
            Value = value;
            RowHandle = rowHandle;
            Column = column;
        }

        public object Value { get; private set; }
        public int RowHandle { get; private set; }
        public GridColumn Column { get; private set; }
    }

    public class GridCellValidationError : DevExpress.Xpf.Editors.Validation.ValidationError
    {
        public GridCellValidationError(object errorContent, Exception exception, ErrorType errorType, int rowHandle, GridColumn column)
            : base(errorContent, exception, errorType)
        {
            RowHandle = rowHandle;
            Column = column;
        }

        public int RowHandle { get; private set; }
        public GridColumn Column { get; private set; }
    }

    public class TableView : FrameworkContentElement
    {
        public event ShowingEditorEventHandler ShowingEditor;
        public event CellValueChangedEventHandler CellValueChanging;

        public GridControl Grid { get; internal set; }
        public BaseEdit ActiveEditor { get; private set; }

        public void CommitEditing()
        {
        }
    }
}

namespace DevExpress.Xpf.Grid.LookUp
{
    /// <summary>Lookup editor whose popup shows the items in a grid.</summary>
    public class LookUpEdit : LookUpEditBase
    {
        private GridControl grid;

        public GridControl GetGridControl()
        {
            if (grid == null)
            {
                grid = new GridControl();
                grid.SetBinding(DataControlBase.ItemsSourceProperty, new Binding(nameof(ItemsSource)) { Source = this });
            }

            return grid;
        }
    }

    public class LookUpEditSettings : LookUpEditSettingsBase
    {
        protected override IBaseEdit CreateEditorInstance() => new LookUpEdit();
    }

    /// <summary>Where the search popup puts its find and clear buttons and when a row counts as chosen.</summary>
    public class SearchLookUpEditStyleSettings
    {
        protected virtual EditorPlacement GetFindButtonPlacement(LookUpEditBase editor)
        {
            return EditorPlacement.EditBox;
        }

        protected virtual EditorPlacement GetNullValueButtonPlacement(LookUpEditBase editor)
        {
            return EditorPlacement.EditBox;
        }

        protected virtual DevExpress.Xpf.Editors.Popups.SelectionEventMode GetSelectionEventMode(ISelectorEdit edit)
        {
            return DevExpress.Xpf.Editors.Popups.SelectionEventMode.MouseDown;
        }
    }
}
