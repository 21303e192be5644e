/*
 * Table view that commits check box edits as soon as their value changes, and refuses to open an
 * editor on any cell whose entity reports the property as read-only. The property name is taken
 * from the column binding path with a leading "RowData.Row." removed, or from FieldName when there
 * is no plain binding.
 */
using DevExpress.Xpf.Grid;
using sytevel.Common.Extensions;
using System;
using System.Windows;
using System.Windows.Data;

namespace sytevel.Client.Core.ui.Controls {
	public class UITableView : TableView {
		public UITableView() : base() {
			this.ShowingEditor += UITableView_ShowingEditor;
			this.CellValueChanging += UITableView_CellValueChanging;
		}

		/// <summary>
		/// Only the exact CheckEditSettings type matches; subclasses of it keep the normal commit
		/// behaviour.
		/// </summary>
		private void UITableView_CellValueChanging(object sender, CellValueChangedEventArgs e) {
			if (e.Column.EditSettings != null && e.Column.EditSettings.GetType() == typeof(DevExpress.Xpf.Editors.Settings.CheckEditSettings)) {
				(sender as TableView).CommitEditing();
			}
		}

		private void UITableView_ShowingEditor(object sender, ShowingEditorEventArgs e) {
			// Rows that are not entities are left to the default editor handling.
			if (e.Row != null && typeof(Common.Core.Xpo.IEntity).IsAssignableFrom(Grid.GetRow(e.RowHandle).GetType())) {
				Common.Core.Xpo.IEntity row = Grid.GetRow(e.RowHandle) as Common.Core.Xpo.IEntity;
				if (row != null) {
					string fieldName = string.Empty;
					// A column without a plain Binding falls back to FieldName, while a Binding
					// with an empty path leaves the name empty.
					if (e.Column.Binding != null && e.Column.Binding.IsInstanceOf(typeof(Binding))) {
						Binding binding = e.Column.Binding as Binding;
						if (binding.Path != null && !string.IsNullOrEmpty(binding.Path.Path)) {
							string path = binding.Path.Path;
							// A path such as "RowData.Row.Name" yields "Name"; a path like "Name"
							// is used as it is.
							if (path.StartsWith("RowData.Row.")) {
								fieldName = path.SubstringAfter("RowData.Row.", StringComparison.OrdinalIgnoreCase);
							}
							else {
								fieldName = path;
							}
						}
					}
					else {
						fieldName = e.Column.FieldName;
					}
					// The editor opens only when the entity reports the resolved property as
					// writable.
					e.Cancel = row.IsPropertyReadOnly(fieldName);
				}
			}
		}
	}
}
