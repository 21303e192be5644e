/*
 * Enumerations for upload destinations in two contract versions, with V4 adding an interface
 * target, and for the status that a transfer result reports.
 */
using sytevel.Common.Attributes;

namespace sytevel.Common.Dateitransfer.Model.Enumerations
{
    public enum DestinationTypeV3
    {
        Datenbank = 1,
        Dateisystem = 2,
        Ablage = 3,
    }

    public enum DestinationTypeV4
    {
        Datenbank = 1,
        Dateisystem = 2,
        Ablage = 3,
        Interface = 4
    }

    public enum DestinationType
    {
        Database = 1,
        FileSystem
    }

    /// <summary>
    /// New is 0; the upload worker stops on Error and moves a file out of its directory only on
    /// Imported.
    /// </summary>
    public enum FileTransferStatus
    {
        [ValueAndCaption(Caption = "Neu")]
        New,
        [ValueAndCaption(Caption = "Verweigert")]
        Denied = 10,
        [ValueAndCaption(Caption = "Importiert")]
        Imported = 20,
        [ValueAndCaption(Caption = "Fehler")]
        Error = 99
    }
}
