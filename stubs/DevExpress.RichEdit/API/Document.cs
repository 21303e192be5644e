// Stand-in for DevExpress.XtraRichEdit.API.Native.Document (DevExpress RichEdit document server):
// the text of a document with positions, insertion and appending.
using System;
using System.Text;

namespace DevExpress.XtraRichEdit.API.Native
{
    public class Document
    {
        internal StringBuilder Content { get; } = new StringBuilder();

        public DocumentPosition CreatePosition(int start)
        {
            if (start < 0 || start > Content.Length)
                throw new ArgumentOutOfRangeException(nameof(start));
            return new DocumentPosition(start);
        }

        public void InsertText(DocumentPosition position, string text)
        {
            Content.Insert(position.ToInt(), RichEditDocumentServer.Normalize(text));
        }

        public void AppendText(string text)
        {
            Content.Append(RichEditDocumentServer.Normalize(text));
        }
    }

    public class DocumentPosition
    {
        private readonly int position;

        internal DocumentPosition(int position)
        {
            this.position = position;
        }

        public int ToInt() => position;
    }
}
