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
        Hidden,

        // Areas of a pivot field (031 Statistik DataField): data row, data column, otherwise data.
        Row,
        Column,
        Data
    }
}
