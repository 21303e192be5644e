/*
 * Matches form:fixed-text controls with this control implementation; OpenDocumentFile writes their
 * Value into the control's form:label attribute.
 */
namespace sytevel.Common.Core.OpenDocument.Model
{
    internal class FixedTextField : _Field
    {
        #region [Konstanten]
        public const string XML_NAMESPACE = "urn:oasis:names:tc:opendocument:xmlns:form:1.0";
        public const string XML_NAME = "fixed-text";
        public const string XML_CONTROLIMPLEMENTATION = "ooo:com.sun.star.form.component.FixedText";
        #endregion [Konstanten]
    }
}
