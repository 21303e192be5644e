/*
 * Template selector that rebuilds grid cell validation errors before the base selector picks a
 * template. ErrorContent is split into a type part and a message part. If the type part names an
 * ErrorType member, a new error is built with that type and only the message text. That lets the
 * base selector choose the template for the error's severity.
 */
using System;
using System.Globalization;
using System.Windows;
using DevExpress.XtraEditors.DXErrorProvider;
using DevExpress.Xpf.Core.Native;
using DevExpress.Xpf.Editors;
using DevExpress.Xpf.Editors.Validation;
using DevExpress.Xpf.Grid;

namespace sytevel.Client.Core.ui.Converters
{
    public class ValidationErrorTemplateSelector : DevExpress.Xpf.Editors.Internal.ValidationErrorTemplateSelector
    {
        public override RenderTemplate SelectTemplate(FrameworkElement chrome, FrameworkRenderElementContext context, object content) {
            RenderTemplate ret = null;
            // Null content returns null, and the base selector is not called.
            if (content != null) {
                if (content.IsInstanceOf(typeof(GridCellValidationError))) {
                    GridCellValidationError err = content as GridCellValidationError;
                    // Two converters with the same ';' separator read the "ErrorType" and
                    // "ErrorMessage" parts of one content value.
                    ErrorContentConverter errorTypeConverter = new ErrorContentConverter {
                        GetValueTag = "ErrorType",
                        Separator = ";"
                    };
                    ErrorContentConverter errorMsgConverter = new ErrorContentConverter
                    {
                        GetValueTag = "ErrorMessage",
                        Separator = ";"
                    };
                    string errorTypeString = (string)errorTypeConverter.Convert(err.ErrorContent, typeof(object), null, CultureInfo.CurrentCulture);
                    string errorMsgString = (string)errorMsgConverter.Convert(err.ErrorContent, typeof(object), null, CultureInfo.CurrentCulture);
                    // Content without a type naming an ErrorType member, e.g. a plain validation
                    // text, goes to the base selector as it is.
                    if (!Enum.TryParse(errorTypeString, out ErrorType errorType))
                        return base.SelectTemplate(chrome, context, content);
                    // The exception, row handle and column are carried over unchanged, so only the
                    // message text and the error type differ from the original.
                    var newErr = new GridCellValidationError(errorMsgString, err.Exception, errorType, err.RowHandle, err.Column);
                    ret =  base.SelectTemplate(chrome, context, newErr);
                }
                else {
                    ret = base.SelectTemplate(chrome, context, content);
                }
            }

            return ret;
        }
    }
}
