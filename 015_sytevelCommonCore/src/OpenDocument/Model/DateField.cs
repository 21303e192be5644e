namespace sytevel.Common.Core.OpenDocument.Model
{
    /// <summary>
    /// Date form control; its value is written to current-value.
    /// </summary>
    internal class DateField : _Field
    {
        #region [Konstanten]
        public const string XML_NAMESPACE = "urn:oasis:names:tc:opendocument:xmlns:form:1.0";
        public const string XML_NAME = "date";
        public const string XML_CONTROLIMPLEMENTATION = "ooo:com.sun.star.form.component.DateField";
        #endregion [Konstanten]
    }
}
