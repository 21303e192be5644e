/*
 * Fills a document template with the field values of one record and writes the result to an output
 * file. DoWork validates the arguments, maps the class ID to a view and key column, reads the
 * record's fields through TZalraviaDatabase.GetFields, and passes them with both paths to
 * Document.PopulateFields. ReadFields and ShowFields use the same class-ID mapping as DoWork.
 * Errors are not handled here: each failure reaches the caller as an exception.
 */
using sytevel.Common.Core;
using sytevel.Common.Core.OpenDocument;
using sytevel.Common.Core.OpenDocument.Model;
using sytevel.Common.Extensions;
using sytevel.Core.bl.XPO.TZalravia.OpenDocument.Database;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace sytevel.Core.bl.XPO.TZalravia.OpenDocument
{
    public class OpenDocumentController
    {
        /// <summary>
        /// Comma-separated list of accepted class IDs. ValidateClassID tests it with a substring
        /// check, after any ID starting with "51" has been cut to "51".
        /// </summary>
        private const string VALID_CLASSIDS = "1111,51";


        public OpenDocumentController() { }

        /// <summary>
        /// Returns true when the document was written. An invalid argument, an unknown class ID, an
        /// empty field set or a failure in PopulateFields is thrown rather than returned as false.
        /// </summary>
        public bool DoWork(string templateFile, string classID, string uoid, string outFile)
        {
            bool result = true;

            try
            {
                this.ValidateArguments(templateFile, classID, uoid, outFile);
                string viewName = this.GetViewInfoFromClassID(classID).Name;

                var fields = this.ReadFields(classID, uoid);
                // A null or empty result means nothing was read for this UOID, so no output file
                // is written.
                if (fields == null || fields.Count == 0) throw new InvalidOperationException($"Es konnten keine Feldinformationen für den View '{viewName}' mit der UOID '{uoid}'ermittelt werden.");
                
                Logging.Write($"Populate Fields ...", LoggingSeverity.Debug);
                new Document().PopulateFields(fields, templateFile, outFile);
            }
            catch (Exception)
            {
                throw;
            }

            return result;
        }

        /// <summary>
        /// Resolves the view for the class ID and returns what TZalraviaDatabase.GetFields yields
        /// for that view and UOID.
        /// </summary>
        private Dictionary<string, FieldInfo> ReadFields(string classID, string uoid)
        {
            Dictionary<string, FieldInfo> result = null;
            try
            {
                ViewInfo viewInfo = null;
                viewInfo = this.GetViewInfoFromClassID(classID);
                TZalraviaDatabase database = new TZalraviaDatabase();
                result =  database.GetFields(viewInfo, uoid);
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return result;
        }

        /// <summary>
        /// für Debugzwecke
        /// </summary>
        public void ShowFields(string classID)
        {
            try
            {
                ViewInfo viewInfo = null;
                viewInfo = this.GetViewInfoFromClassID(classID);
                TZalraviaDatabase database = new TZalraviaDatabase();
                // Passes an empty UOID and prints the Name of each returned field on its own
                // console line.
                foreach (var item in database.GetFields(viewInfo, string.Empty))
                {
                    Console.WriteLine($"{item.Value.Name}");
                }

            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Maps a class ID to a view name and key column. "1111" gives blcDIPatientData keyed on
        /// PATIENT.UOID. Any ID starting with "51", for example "5123", is cut to "51" and gives
        /// blcICInvoiceCaseData keyed on FALL.UOID. Any other ID throws InvalidOperationException.
        /// </summary>
        private ViewInfo GetViewInfoFromClassID(string classID)
        {
            ViewInfo result = null;
            try
            {
                // A class ID shorter than two characters makes Substring throw
                // ArgumentOutOfRangeException, and a null ID throws NullReferenceException.
                if (classID.Substring(0, 2) == "51") classID = classID.Substring(0, 2);

                switch (classID)
                {
                    case "1111":    //Patient
                        result = new TZalravia.OpenDocument.Database.ViewInfo("blcDIPatientData", "PATIENT.UOID");
                        break;

                    case "51":      //Fall
                        result = new TZalravia.OpenDocument.Database.ViewInfo("blcICInvoiceCaseData", "FALL.UOID");
                        break;

                    default:
                        throw new InvalidOperationException($"Für die ClassID '{classID}' konnte kein entsprechender VIEW ermittelt werden.");
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }

            return result;
        }

        /// <summary>
        /// Shortens IDs with the "51" prefix in the same way as GetViewInfoFromClassID, so
        /// validation and view lookup treat them alike.
        /// </summary>
        private bool ValidateClassID(string classID)
        {
            bool result = false;

            try
            {
                if (classID.Substring(0, 2) == "51") classID = classID.Substring(0, 2);

                if (!VALID_CLASSIDS.Contains(classID))
                {
                    result = false;
                }
                else
                {
                    result = true;
                }
                    
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return result;
        }

        /// <summary>
        /// Runs its checks in this order: the template exists, the class ID is accepted, the UOID
        /// passes IsUOID, and the target directory exists. The first failing check throws and the
        /// remaining checks are skipped.
        /// </summary>
        private void ValidateArguments(string templateFile, string classID, string uoid, string outFile)
        {
            try
            {
                Logging.Write($"Validate Arguments ... (templateFile: '{templateFile}', classID: '{classID}', uoid: '{uoid}', outFile: '{outFile}'", LoggingSeverity.Debug);

                if (!File.Exists(templateFile)) throw new FileNotFoundException($"Die Vorlagendatei '{templateFile}' existiert nicht.", templateFile);
                if (!ValidateClassID(classID)) throw new ArgumentException($"Die ClassID '{classID}' ist ungültig.");
                if (!uoid.IsUOID()) throw new ArgumentException($"Die UOID '{uoid}' ist ungültig.");
                if (!Directory.Exists(Path.GetDirectoryName(outFile))) throw new DirectoryNotFoundException($"Das Zielverzeichnis '{Path.GetDirectoryName(outFile)}' für die Zieldatei '{outFile}' ist ungültig.");

            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
    }
}
