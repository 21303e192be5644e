using System;
using System.Data;
using System.Linq;
using System.Xml.Serialization;
using sytevel.Common.Core.Enumerations;
using sytevel.Common.Core.Interfaces;

namespace sytevel.Components.Statistik.bl.Model
{
    /// <summary>
    /// One pivot field built from a data column; its settings are parsed out of the column name.
    /// </summary>
    public class DataField : IDataField
    {
        #region Constructor

        public DataField()
        {
            this.Name = String.Empty;
            this.Caption = String.Empty;
            this.FieldType = DataFieldType.Column;
            this.Expression = String.Empty;
            this.CellFormat = String.Empty;
        }

        #endregion Constructor

    /// <summary>
    /// Retrieves or sets the name of the field.
    /// </summary>
    public string Name { get; set; }

    /// <summary>
    /// Retrieves or sets the caption that displays in a pivot grid's field header or list of fields.
    /// </summary>
    public string Caption { get; set; }

    /// <summary>
    /// Retrieves or sets an area that the field will occupy in a created PivotGridControl.
    /// </summary>
    public DataFieldType FieldType { get; set; }

    /// <summary>
    /// Retrieves or sets a data source field's name or expression based on which the summary value is calculated.
    /// </summary>
    public string Expression { get; set; }

    /// <summary>
    /// Retrieves or sets a formatting applied to cells and field headers corresponding to a specific field.
    /// </summary>
    public string CellFormat { get; set; }

        /// <summary>
        /// Stored as the type's full name; Type.GetType resolves only types of mscorlib or the
        /// calling assembly from such a name, else DataType becomes null.
        /// </summary>
        [XmlText(), XmlElement(ElementName = "DataType")]
        public string DataTypeAsString
        {
            get
            {
                // Throws when DataType is null, so a field must have a type before it is
                // serialized.
                return this.DataType.FullName.ToString();
            }
            set
            {
                this.DataType = Type.GetType(value);
            }
        }

        [XmlIgnore()]
        public Type DataType { get; set; }

        /// <summary>
        /// Parses the specified data set.
        /// </summary>
        /// <param name="column">The data column.</param>
         public void Parse(DataColumn column)
        {
            try
            {
                this.DataType = column.DataType;

                // A plain column name becomes the caption; dates go to rows, everything else to
                // columns.
                if (column.ColumnName.IndexOf('|') < 0)
                {
                    // Spaltenname enthält keine Informationen zur Datenformatierung
                    this.Caption = column.ColumnName;
                    if (this.DataType == typeof(DateTime))
                    {
                        this.FieldType = DataFieldType.Row;
                    }
                    else
                    {
                        this.FieldType = DataFieldType.Column;
                    }
                }
                else
                {
                    // Syntax: Caption|{Type|Format|Expression}. Example: "Umsatz|{Data|c2|Sum}"
                    // gives caption Umsatz, type Data, format c2, expression Sum.
                    this.Caption = column.ColumnName.Substring(0, column.ColumnName.IndexOf('|'));

                    // Text after the first pipe must hold braces; extra text outside the outer
                    // braces is dropped.
                    string metagrid = column.ColumnName.Substring(column.ColumnName.IndexOf('|') + 1);

                    // Feldtyp, Format und Ausdruck optional
                    // Datenzeilen und Datenspalten
                    if (!metagrid.Contains('{') || !metagrid.Contains('}'))
                    {
                        // Spaltenname enthält keine gültige ExtendedMetadataGridBeschreibung
                        throw new Exception(String.Format("Die Formatierung der Feldbeschreibung für das Feld '{0}' ist ungültig.", this.Caption));
                    }

                    // Feldbeschreibung normalisieren
                    metagrid = metagrid.Substring(metagrid.IndexOf('{') + 1, metagrid.LastIndexOf('}') - metagrid.IndexOf('{') - 1);

                    // Feldbeschreibung parsen
                    string[] fields = metagrid.Split('|');
                    
                    // The part count is always at least one, as Split never returns an empty
                    // array.
                    string field = String.Empty;
                    
                    // Datenfeld-Typ
                    // Datenzeile oder Datenspalte, ansonsten Daten
                    if (fields.Length >= 1)
                    {
                        field = fields[0];
                        // Parsing ignores case; an unknown or empty type name throws here and is
                        // wrapped below.
                        object result = Enum.Parse(typeof(DataFieldType), fields[0], true);
                        if (result.GetType() != typeof(DataFieldType))
                        {
                            throw new Exception(String.Format("Der Feldtyp '{0}' in der Feldbeschreibung für das Feld {1} ist ungültig.", field, this.Caption));
                        }
                        this.FieldType = (DataFieldType)result;
                    }
                    
                    // Formatierung (optional)
                    if (fields.Length >= 2)
                    {
                        field = fields[1];
                        this.CellFormat = field;
                    }

                    // Ausdruck (optional)
                    if (fields.Length >= 3)
                    {
                        field = fields[2];
                        this.Expression = field;
                    }
                }
                // Example: caption "Netto-Umsatz 2" gives name fldNettoUmsatz2.
                this.Name = "fld" + Caption.Replace("-", "");
                this.Name = Name.Replace(" ", "");
            }
            catch(Exception ex)
            {
                // Name may still hold its previous value here, as it is set only after parsing
                // succeeds.
                throw new Exception(String.Format("Fehler beim Parsen des Datenfeldes '{0}'.", this.Name), ex);
            }
        }
    }
}
