/*
 * Extends the DevExpress grid so that sorting and grouping can be driven by bindable observable
 * collections, and exposes layout save and restore through ISupportLayoutSerializationProvider.
 * Assigning Sorting or Grouping subscribes to the collection's change events. Each change, or the
 * assignment itself once the grid is loaded, rebuilds SortInfo or the columns' GroupIndex values
 * from the whole list. Collections assigned before loading are applied by a one-shot Loaded
 * handler. Every field name in either list must match a column's FieldName.
 */
using DevExpress.Xpf.Editors.Helpers;
using DevExpress.Xpf.Grid;
using sytevel.Client.Core;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace sytevel.Client.Core.ui.Controls
{
    public class UIGridControl : GridControl, ISupportLayoutSerializationProvider
    {
        public static readonly DependencyProperty SortingProperty
            = DependencyProperty.Register("Sorting", typeof(ObservableCollection<SortingInfo>), typeof(UIGridControl), null);

        public static readonly DependencyProperty GroupingProperty
            = DependencyProperty.Register("Grouping", typeof(ObservableCollection<string>), typeof(UIGridControl), null);

        public UIGridControl()
        {
            // Property changes apply lists only when IsLoaded is true, so this handler covers
            // lists assigned earlier, for example from XAML.
            Loaded += OnFirstLoaded;
        }

        private void OnFirstLoaded(object sender, RoutedEventArgs e)
        {
            // Unsubscribing first makes this run only on the first load, not each time the grid is
            // reloaded into the visual tree.
            Loaded -= OnFirstLoaded;
            if (Sorting != null && Sorting.Count > 0)
                OnSortingCollectionChanged(this, null);
            if (Grouping != null && Grouping.Count > 0)
                OnGroupingCollectionChanged(this, null);
        }

        public ObservableCollection<SortingInfo> Sorting
        {
            get { return (ObservableCollection<SortingInfo>)GetValue(SortingProperty); }
            set { SetValue(SortingProperty, value); }
        }

        public ObservableCollection<string> Grouping
        {
            get { return (ObservableCollection<string>)GetValue(GroupingProperty); }
            set { SetValue(GroupingProperty, value); }
        }

        /// <summary>
        /// List changes rebuild SortInfo. A list assigned before loading is applied once the grid
        /// has loaded.
        /// </summary>
        private void OnSortingCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Nothing happens until both the grid's SortInfo and the bound list exist.
            if (SortInfo == null || Sorting == null)
            {
                return;
            }

            // The list is rebuilt in full rather than applied as a diff. For example, [Name
            // ascending, Date descending] yields exactly two GridSortInfo entries in that order.
            // If a later name fails the column check, earlier entries stay added.
            SortInfo.Clear();
            foreach (var sortInfo in Sorting)
            {
                ExceptionFactory.ThrowIf(Columns.Where(c => c.FieldName == sortInfo.FieldName).FirstOrDefault() == null,
                    "Es existiert keine Spalte mit dem Feldnamen '{0}'.", sortInfo.FieldName);
                SortInfo.Add(new GridSortInfo(sortInfo.FieldName, sortInfo.OrderBy));
            }
        }

        /// <summary>
        /// Grouping order comes from list position: ["Country", "City"] gives Country GroupIndex 0
        /// and City GroupIndex 1, after every previously grouped column has been reset to -1.
        /// </summary>
        private void OnGroupingCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (Grouping == null)
            {
                return;
            }

            // Alle Gruppierungen aufheben
            foreach (var column in Columns.Where(c => c.IsGrouped))
                column.GroupIndex = -1;

            int groupIndex = 0;
            foreach (var fieldName in Grouping)
            {
                GridColumn column = Columns.Where(c => c.FieldName == fieldName).FirstOrDefault();
                // An unknown field name stops the loop, leaving columns before it grouped and the
                // rest ungrouped.
                ExceptionFactory.ThrowIf(column == null, "Es existiert keine Spalte mit dem Feldnamen '{0}'.", fieldName);
                column.GroupIndex = groupIndex;
                ++groupIndex;
            }
        }

        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            // Properties are matched by name string, so a rename of Sorting or Grouping must be
            // mirrored here.
            if (e.Property.Name == "Sorting")
            {
                if (Sorting != null)
                {
                    Sorting.CollectionChanged += OnSortingCollectionChanged;
                    // Before loading, the columns may not exist yet, so the first application is
                    // left to OnFirstLoaded.
                    if (IsLoaded)
                        OnSortingCollectionChanged(this, null);
                }
                // The handler is removed from the old collection only when the new value is null.
                if (Sorting == null && e.OldValue != null && e.OldValue.IsInstanceOf(typeof(INotifyCollectionChanged)))
                {
                    ((INotifyCollectionChanged)e.OldValue).CollectionChanged -= OnSortingCollectionChanged;
                }
            }
            else if (e.Property.Name == "Grouping")
            {
                if (Grouping != null)
                {
                    Grouping.CollectionChanged += OnGroupingCollectionChanged;
                    if (IsLoaded)
                        OnGroupingCollectionChanged(this, null);
                }
                if(Grouping == null && e.OldValue != null && e.OldValue.IsInstanceOf(typeof(INotifyCollectionChanged)))
                {
                    ((INotifyCollectionChanged)e.OldValue).CollectionChanged -= OnGroupingCollectionChanged;
                }
            }

            // Base handling runs after the collection wiring, for every property.
            base.OnPropertyChanged(e);
        }

        /// <summary>
        /// The explicit interface members forward to the grid's own layout methods, so callers
        /// holding only the interface can persist the layout.
        /// </summary>
        void ISupportLayoutSerializationProvider.SaveLayoutToXml(string path)
        {
            SaveLayoutToXml(path);
        }

        void ISupportLayoutSerializationProvider.SaveLayoutToStream(Stream stream)
        {
            SaveLayoutToStream(stream);
        }

        void ISupportLayoutSerializationProvider.RestoreLayoutFromStream(Stream stream)
        {
            RestoreLayoutFromStream(stream);
        }

        void ISupportLayoutSerializationProvider.RestoreLayoutFromXml(string path)
        {
            RestoreLayoutFromXml(path);
        }

        /// <summary>
        /// Exposes the protected-style GetValue so providers can read any dependency property
        /// through the interface.
        /// </summary>
        object ISupportLayoutSerializationProvider.GetValue(DependencyProperty dp)
        {
            return GetValue(dp);
        }
    }
}
