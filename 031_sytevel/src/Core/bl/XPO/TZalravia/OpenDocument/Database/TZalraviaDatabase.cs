/*
 * Reads a database view's columns and, for a given key, the values of its matching row, returning
 * them as FieldInfo objects keyed by column name. GetFields first calls GetColumns, which takes
 * names and types from a query's metadata. It then fills values from a parameterized query on the
 * view's key column, swaps one indication field for a diagnosis group, and appends date fields
 * from GetSpecialFields. Each database step opens its own unit of work. An empty key returns
 * columns without values.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DevExpress.Xpo;
using DevExpress.Xpo.DB;
using sytevel.Common.Core;
using sytevel.Common.Core.OpenDocument.Model;
using sytevel.Common.Core.Xpo;
using sytevel.Common.Core.Xpo.Extensions;
using sytevel.Core.bl.XPO.TZalravia.Database;
using sytevel.Service.Core.Xpo.Extensions;

namespace sytevel.Core.bl.XPO.TZalravia.OpenDocument.Database {
  public class TZalraviaDatabase {
    public Dictionary<string, FieldInfo> GetFields(ViewInfo viewInfo, string uoid) {
      var fieldInfos = new Dictionary<string, FieldInfo>();
      try {
        Logging.Write($"Read Fields View: '{viewInfo.Name}', uoid: '{uoid}' ...", LoggingSeverity.Debug);
        fieldInfos = GetColumns(viewInfo.Name);
        // With an empty uoid no row query runs, so each field carries only its name and type.
        if (uoid != string.Empty) {
          using (var session = CurrentDatabase.GetDefaultDataLayer<TZalraviaDataLayer>().CreateUnitOfWork()) {
            // View and column names go through QuoteIdentifier inside double quotes, while uoid is
            // bound as the :UOID parameter.
            string command = $"SELECT * FROM \"{QuoteIdentifier(viewInfo.Name)}\" WHERE \"{QuoteIdentifier(viewInfo.UOIDColumn)}\" = :UOID;";
            SelectedData selectStatementResults = session.ExecuteQueryWithMetadata(command, new string[] {"UOID"}, new object[] {uoid});
            var cols = selectStatementResults.GetColumnNames();
            // ResultSet[0] holds column metadata and ResultSet[1] the data rows; cols maps each
            // column name to its index in a row.
            if((selectStatementResults.ResultSet[1].Rows.Count() > 0)) {
              foreach (var row in selectStatementResults.ResultSet[1].Rows) {
                foreach(var fieldInfo in fieldInfos) {
                  var name = fieldInfo.Value.Name;
                  var val = ((object[])row.Values)[cols[name]];
                  fieldInfo.Value.Value = val;
                  // Only for views keyed on FALL.UOID: if the entity is an
                  // InsurancePrescription2020, FALL.INDIKATION takes its Diagnosegruppe instead of
                  // the view value.
                  if(viewInfo.UOIDColumn.Equals("FALL.UOID", StringComparison.OrdinalIgnoreCase)) {
                    if(fieldInfo.Value.Name.Equals("FALL.INDIKATION", StringComparison.OrdinalIgnoreCase)) {
                      IC._InvoiceCase invoiceCase =  session.GetEntityByKey<IC._InvoiceCase>(uoid);
                      if(invoiceCase != null) {
                        if(invoiceCase.IsInstanceOf<IC.InsurancePrescription2020>()) {
                          IC.InsurancePrescription2020 insurancePrescription2020 = (IC.InsurancePrescription2020)invoiceCase;
                          fieldInfo.Value.Value = insurancePrescription2020.Diagnosegruppe;
                        }
                      }
                    }
                  }
                }
                break; // Es sollte nur ein Datensatz vorhanden sein
              }
            }
            else {
              // A key with no matching row is treated as an error rather than returning empty
              // values.
              throw new InvalidOperationException($"Für die UOID '{uoid}' konnten keine Daten ermittelt werden.");
            }
            // Dictionary.Add throws if a special field shares a name with a view column, e.g. a
            // view that has its own DATUM column.
            foreach(var fieldinfo in GetSpecialFields(viewInfo, uoid)) {
              fieldInfos.Add(fieldinfo.Name, fieldinfo);
            }
          }
        }
      }
      catch (Exception exception) {
        throw exception;
      }
      return fieldInfos;
    }

    private Dictionary<string, FieldInfo> GetColumns(string viewName) {
      var fieldInfos = new Dictionary<string, FieldInfo>();
      try {
        using (var session = CurrentDatabase.GetDefaultDataLayer<TZalraviaDataLayer>().CreateUnitOfWork()) {
          string command = $"SELECT TOP 1 * FROM \"{QuoteIdentifier(viewName)}\";";
          var cols = session.ExecuteQueryWithMetadata(command).GetColumnTypes();
          foreach(var col in cols) {
            var fieldInfo = new FieldInfo(col.Key, col.Value);
            fieldInfos.Add(fieldInfo.Name, fieldInfo);
          }
        }
      }
      catch (Exception exception) {
        throw exception;
      }
      return fieldInfos;
    }

    /// <summary>
    /// Doubles each embedded double quote so the name stays one quoted identifier, e.g. a"b becomes
    /// a""b; null stays null.
    /// </summary>
    private static string QuoteIdentifier(string identifier) {
      return identifier?.Replace("\"", "\"\"");
    }

    private List<FieldInfo> GetSpecialFields(ViewInfo viewinfo, string uoid) {
      var fieldInfos = new List<FieldInfo>();

      // DATUM is added for every view, holding today's date with the time set to midnight.
      var fieldinfo_datum = new FieldInfo("DATUM", typeof(DateTime));
      fieldinfo_datum.Value = DateTime.Now.Date;
      fieldInfos.Add(fieldinfo_datum);
      // Only this view gets first and last appointment fields, each added only when a date is
      // found.
      if(viewinfo.Name == "blcICInvoiceCaseData") {
        var start = GetErsterTermin(uoid);
        var end = GetLetzterTermin(uoid);
        if(start != null) {
          fieldinfo_datum = new FieldInfo("FALL.ERSTERTERMIN", typeof(DateTime));
          fieldinfo_datum.Value = start.Value;
          fieldInfos.Add(fieldinfo_datum);
        }
        if(end != null) {
          fieldinfo_datum = new FieldInfo("FALL.LETZTERTERMIN", typeof(DateTime));
          fieldinfo_datum.Value = end.Value;
          fieldInfos.Add(fieldinfo_datum);
        }
      }
      return fieldInfos;
    }

    /// <summary>
    /// Sorts the entity's Einzelfallnachweise by Datum ascending and takes the first; a missing
    /// entity yields null.
    /// </summary>
    private DateTime? GetErsterTermin(string uoid) {
      using (var session = CurrentDatabase.GetDefaultDataLayer<TZalraviaDataLayer>().CreateUnitOfWork()) {
        IC._InvoiceCase invoiceCase = session.GetEntityByKey<IC._InvoiceCase>(uoid);
        return invoiceCase?.Einzelfallnachweise.OrderBy(e => e.Datum).Select(e => e.Datum).FirstOrDefault();
      }
    }

    /// <summary>
    /// Same as GetErsterTermin but sorted descending, so the latest Datum comes first.
    /// </summary>
    private DateTime? GetLetzterTermin(string uoid) {
      using (var session = CurrentDatabase.GetDefaultDataLayer<TZalraviaDataLayer>().CreateUnitOfWork()) {
        IC._InvoiceCase invoiceCase = session.GetEntityByKey<IC._InvoiceCase>(uoid);
        return invoiceCase?.Einzelfallnachweise.OrderByDescending(e => e.Datum).Select(e => e.Datum).FirstOrDefault();
      }
    }
  }
}
