/*
 * Extension methods on ITZalraviaDataLayer that read which columns act as link fields and rewrite
 * XPO select statements before they run. GetLinkFieldInfos queries the database's column catalog
 * for names starting with an underscore and groups the stripped names by table.
 * ChangeObjectTypeTable redirects XPObjectType selects to _XPObjectType. When compatibility mode
 * is not switched off, AddCompatibilityCriteriaOperatos widens or creates the condition of each
 * select on a table in LinkFieldInfos, using the GetQueryOperand and GetCriteriaOperator helpers.
 * TZalraviaSimpleDataLayer.SelectData calls these two rewrites in that order, and its
 * LinkFieldInfos property fills itself lazily from GetLinkFieldInfos.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DevExpress.Data.Filtering;
using DevExpress.Xpo;
using DevExpress.Xpo.DB;
using sytevel.Common.Core;
using sytevel.Common.Core.Xpo;
using sytevel.Common.Core.Xpo.DB;
using sytevel.Service.Core.Xpo.Extensions;

namespace sytevel.Core.bl.XPO.TZalravia.Database
{
    /// <summary>
    /// Bietet Erweiterungen zur Verwendung der lokalen Datenbank an.
    /// </summary>
    public static class TZalraviaDataLayerExtensions
    {
        /// <summary>
        /// Gibt die Information über die verwendeten Tabellen und Verweisfelder zurück.
        /// Dabei handelt es sich um Felder welche mit einem Unterstrich beginnen.
        /// </summary>
        /// <param name="datalayer">Datenbankschicht, über welche die Information aus der Datenbank bezogen werden sollen.</param>
        /// <returns>Dictionary über die verwendeten Datenbanktabellen mit der entsprechenden Information über die verwendeten Spalten.</returns>
        public static Dictionary<string, DBTableInfo> GetLinkFieldInfos(this ITZalraviaDataLayer datalayer)
        {
            // Keyed by table name exactly as the catalog returns it; each entry collects every
            // underscore column of that table with the leading underscore removed.
            Dictionary<string, DBTableInfo> linkFieldInfos = new Dictionary<string, DBTableInfo>();
            using (UnitOfWork unitOfWork = new UnitOfWork(datalayer))
            {
                // SUBSTRING from position 2 with length LENGTH - 1 drops only the first character,
                // so a column "_Name" of table "T" yields LinkField "Name" and Table "T".
                string selectQuery = string.Format("SELECT " +
                                                   "SUBSTRING(columns.Name, 2, LENGTH(columns.Name) - 1) AS \"LinkField\", " +
                                                   "columns.Parent AS \"Table\"" +
                                                   "FROM SYSTEM.COLUMNS columns " +
                                                   "WHERE Left(columns.Name,1) = ");
                // The filter keeps only columns whose first character is an underscore; the
                // statement is built as raw SQL text and not through XPO criteria.
                selectQuery += "'_';";
                // With ExecuteQueryWithMetadata, the first result set describes the columns and
                // the second holds the rows, which is why the loop below reads ResultSet[1].
                SelectedData selectedData = unitOfWork.ExecuteQueryWithMetadata(selectQuery);
                // Maps the aliases LinkField and Table to their positions in each row, so the loop
                // does not depend on column order.
                Dictionary<string, int> columnsInfo = selectedData.GetColumnNames();
                foreach (SelectStatementResultRow row in selectedData.ResultSet[1].Rows)
                {
                    string linkField = row.Values[columnsInfo["LinkField"]].ToString();
                    string linkTable = row.Values[columnsInfo["Table"]].ToString();
                    // The first column seen for a table creates its DBTableInfo; later columns of
                    // the same table are appended, and a name returned twice is added twice.
                    if (!linkFieldInfos.ContainsKey(linkTable))
                    {
                        DBTableInfo dBTableInfo = new DBTableInfo(linkTable);
                        dBTableInfo.ColumnNames.Add(linkField);
                        linkFieldInfos.Add(linkTable, dBTableInfo);
                    }
                    else
                    {
                        linkFieldInfos[linkTable].ColumnNames.Add(linkField);
                    }
                }
            }
            return linkFieldInfos;
        }

        #region Unit of Work
        /// <summary>
        /// Erstellt eine Unit of Work für die Verwendung der Datenbank.
        /// </summary>
        /// <param name="datalayer">Datenbankschicht, die für die Unit-of-Work verwendet werden soll.</param>
        /// <returns>Neue Unit-of-Work.</returns>
        public static UnitOfWork CreateUnitOfWork(this ITZalraviaDataLayer datalayer)
        {
            // The returned unit of work is not tracked here, so the caller owns it and must
            // dispose it.
            return new XPUnitOfWork(datalayer);
        }
        #endregion
        #region SelectData
        /// <summary>
        /// Passt die zu verwendenden Tabellen nach ihrer Zugehörigkeit an.
        /// </summary>
        /// <param name="datalayer">Datenbankschicht, die für die Unit-of-Work verwendet werden soll.</param>
        /// <param name="selects">Select-Statements welche bearbeitet werden sollen.</param>
        public static void ChangeObjectTypeTable(this ITZalraviaDataLayer datalayer, params SelectStatement[] selects)
        {
            // Only statements whose table name is exactly "XPObjectType" (case-sensitive) are
            // changed; the statements are mutated in place, so the caller's objects see the new
            // table name.
            foreach (SelectStatement selectStatement in selects.Where(s => s.Table.Name == "XPObjectType"))
            {
                selectStatement.Table.Name = "_XPObjectType";
                // The assembly-name filter is applied only when the statement had no condition of
                // its own; an existing condition is kept unchanged and the filter is not added.
                CriteriaOperator condition = new BinaryOperator(new QueryOperand("AssemblyName", selectStatement.Alias), new OperandValue("sytevel.Core.bl.XPO.TZalravia"), BinaryOperatorType.Equal);
                if (selectStatement.Condition == null)
                {
                    selectStatement.Condition = condition;
                }
            }
        }
        /// <summary>
        /// Passt die den Select-Statements die Criteria-Operatoren so an, dass die Variablen bei rekursiven Funktionen mitbedacht sind.
        /// Dazu gehört z. B. die Arztnummer, welche bei der rekursiven Suche mitberücksichtigt werden muss.
        /// Dabei handelt es sich um Felder welche mit einem Unterstrich enden.
        /// </summary>
        /// <param name="datalayer">Datenbankschicht, die für die Unit-of-Work verwendet werden soll.</param>
        /// <param name="selects">Select-Statements welche bearbeitet werden sollen.</param>
        public static void AddCompatibilityCriteriaOperatos(this ITZalraviaDataLayer datalayer, params SelectStatement[] selects)
        {
            // UseCompatibilityMode is a nullable bool, so only an explicit false stops the
            // rewrite; a null value lets it proceed.
            if (datalayer.UseCompatibilityMode == false) return;
            // First pass: a statement on a table found in LinkFieldInfos (table name compared
            // case-insensitively) with no condition gets STATION_ = '00' on its own alias.
            foreach (SelectStatement selectStatement in selects.Where(s => datalayer.LinkFieldInfos.Count(t => t.Key.Equals(s.Table.Name, StringComparison.OrdinalIgnoreCase)) > 0 && s.Condition == null))
            {
                CriteriaOperator condition = new BinaryOperator(new QueryOperand("STATION_", selectStatement.Alias), new OperandValue("00"), BinaryOperatorType.Equal);
                if (selectStatement.Condition == null)
                {
                    selectStatement.Condition = condition;
                    Logging.Write($"added CriteriaOperator:{System.Environment.NewLine}{DateTime.Now:yyyy.MM.dd HH:mm:ss} {selectStatement.Condition}", LoggingSeverity.Trace);
                }
            }
            // Second pass: the Where is evaluated only after the first loop, so statements that
            // just received STATION_ = '00' also match here and go through the branches below.
            foreach (SelectStatement selectStatement in selects.Where(s => datalayer.LinkFieldInfos.Count(t => t.Key.Equals(s.Table.Name, StringComparison.OrdinalIgnoreCase)) > 0 && s.Condition != null))
            {
                // Each branch uses exact GetType() comparisons, so subclasses of these operator
                // types are not matched and end in the logging branch at the bottom.
                if (selectStatement.Condition.GetType() == typeof(GroupOperator))
                {
                    GroupOperator groupOperator = selectStatement.Condition as GroupOperator;
                    GroupOperator appendOperator = null;
                    CriteriaOperator appendCriteri = null;
                    // Each operand of the group is inspected for the column it tests; subqueries
                    // are rewritten recursively, and other operand kinds, such as nested groups,
                    // yield no column.
                    foreach (CriteriaOperator inCriteriaOperator in groupOperator.Operands)
                    {
                        QueryOperand queryOperand = null;
                        if (inCriteriaOperator.GetType() == typeof(BinaryOperator))
                        {
                            BinaryOperator binaryOperator = inCriteriaOperator as BinaryOperator;
                            queryOperand = datalayer.GetQueryOperand(binaryOperator);
                        }
                        else if (inCriteriaOperator.GetType() == typeof(UnaryOperator))
                        {
                            UnaryOperator unaryOperator = inCriteriaOperator as UnaryOperator;
                            queryOperand = datalayer.GetQueryOperand(unaryOperator);
                        }
                        else if (inCriteriaOperator.GetType() == typeof(QuerySubQueryContainer))
                        {
                            QuerySubQueryContainer querySubQueryContainer = inCriteriaOperator as QuerySubQueryContainer;
                            if (querySubQueryContainer.Node != null && querySubQueryContainer.Node.GetType() == typeof(SelectStatement))
                            {
                                SelectStatement innerSelectStatement = querySubQueryContainer.Node as SelectStatement;
                                // The inner select is passed on its own, so it is checked against
                                // its own table's link fields and filtered the same way.
                                datalayer.AddCompatibilityCriteriaOperatos(innerSelectStatement);
                            }
                        }
                        // Only columns registered as link fields of this statement's table add a
                        // criterion; the indexer expects the table name to match the stored key.
                        if (queryOperand != null && datalayer.LinkFieldInfos[selectStatement.Table.Name].ColumnNames.Where(c => c.Equals(queryOperand.ColumnName, StringComparison.OrdinalIgnoreCase)).Count() > 0)
                        {
                            // Two link columns A and B collect as follows: after A, appendCriteri
                            // holds critA; after B, appendOperator holds [critA, critB] and
                            // appendCriteri holds critB.
                            if (appendCriteri == null)
                            {
                                appendCriteri = datalayer.GetCriteriaOperator(selectStatement.Table.Name, queryOperand);
                            }
                            else
                            {
                                if (appendOperator == null)
                                {
                                    // A group created without arguments combines its operands with
                                    // And, so every collected criterion must hold.
                                    appendOperator = new GroupOperator();
                                }
                                appendOperator.Operands.Add(appendCriteri);
                                appendCriteri = datalayer.GetCriteriaOperator(selectStatement.Table.Name, queryOperand);
                                if (appendCriteri == null)
                                {
                                    // If the new criterion is null, the group is dropped and the
                                    // earlier single criterion is restored into appendCriteri.
                                    appendCriteri = appendOperator.Operands.FirstOrDefault();
                                    appendOperator = null;
                                }
                                else
                                {
                                    appendOperator.Operands.Add(appendCriteri);
                                }
                            }
                        }
                    }
                    // Criteria are appended only to And groups, where an extra operand narrows the
                    // match; when appendOperator exists it already contains appendCriteri, so only
                    // one of these two branches applies.
                    if (appendOperator != null && groupOperator.OperatorType == GroupOperatorType.And)
                    {
                        // The text is captured before the mutation so the trace shows the
                        // condition both before and after the change.
                        string oldValue = groupOperator.ToString();
                        groupOperator.Operands.Add(appendOperator);
                        // In the format, {2} is a line break, {0} is the timestamp, {1} is the old
                        // condition and {3} is the new one.
                        Logging.Write(string.Format("changed GroupOperator:{2}{0:yyyy.MM.dd HH:mm:ss} {1}{2}{0:yyyy.MM.dd HH:mm:ss} {3}", DateTime.Now, oldValue, System.Environment.NewLine, selectStatement.Condition), LoggingSeverity.Trace);
                    }
                    else if (appendCriteri != null && groupOperator.OperatorType == GroupOperatorType.And)
                    {
                        string oldValue = groupOperator.ToString();
                        groupOperator.Operands.Add(appendCriteri);
                        Logging.Write(string.Format("changed GroupOperator:{2}{0:yyyy.MM.dd HH:mm:ss} {1}{2}{0:yyyy.MM.dd HH:mm:ss} {3}", DateTime.Now, oldValue, System.Environment.NewLine, selectStatement.Condition), LoggingSeverity.Trace);
                    }
                    else if ((appendOperator != null || appendCriteri != null) && groupOperator.OperatorType == GroupOperatorType.Or)
                    {
                        // Adding an operand to an Or group would widen the result instead of
                        // restricting it, so an Or group that contains a link column raises an
                        // InvalidOperationException.
                        throw new InvalidOperationException($"Eine Manipulation eines Oder Operators ist nicht vorgesehen?");
                    }
                }
                else if (selectStatement.Condition.GetType() == typeof(InOperator))
                {
                    InOperator inOperator = selectStatement.Condition as InOperator;
                    // For IN only the left operand is considered, e.g. N0.Name IN (...) yields
                    // Name.
                    QueryOperand queryOperand = datalayer.GetQueryOperand(inOperator);
                    CriteriaOperator innerCriteriaOperator = datalayer.GetCriteriaOperator(selectStatement.Table.Name, queryOperand);
                    if (innerCriteriaOperator != null)
                    {
                        string oldValue = inOperator.ToString();
                        // The original IN condition and the new criterion are wrapped into a group
                        // that combines them with And, replacing the statement's condition.
                        selectStatement.Condition = new GroupOperator(inOperator, innerCriteriaOperator);

                        Logging.Write(string.Format("changed InOperator:{2}{0:yyyy.MM.dd HH:mm:ss} {1}{2}{0:yyyy.MM.dd HH:mm:ss} {3}", DateTime.Now, oldValue, System.Environment.NewLine, selectStatement.Condition), LoggingSeverity.Trace);
                    }
                }
                else if (selectStatement.Condition.GetType() == typeof(BinaryOperator))
                {
                    BinaryOperator binaryOperator = selectStatement.Condition as BinaryOperator;
                    // The column may sit on either side of the comparison, so both '00' = X and X
                    // = '00' yield X.
                    QueryOperand queryOperand = datalayer.GetQueryOperand(binaryOperator);
                    CriteriaOperator innerCriteriaOperator = datalayer.GetCriteriaOperator(selectStatement.Table.Name, queryOperand);
                    if (innerCriteriaOperator != null)
                    {
                        string oldValue = binaryOperator.ToString();
                        // Same wrapping as for IN: the original comparison is now required
                        // together with the link-field criterion.
                        selectStatement.Condition = new GroupOperator(binaryOperator, innerCriteriaOperator);

                        Logging.Write(string.Format("changed BinaryOperator:{2}{0:yyyy.MM.dd HH:mm:ss} {1}{2}{0:yyyy.MM.dd HH:mm:ss} {3}", DateTime.Now, oldValue, System.Environment.NewLine, selectStatement.Condition), LoggingSeverity.Trace);
                    }
                }
                else if (selectStatement.Condition.GetType() == typeof(UnaryOperator))
                {
                    UnaryOperator unaryOperator = selectStatement.Condition as UnaryOperator;
                    // IsNull on a column yields nothing here, while Not(IsNull(column)) does; see
                    // the unary helper below.
                    QueryOperand queryOperand = datalayer.GetQueryOperand(unaryOperator);
                    CriteriaOperator innerCriteriaOperator = datalayer.GetCriteriaOperator(selectStatement.Table.Name, queryOperand);
                    if (innerCriteriaOperator != null)
                    {
                        string oldValue = unaryOperator.ToString();
                        selectStatement.Condition = new GroupOperator(unaryOperator, innerCriteriaOperator);

                        Logging.Write(string.Format("changed UnaryOperator:{2}{0:yyyy.MM.dd HH:mm:ss} {1}{2}{0:yyyy.MM.dd HH:mm:ss} {3}", DateTime.Now, oldValue, System.Environment.NewLine, selectStatement.Condition), LoggingSeverity.Trace);
                    }
                }
                else if (selectStatement.Condition.GetType() == typeof(QuerySubQueryContainer))
                {
                    // When the whole condition is a subquery, only the inner select is rewritten
                    // and the outer condition stays as it is.
                    QuerySubQueryContainer querySubQueryContainer = selectStatement.Condition as QuerySubQueryContainer;
                    if (querySubQueryContainer.Node != null && querySubQueryContainer.Node.GetType() == typeof(SelectStatement))
                    {
                        SelectStatement innerSelectStatement = querySubQueryContainer.Node as SelectStatement;
                        datalayer.AddCompatibilityCriteriaOperatos(innerSelectStatement);
                    }
                }
                else
                {
                    // Unrecognised condition types are left unchanged and only logged at Debug
                    // level.
                    Logging.Write($"unknown CriteriaOperator: '{selectStatement.Condition.GetType()}', Value: '{selectStatement.Condition}'", LoggingSeverity.Debug);
                }
            }
        }

        /// <summary>
        /// Gibt den erste Element der Datenbankabfrage (Query-Buildingblock / QueryOperand) zurück.
        /// </summary>
        /// <param name="datalayer">Datenbankschicht, die für die Unit-of-Work verwendet werden soll.</param>
        /// <param name="inOperator">IN-Operator aus dem das Element zurückgegeben werden soll.</param>
        /// <returns>Element der Datenbankabfrage (Query-Buildingblock).</returns>
        private static QueryOperand GetQueryOperand(this ITZalraviaDataLayer datalayer, InOperator inOperator)
        {
            // Returns null unless the left side is exactly a QueryOperand; the callers then treat
            // null as "no link column".
            QueryOperand queryOperand = null;
            if (inOperator.LeftOperand != null && inOperator.LeftOperand.GetType() == typeof(QueryOperand))
            {
                queryOperand = inOperator.LeftOperand as QueryOperand;
            }
            return queryOperand;
        }
        /// <summary>
        /// Gibt den erste Element der Datenbankabfrage (Query-Buildingblock / QueryOperand) zurück.
        /// </summary>
        /// <param name="datalayer">Datenbankschicht, die für die Unit-of-Work verwendet werden soll.</param>
        /// <param name="binaryOperator">Binärer Operator aus dem das Element zurückgegeben werden soll.</param>
        /// <returns>Element der Datenbankabfrage (Query-Buildingblock).</returns>
        private static QueryOperand GetQueryOperand(this ITZalraviaDataLayer datalayer, BinaryOperator binaryOperator)
        {
            QueryOperand queryOperand = null;
            // The left side takes precedence, so a comparison between two columns yields the left
            // column.
            if (binaryOperator.LeftOperand != null && binaryOperator.LeftOperand.GetType() == typeof(QueryOperand))
            {
                queryOperand = binaryOperator.LeftOperand as QueryOperand;
            }
            else if (binaryOperator.RightOperand != null && binaryOperator.RightOperand.GetType() == typeof(QueryOperand))
            {
                queryOperand = binaryOperator.RightOperand as QueryOperand;
            }
            return queryOperand;
        }
        /// <summary>
        /// Gibt den erste Element der Datenbankabfrage (Query-Buildingblock / QueryOperand) zurück.
        /// </summary>
        /// <param name="datalayer">Datenbankschicht, die für die Unit-of-Work verwendet werden soll.</param>
        /// <param name="unaryOperator">Unärer Operator aus dem das Element zurückgegeben werden soll.</param>
        /// <returns>Element der Datenbankabfrage (Query-Buildingblock).</returns>
        private static QueryOperand GetQueryOperand(this ITZalraviaDataLayer datalayer, UnaryOperator unaryOperator)
        {
            QueryOperand queryOperand = null;
            // A bare IsNull on a column is skipped, but any other unary operator directly on a
            // column yields it, e.g. Not(N0.Name) gives Name.
            if (unaryOperator.Operand != null && unaryOperator.OperatorType != UnaryOperatorType.IsNull && unaryOperator.Operand.GetType() == typeof(QueryOperand))
            {
                queryOperand = unaryOperator.Operand as QueryOperand;
            }
            else if (unaryOperator.Operand != null && unaryOperator.Operand.GetType() == typeof(UnaryOperator))
            {
                UnaryOperator innerUnaryOperator = unaryOperator.Operand as UnaryOperator;
                // The nested case accepts only Not(IsNull(column)), e.g. N0.Name IS NOT NULL
                // yields Name; every other nesting returns null.
                if (innerUnaryOperator.Operand != null && unaryOperator.OperatorType == UnaryOperatorType.Not && innerUnaryOperator.OperatorType == UnaryOperatorType.IsNull && innerUnaryOperator.Operand.GetType() == typeof(QueryOperand))
                {
                    queryOperand = innerUnaryOperator.Operand as QueryOperand;
                }
            }
            return queryOperand;
        }
        /// <summary>
        /// Gibt den Criterioa-Operator für die Erzeugung des Ausdrucks für die Datenbank zurück.
        /// </summary>
        /// <param name="datalayer">Datenbankschicht, die für die Unit-of-Work verwendet werden soll.</param>
        /// <param name="tableName">Name der Tabelle.</param>
        /// <param name="queryOperand">Element der Datenbankabfrage (Query-Buildingblock).</param>
        /// <returns>Ausdruck für die Datenbank.</returns>
        private static CriteriaOperator GetCriteriaOperator(this ITZalraviaDataLayer datalayer, string tableName, QueryOperand queryOperand)
        {
            CriteriaOperator criteriaOperator = null;
            // The column name is compared case-insensitively with the table's link fields; a null
            // operand or a non-link column returns null, and a table missing from LinkFieldInfos
            // makes the indexer throw.
            if (queryOperand != null && datalayer.LinkFieldInfos[tableName].ColumnNames.Where(c => c.Equals(queryOperand.ColumnName, StringComparison.OrdinalIgnoreCase)).Count() > 0)
            {
                string columnName = queryOperand.ColumnName;
                // A UOID column gets STATION_ = '00' on the same alias instead of a
                // column-specific check.
                if (columnName.Equals("UOID", StringComparison.OrdinalIgnoreCase))
                {
                    criteriaOperator = new BinaryOperator(new QueryOperand("STATION_", queryOperand.NodeAlias), new OperandValue("00"), BinaryOperatorType.Equal);
                }
                else
                {
                    // Any other link column X on alias N0 becomes N0.X_ IS NULL, which names the
                    // companion column with a trailing underscore.
                    criteriaOperator = new UnaryOperator(UnaryOperatorType.IsNull, new QueryOperand($"{columnName}_", queryOperand.NodeAlias));
                }
            }
            return criteriaOperator;
        }
        #endregion
    }
}
