using sytevel.Common.Attributes;

namespace sytevel.Core.bl.XPO.TZalravia.IN.Enumerations {

    /// <summary>
    /// Farbe des Fachs für den ausgefüllten Beleg bei einem SortierDrucker.
    /// </summary>
    public enum PocketColor {

        /// <summary>
        /// The numbers 0 to 5 are stored and identify the sorter pocket, so reordering them would
        /// change which pocket stored values select.
        /// </summary>
        [ValueAndCaption(Caption = "Rot")]
        Red = 0,

        [ValueAndCaption(Caption = "Blau")]
        Blue = 1,

        [ValueAndCaption(Caption = "Grün")]
        Green = 2,

        [ValueAndCaption(Caption = "Gelb")]
        Yellow = 3,

        [ValueAndCaption(Caption = "Grau")]
        Gray = 4,

        [ValueAndCaption(Caption = "Schwarz")]
        Black = 5
    }
}
