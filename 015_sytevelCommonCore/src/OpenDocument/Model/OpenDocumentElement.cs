/*
 * Pairs a placeholder element with the value that replaces it; ReplacePlaceHolders collects these
 * pairs while it scans and calls ReplaceWith only after scanning ends, so the tree does not change
 * during enumeration.
 */
using System.Xml.Linq;

namespace sytevel.Common.Core.OpenDocument.Model
{
    internal class OpenDocumentElement
    {
        #region [Felder]

        private XElement _Element;
        private object _Value;
        #endregion [Felder]

        public OpenDocumentElement(XElement element, object value)
        {
            _Element = element;
            _Value = value;
        }

        #region [Properties]
        public XElement Element
        {
            get
            {
                return _Element;
            }
        }

        public object Value
        {
            get
            {
                return _Value;
            }
        }
        #endregion [Properties]
    }
}
