// Stand-in for DevExpress.XtraRichEdit.RichEditDocumentServer (DevExpress RichEdit document server):
// holds the document's text; RtfText reads RTF (groups, control words, \'hh and \uN characters,
// paragraphs, tabs; font/colour tables and other destinations skipped) and writes the text as RTF
// (one paragraph per line, non-ASCII as \uN). Character formatting is not kept.
using System;
using System.Globalization;
using System.Text;
using DevExpress.XtraRichEdit.API.Native;

namespace DevExpress.XtraRichEdit
{
    public class RichEditDocumentServer : IDisposable
    {
        public RichEditDocumentServer()
        {
            Document = new Document();
        }

        public Document Document { get; private set; }

        /// <summary>The document's text; paragraphs are separated by CR LF.</summary>
        public string Text
        {
            get { return Document.Content.ToString(); }
            set { Document.Content.Clear().Append(Normalize(value)); }
        }

        public string RtfText
        {
            get { return RtfWriter.Write(Document.Content.ToString()); }
            set { Document.Content.Clear().Append(RtfReader.Read(value ?? string.Empty)); }
        }

        public void Dispose()
        {
        }

        internal static string Normalize(string text)
        {
            if (string.IsNullOrEmpty(text))
                return string.Empty;
            return text.Replace("\r\n", "\n").Replace('\r', '\n').Replace("\n", "\r\n");
        }
    }

    internal static class RtfWriter
    {
        public static string Write(string text)
        {
            var rtf = new StringBuilder(@"{\rtf1\ansi\ansicpg1252\deff0{\fonttbl{\f0 Arial;}}\pard\f0\fs20 ");
            foreach (char c in text)
            {
                switch (c)
                {
                    case '\\': rtf.Append(@"\\"); break;
                    case '{': rtf.Append(@"\{"); break;
                    case '}': rtf.Append(@"\}"); break;
                    case '\t': rtf.Append(@"\tab "); break;
                    case '\r': break;
                    case '\n': rtf.Append("\\par\r\n"); break;
                    default:
                        if (c < 0x80)
                            rtf.Append(c);
                        else
                            rtf.Append(@"\u").Append(((short)c).ToString(CultureInfo.InvariantCulture)).Append('?');
                        break;
                }
            }
            return rtf.Append('}').ToString();
        }
    }

    internal static class RtfReader
    {
        // Destinations whose content is not document text.
        private static readonly string[] SkippedDestinations =
        {
            "fonttbl", "colortbl", "stylesheet", "info", "pict", "header", "footer", "headerl", "headerr",
            "footerl", "footerr", "listtable", "listoverridetable", "rsidtbl", "generator", "themedata",
            "colorschememapping", "latentstyles", "datastore", "xmlnstbl", "object", "fldinst"
        };

        public static string Read(string rtf)
        {
            if (!rtf.TrimStart().StartsWith(@"{\rtf", StringComparison.Ordinal))
                return RichEditDocumentServer.Normalize(rtf);

            var text = new StringBuilder();
            var encoding = Encoding.GetEncoding(1252);
            int depth = 0;
            int skipDepth = int.MaxValue;   // groups at or below this depth are skipped
            int unicodeSkip = 1;
            int pendingSkip = 0;
            int i = 0;
            while (i < rtf.Length)
            {
                char c = rtf[i];
                if (c == '{')
                {
                    depth++;
                    i++;
                    if (i + 1 < rtf.Length && rtf[i] == '\\' && rtf[i + 1] == '*' && depth < skipDepth)
                        skipDepth = depth;
                    continue;
                }
                if (c == '}')
                {
                    if (depth == skipDepth)
                        skipDepth = int.MaxValue;
                    depth--;
                    i++;
                    continue;
                }
                if (c == '\r' || c == '\n')
                {
                    i++;
                    continue;
                }
                bool skipping = depth >= skipDepth;
                if (c != '\\')
                {
                    i++;
                    if (pendingSkip > 0) { pendingSkip--; continue; }
                    if (!skipping)
                        text.Append(c);
                    continue;
                }
                // control symbol or word
                i++;
                if (i >= rtf.Length)
                    break;
                char s = rtf[i];
                if (s == '\\' || s == '{' || s == '}')
                {
                    i++;
                    if (pendingSkip > 0) { pendingSkip--; continue; }
                    if (!skipping) text.Append(s);
                    continue;
                }
                if (s == '\'')
                {
                    string hex = rtf.Substring(i + 1, Math.Min(2, rtf.Length - i - 1));
                    i += 1 + hex.Length;
                    if (pendingSkip > 0) { pendingSkip--; continue; }
                    if (!skipping && hex.Length == 2)
                        text.Append(encoding.GetString(new[] { byte.Parse(hex, NumberStyles.HexNumber) }));
                    continue;
                }
                if (s == '~') { i++; if (!skipping) text.Append('\u00A0'); continue; }
                if (s == '\r' || s == '\n') { i++; if (!skipping) text.Append("\r\n"); continue; }
                if (!char.IsLetter(s)) { i++; continue; }

                int start = i;
                while (i < rtf.Length && char.IsLetter(rtf[i])) i++;
                string word = rtf.Substring(start, i - start);
                int numStart = i;
                if (i < rtf.Length && (rtf[i] == '-' || char.IsDigit(rtf[i]))) i++;
                while (i < rtf.Length && char.IsDigit(rtf[i])) i++;
                int? param = i > numStart ? int.Parse(rtf.Substring(numStart, i - numStart), CultureInfo.InvariantCulture) : (int?)null;
                if (i < rtf.Length && rtf[i] == ' ') i++;

                if (Array.IndexOf(SkippedDestinations, word) >= 0 && depth < skipDepth)
                {
                    skipDepth = depth;
                    continue;
                }
                if (skipping)
                    continue;
                switch (word)
                {
                    case "par":
                    case "line":
                        text.Append("\r\n");
                        break;
                    case "tab":
                        text.Append('\t');
                        break;
                    case "uc":
                        unicodeSkip = param ?? 1;
                        break;
                    case "u":
                        int code = param ?? 0;
                        text.Append((char)(code < 0 ? code + 65536 : code));
                        pendingSkip = unicodeSkip;
                        break;
                }
            }
            // The final paragraph mark of a document is not part of its text.
            string result = text.ToString();
            return result.EndsWith("\r\n", StringComparison.Ordinal) ? result.Substring(0, result.Length - 2) : result;
        }
    }
}
