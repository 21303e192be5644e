/*
 * Matches form:formatted-text controls only when their control implementation is the date-field
 * one; their Value goes into form:current-value unchanged.
 */
namespace sytevel.Common.Core.OpenDocument.Model
{
    internal class FormattedTextDateField : _Field
    {
        #region [Constants]

        public const string XML_NAMESPACE = "urn:oasis:names:tc:opendocument:xmlns:form:1.0";
        public const string XML_NAME = "formatted-text";
        public const string XML_CONTROLIMPLEMENTATION = "ooo:com.sun.star.form.component.DateField";
        #endregion
    }
}
