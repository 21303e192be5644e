/*
 * Groups file extensions by kind into plain enums whose members carry no explicit values, so each
 * counts up from zero in declaration order; the names are upper-case extensions without the
 * leading dot.
 */
namespace sytevel.Common.Dateitransfer.Model.FileTypes
{
    #region Miscellaneous
    public enum Miscellaneous
    {
        RTF,
        TXT,
        PDF,
        XPS,
        HL7,
    }
    #endregion

    #region Audio
    public enum Audio
    {
        WMA,
        MP3,
        WAV
    }
    #endregion

    #region Image
    public enum Image
    {
        JPG,
        GIF,
        BMP,
        PNG,
        TIFF,
        WMF,
        EMF
    }
    #endregion

    #region MicrosoftOffice
    public enum MicrosoftOffice
    {
        DOC,
        XLS,
        MDB,
        PPT,
        PUB,
        POT,
        XLT,
        DOT,
        DOCX,
        XLSX,
        PPTX,
        POTX,
        XLTX,
        DOTX
    }
    #endregion
}
