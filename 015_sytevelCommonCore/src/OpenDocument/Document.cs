using System;
using System.Collections.Generic;
using System.Globalization;
using sytevel.Common.Core.OpenDocument.Model;

namespace sytevel.Common.Core.OpenDocument
{
    /// <summary>
    /// Fills the named fields of an OpenDocument template (.odt/.ods) and saves the result.
    /// </summary>
    public class Document
    {
        /// <summary>
        /// Every field of the template whose name is a key of <paramref name="fields"/> gets that
        /// value; fields without a value, or with the value null, stay as they are. Dates go into
        /// date controls as yyyy-MM-dd and into text as dd.MM.yyyy. An existing output file is
        /// overwritten, a missing directory created.
        /// </summary>
        public void PopulateFields(Dictionary<string, FieldInfo> fields, string templateFile, string outFile)
        {
            var document = new OpenDocumentFile();
            document.Load(templateFile);
            document.ParseFields();

            foreach (var field in document.TextFields.Values)
            {
                field.Value = GetText(fields, field.Name);
            }

            foreach (var field in document.FixedTextFields.Values)
            {
                field.Value = GetText(fields, field.Name);
            }

            foreach (var field in document.FormattedTextDateFields.Values)
            {
                field.Value = GetText(fields, field.Name);
            }

            foreach (var field in document.DateFields.Values)
            {
                field.Value = fields.TryGetValue(field.Name, out var fieldInfo) && fieldInfo.Value is DateTime date
                    ? date.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture)
                    : GetText(fields, field.Name);
            }

            foreach (var section in document.Sections.Values)
            {
                section.Value = GetText(fields, section.Name);
            }

            foreach (var placeHolder in document.PlaceHolders.Values)
            {
                placeHolder.Value = GetText(fields, placeHolder.Name);
            }

            document.ReplaceFields();
            document.Save(outFile, true, true);
        }

        private static string GetText(Dictionary<string, FieldInfo> fields, string name)
        {
            if (!fields.TryGetValue(name, out var fieldInfo) || fieldInfo.Value == null)
            {
                return null;
            }

            return fieldInfo.Value is DateTime date
                ? date.ToString("dd.MM.yyyy", CultureInfo.InvariantCulture)
                : Convert.ToString(fieldInfo.Value, CultureInfo.GetCultureInfo("de-DE"));
        }
    }
}
