using System;

namespace sytevel.Common.Core.Enumerations
{

    /// <summary>
    /// Tells how a data field is shown or aggregated in lists and reports.
    /// </summary>
    public enum DataFieldType
    {
        None,
        Default,
        Count,
        Average,
        Sum,
        ID,
        DateTime,
        ControlBreak,
        Percent,
        Expression,
        Hidden
    }
}
