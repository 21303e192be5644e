/*
 * Extension methods that inspect an Advantage database through an IAdsDataLayer. They compare its
 * data dictionary version, list tables, views and columns from the SYSTEM.TABLES, SYSTEM.VIEWS and
 * SYSTEM.COLUMNS catalogs, and read column names and types from a query or a data reader. Each
 * catalog method opens its own UnitOfWork on the data layer, runs one query with metadata, copies
 * the wanted values into a list or dictionary, and disposes the unit before returning, so callers
 * need no open session. HasTable, HasView and HasColumn build on the list methods and query the
 * catalog afresh on every call. GetAdsConnectionProvider digs the ADS connection provider out of
 * the layer's data store.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using Advantage.Data.Provider;
using DevExpress.Xpo;
using DevExpress.Xpo.DB;
using NLog;
using sytevel.Common.Core.Xpo.DB;
using sytevel.Service.Core.Xpo.Extensions;

namespace sytevel.Service.Core.Xpo.Ads
{
    public static class AdsDataLayerExtensions
    {
        private static readonly Logger logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Compares the layer's data dictionary version with the given major.minor pair. The major
        /// decides first, and the minor counts only when the majors are equal. The layer's version
        /// is the left side, so LessThan means the layer is older. A null layer throws
        /// ArgumentNullException.
        /// </summary>
        public static bool CompareDDVersion(this IAdsDataLayer datalayer, int ddVersionMajor, int ddVersionMinor, CompareType compareType)
        {
            bool result = false;

            if (datalayer == null)
            {
                throw new ArgumentNullException("datalayer");
            }

            // A compareType value that no case handles leaves result false.
            switch (compareType)
            {
                case CompareType.Equal:
                    if (datalayer.DDVersionMajor == ddVersionMajor && datalayer.DDVersionMinor == ddVersionMinor)
                    {
                        result = true;
                    }

                    break;

                case CompareType.NotEqual:
                    if (datalayer.DDVersionMajor != ddVersionMajor || datalayer.DDVersionMinor != ddVersionMinor)
                    {
                        result = true;
                    }

                    break;

                // Example: a layer at 10.2 against 10.5 gives true, because the majors match and 2
                // < 5. A layer at 11.0 against 10.5 gives false, because major 11 decides before
                // the minor is looked at.
                case CompareType.LessThan:
                    if ((datalayer.DDVersionMajor < ddVersionMajor) ||
                       (datalayer.DDVersionMajor == ddVersionMajor && datalayer.DDVersionMinor < ddVersionMinor))
                    {
                        result = true;
                    }

                    break;

                case CompareType.LessOrEqual:
                    if ((datalayer.DDVersionMajor < ddVersionMajor) ||
                       (datalayer.DDVersionMajor == ddVersionMajor && datalayer.DDVersionMinor <= ddVersionMinor))
                    {
                        result = true;
                    }

                    break;

                case CompareType.GreaterThan:
                    if ((datalayer.DDVersionMajor > ddVersionMajor) ||
                       (datalayer.DDVersionMajor == ddVersionMajor && datalayer.DDVersionMinor > ddVersionMinor))
                    {
                        result = true;
                    }

                    break;

                case CompareType.GreaterOrEqual:
                    if ((datalayer.DDVersionMajor > ddVersionMajor) ||
                       (datalayer.DDVersionMajor == ddVersionMajor && datalayer.DDVersionMinor >= ddVersionMinor))
                    {
                        result = true;
                    }

                    break;
            }

            // Logs both versions as major.minor text, with the comparison type and its outcome, at
            // Trace level; the layer's version properties are read once more for the message.
            logger.Trace("compare datalayer Version '{0}' to '{1}', compareType: '{2}', result: '{3}'",
                string.Format("{0}.{1}", datalayer.DDVersionMajor, datalayer.DDVersionMinor),
                string.Format("{0}.{1}", ddVersionMajor, ddVersionMinor),
                compareType,
                result);

            return result;
        }

        /// <summary>
        /// True when at least one name from GetTableNames equals tableName under comparisonType;
        /// GetTableNames runs here without a primary key filter, so every table is considered.
        /// </summary>
        public static bool HasTable(this IAdsDataLayer datalayer, string tableName, StringComparison comparisonType)
        {
            bool result = false;

            if (GetTableNames(datalayer).Where(table => table.Equals(tableName, comparisonType)).Count() > 0)
            {
                result = true;
            }

            return result;
        }

        /// <summary>
        /// Same test as HasTable against the view list; for example, OrdinalIgnoreCase makes
        /// "orders" match a view named "ORDERS".
        /// </summary>
        public static bool HasView(this IAdsDataLayer datalayer, string viewName, StringComparison comparisonType)
        {
            bool result = false;

            if (GetViewNames(datalayer).Where(view => view.Equals(viewName, comparisonType)).Count() > 0)
            {
                result = true;
            }

            return result;
        }

        /// <summary>
        /// Looks for columnName among the columns that SYSTEM.COLUMNS lists with tableName as their
        /// parent; a table with no catalog rows gives an empty list and so false.
        /// </summary>
        public static bool HasColumn(this IAdsDataLayer datalayer, string tableName, string columnName, StringComparison comparisonType)
        {
            bool result = false;

            if (GetColumnNames(datalayer, tableName).Where(column => column.Equals(columnName, comparisonType)).Count() > 0)
            {
                result = true;
            }

            return result;
        }

        /// <summary>
        /// Returns view names in the order the query sorts them by NAME.
        /// </summary>
        public static List<string> GetViewNames(this IAdsDataLayer datalayer)
        {
            List<string> tableNames = new List<string>();
            using (UnitOfWork unitOfWork = new UnitOfWork(datalayer))
            {
                string viewInfo = string.Format("SELECT * FROM SYSTEM.VIEWS ORDER BY NAME;");
                // ExecuteQueryWithMetadata returns column metadata in ResultSet[0] and the data
                // rows in ResultSet[1], which is why the loop reads index 1.
                SelectedData selectedViewsData = unitOfWork.ExecuteQueryWithMetadata(viewInfo);

                // Maps each result column name to its position in a row's Values, so the Name
                // column is found by name rather than by a fixed index.
                var columnNamesViews = selectedViewsData.GetColumnNames();
                foreach (SelectStatementResultRow viewRow in selectedViewsData.ResultSet[1].Rows)
                {
                    string view = viewRow.Values[columnNamesViews["Name"]].ToString();
                    tableNames.Add(view);
                }
            }

            return tableNames;
        }

        /// <summary>
        /// Lists table names sorted by NAME; with a non-empty primaryKeyFilter, only tables whose
        /// Table_Primary_Key equals it are returned.
        /// </summary>
        public static List<string> GetTableNames(this IAdsDataLayer datalayer, string primaryKeyFilter = "")
        {
            List<string> tableNames = new List<string>();
            using (UnitOfWork unitOfWork = new UnitOfWork(datalayer))
            {
                SelectedData selectedTablesData = null;

                string tableInfo = string.Format("SELECT * FROM SYSTEM.TABLES ORDER BY NAME;");
                // Null and empty filters both take the unfiltered query; a filter is bound as the
                // :FILTER parameter rather than pasted into the SQL text.
                if (!string.IsNullOrEmpty(primaryKeyFilter))
                {
                    tableInfo = string.Format("SELECT * FROM SYSTEM.TABLES WHERE Table_Primary_Key = :FILTER ORDER BY NAME;");
                    selectedTablesData = unitOfWork.ExecuteQueryWithMetadata(tableInfo, new string[] { ":FILTER" }, new object[] { primaryKeyFilter });
                }
                else
                {
                    selectedTablesData = unitOfWork.ExecuteQueryWithMetadata(tableInfo);
                }

                var columnNamesTables = selectedTablesData.GetColumnNames();
                foreach (SelectStatementResultRow tableRow in selectedTablesData.ResultSet[1].Rows)
                {
                    string table = tableRow.Values[columnNamesTables["Name"]].ToString();
                    tableNames.Add(table);
                }
            }

            return tableNames;
        }

        /// <summary>
        /// Returns the names of columns whose PARENT is tableName, in the order the catalog yields
        /// them, because this query has no ORDER BY.
        /// </summary>
        public static List<string> GetColumnNames(this IAdsDataLayer datalayer, string tableName)
        {
            List<string> columnNames = new List<string>();
            using (UnitOfWork unitOfWork = new UnitOfWork(datalayer))
            {
                string adsColumnInfo = string.Format("SELECT * FROM SYSTEM.COLUMNS WHERE PARENT = :PARENT;");
                SelectedData selectedAdsColumnData = unitOfWork.ExecuteQueryWithMetadata(adsColumnInfo, new string[] { ":PARENT" }, new object[] { tableName });

                var columnNamesColumnInfo = selectedAdsColumnData.GetColumnNames();
                foreach (SelectStatementResultRow columnRow in selectedAdsColumnData.ResultSet[1].Rows)
                {
                    string column = columnRow.Values[columnNamesColumnInfo["Name"]].ToString();
                    columnNames.Add(column);
                }
            }

            return columnNames;
        }

        /// <summary>
        /// Builds one DBTableInfo per table from a single scan of SYSTEM.COLUMNS, keyed by the
        /// Parent value, so only tables with at least one column row get an entry.
        /// </summary>
        public static Dictionary<string, DBTableInfo> GetTableInfos(this IAdsDataLayer datalayer)
        {
            Dictionary<string, DBTableInfo> tableInfos = new Dictionary<string, DBTableInfo>();
            using (UnitOfWork unitOfWork = new UnitOfWork(datalayer))
            {
                string adsColumnNames = string.Format("SELECT columns.Name AS \"Column\", columns.Parent AS \"Table\" FROM SYSTEM.COLUMNS columns;");
                SelectedData selectedAdsColumnData = unitOfWork.ExecuteQueryWithMetadata(adsColumnNames);

                var columnInfoColumnNames = selectedAdsColumnData.GetColumnNames();
                foreach (SelectStatementResultRow columnRow in selectedAdsColumnData.ResultSet[1].Rows)
                {
                    string column = columnRow.Values[columnInfoColumnNames["Column"]].ToString();
                    string table = columnRow.Values[columnInfoColumnNames["Table"]].ToString();

                    // The first row seen for a table creates its entry, and later rows only append
                    // their column. Keys use the dictionary's default comparer, so names that
                    // differ only in case form separate entries.
                    if (!tableInfos.ContainsKey(table))
                    {
                        DBTableInfo tableInfo = new DBTableInfo(table);
                        tableInfo.ColumnNames.Add(column);

                        tableInfos.Add(table, tableInfo);
                    }
                    else
                    {
                        tableInfos[table].ColumnNames.Add(column);
                    }
                }
            }

            return tableInfos;
        }

        /// <summary>
        /// Derives column infos from the metadata of a TOP 1 query on the table or view, which
        /// limits the fetched data to at most one row.
        /// </summary>
        public static Dictionary<string, DBColumnInfo> GetColumnInfos(this IAdsDataLayer datalayer, string tableOrViewName)
        {
            Dictionary<string, DBColumnInfo> columnInfos = new Dictionary<string, DBColumnInfo>();
            using (UnitOfWork unitOfWork = new UnitOfWork(datalayer))
            {
                // The name is wrapped in double quotes with each embedded quote doubled; for
                // example, my"tab becomes "my""tab", so a quote in the name cannot end the
                // identifier early.
                string tableQuery = string.Format("SELECT TOP 1 * FROM \"{0}\";", tableOrViewName?.Replace("\"", "\"\""));
                columnInfos = unitOfWork.ExecuteQueryWithMetadata(tableQuery).GetColumnInfos();
            }

            return columnInfos;
        }

        /// <summary>
        /// Builds column infos from the reader's schema table, where each row describes one result
        /// column and the row index becomes that column's ordinal.
        /// </summary>
        public static Dictionary<string, DBColumnInfo> GetColumnInfos(this IDataReader reader)
        {
            Dictionary<string, DBColumnInfo> columnInfos = new Dictionary<string, DBColumnInfo>();
            using (DataTable schemaTable = reader.GetSchemaTable())
            {
                for (int ordinal = 0; ordinal < schemaTable.Rows.Count; ordinal++)
                {
                    string columnName = schemaTable.Rows[ordinal]["ColumnName"].ToString();
                    Type dataType = (Type)schemaTable.Rows[ordinal]["DataType"];

                    DBColumnInfo columnInfo = new DBColumnInfo(columnName, ordinal, dataType);
                    // Dictionary.Add throws ArgumentException if two result columns share a name,
                    // for example two columns given the same alias.
                    columnInfos.Add(columnName, columnInfo);
                }
            }

            return columnInfos;
        }

        /// <summary>
        /// Returns the layer's provider when it is an AdsConnectionProvider, or the NestedDataStore
        /// of an AdsDataStore wrapper when that is one; any other provider, or none, yields null.
        /// </summary>
        public static AdsConnectionProvider GetAdsConnectionProvider(this IAdsDataLayer datalayer)
        {
            AdsConnectionProvider con = null;

            // Comparing the null-conditional result with true turns a null ConnectionProvider into
            // false instead of an exception.
            if (datalayer.ConnectionProvider?.IsInstanceOf(typeof(AdsConnectionProvider)) == true)
            {
                con = datalayer.ConnectionProvider as AdsConnectionProvider;
            }
            else if (datalayer.ConnectionProvider?.IsInstanceOf(typeof(AdsDataStore)) == true
                    && ((AdsDataStore)datalayer.ConnectionProvider).NestedDataStore.IsInstanceOf(typeof(AdsConnectionProvider)))
            {
                con = (((AdsDataStore)datalayer.ConnectionProvider).NestedDataStore) as AdsConnectionProvider;
            }

            return con;
        }
    }
}
