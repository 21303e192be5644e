/*
 * Reads a metadata result whose first result set holds one row per column, with the column name in
 * Values[0] and a type name in Values[2]. Each method maps names to the row's index, to the type,
 * or to both packed in a DBColumnInfo.
 */
using System;
using System.Collections.Generic;
using DevExpress.Xpo.DB;
using sytevel.Common.Core.Xpo.DB;

namespace sytevel.Service.Core.Xpo.Extensions {
	public static class SelectedDataExtensions {
		public static Dictionary<string, int> GetColumnNames(this SelectedData selectedDataWithMetaData) {
			Dictionary<string, int> columnNames = new Dictionary<string, int>();

			// The row index becomes the column's ordinal; a repeated name makes Add throw.
			for (int i = 0; i < selectedDataWithMetaData.ResultSet[0].Rows.Length; i++) {
				string name = (string)selectedDataWithMetaData.ResultSet[0].Rows[i].Values[0];
				columnNames.Add(name, i);
			}

			return columnNames;
		}

		public static Dictionary<string, Type> GetColumnTypes(this SelectedData selectedDataWithMetaData) {
			Dictionary<string, Type> columnTypes = new Dictionary<string, Type>();

			for (int i = 0; i < selectedDataWithMetaData.ResultSet[0].Rows.Length; i++) {
				string name = (string)selectedDataWithMetaData.ResultSet[0].Rows[i].Values[0];
				// The stored type name is prefixed with "System.", so "Int32" resolves to
				// System.Int32; a name not found there gives a null Type.
				Type type = Type.GetType(string.Format("System.{0}", selectedDataWithMetaData.ResultSet[0].Rows[i].Values[2]));
				columnTypes.Add(name, type);
			}

			return columnTypes;
		}

		public static Dictionary<string, DBColumnInfo> GetColumnInfos(this SelectedData selectedDataWithMetaData) {
			Dictionary<string, DBColumnInfo> columnInfos = new Dictionary<string, DBColumnInfo>();

			for (int i = 0; i < selectedDataWithMetaData.ResultSet[0].Rows.Length; i++) {
				string name = (string)selectedDataWithMetaData.ResultSet[0].Rows[i].Values[0];
				Type type = Type.GetType(string.Format("System.{0}", selectedDataWithMetaData.ResultSet[0].Rows[i].Values[2]));
				// Bundles the same name, row index and resolved type that the two methods above
				// return separately.
				DBColumnInfo info = new DBColumnInfo(name, i, type);
				columnInfos.Add(name, info);
			}

			return columnInfos;
		}
	}
}
