/*
 * Matches form:textarea and form:text controls with the text-field control implementation; both
 * kinds share one dictionary keyed by form:name, and Value goes into form:current-value.
 */
namespace sytevel.Common.Core.OpenDocument.Model
{
    internal class TextField : _Field
    {
        #region [Konstanten]
        public const string XML_NAMESPACE = "urn:oasis:names:tc:opendocument:xmlns:form:1.0";
        public const string XML_NAME = "textarea";
        public const string XML_ALTERNATE_NAME = "text";
        public const string XML_CONTROLIMPLEMENTATION = "ooo:com.sun.star.form.component.TextField";
        #endregion [Konstanten]
    }
}
