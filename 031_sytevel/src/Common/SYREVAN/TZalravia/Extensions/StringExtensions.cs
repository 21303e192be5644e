using System;

using DevExpress.XtraRichEdit;
using DevExpress.XtraRichEdit.API.Native;

using sytevel.Common.SYREVAN.TZalravia.Enumerations;

namespace sytevel.Common.SYREVAN.TZalravia.Extensions
{
    public static class StringExtensions
    {
        /// <summary>
        /// Erstellt aus einem bestehenden RTF-Text ein Document und hängt anschließend 'textToAppend' entweder am Ende des Dokument an oder fügt den
        /// Text vor den existierenden Textinhalt ein.
        /// </summary>
        /// <param name="rtfText">Bestehender RTF-Text</param>
        /// <param name="textToAppend">Text der angehängt oder vorher eingefügt werden soll</param>
        /// <param name="appendMode">Modus hängen oder voranstellen des Textes in 'textToAppend'</param>
        /// <returns>Den neuen RTF-String zurück</returns>
        public static String AddTextToRTF(this String rtfText, String textToAppend, AppendMode appendMode)
        {
            String result = rtfText;
            using (RichEditDocumentServer server = new RichEditDocumentServer())
            {
                // An empty input starts from a blank document, so the result is RTF containing
                // only the new text.
                if (!String.IsNullOrEmpty(rtfText))
                {
                    server.RtfText = rtfText;
                }

                Document doc = server.Document;
                // Position 0 puts the text ahead of all existing content; any other mode value
                // leaves the document unchanged but still returns it re-exported as RTF.
                if (appendMode == AppendMode.AppendBefore)
                {
                    doc.InsertText(doc.CreatePosition(0), textToAppend);
                }
                else if (appendMode == AppendMode.AppendAfter)
                {
                    doc.AppendText(textToAppend);
                }
                result = server.RtfText;
            }
            return result;
        }
    }
}
