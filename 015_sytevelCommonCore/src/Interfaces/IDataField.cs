using sytevel.Common.Core.Enumerations;
using System;

namespace sytevel.Common.Core.Interfaces
{
    /// <summary>
    /// Describes one field of a table; Name is the key and must be unique within the table, while
    /// Caption only labels it for display.
    /// </summary>
    public interface IDataField
    {
        /// <summary>
        /// Feldname, muss innerhalb der Tabelle eindeutig sein.
        /// </summary>
        string Name { get; set; }

        /// <summary>
        /// Überschrift.
        /// </summary>
        string Caption { get; set; }

        /// <summary>
        /// Feldtyp
        /// </summary>
        DataFieldType FieldType { get; set; }

        /// <summary>
        /// ZellenFormat.
        /// </summary>
        string CellFormat { get; set; }

        /// <summary>
        /// Formelinhalt.
        /// </summary>
        string Expression { get; set; }

        /// <summary>
        /// Datentyp.
        /// </summary>
        Type DataType { get; set; }
    }
}
