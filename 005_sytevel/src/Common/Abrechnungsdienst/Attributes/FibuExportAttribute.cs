/*
 * Export attribute subclass that passes its caption unchanged to the ExportAttribute base.
 */
using sytevel.Common.Core.Xpo.Attributes;

namespace sytevel.Common.Abrechnungsdienst.Attributes
{
    public class FibuExportAttribute : ExportAttribute
    {
        public FibuExportAttribute(string caption) : base(caption)
        {
        }
    }
}
