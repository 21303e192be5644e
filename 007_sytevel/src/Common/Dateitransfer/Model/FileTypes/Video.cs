/*
 * Enum values naming video file formats for the file transfer model.
 */
namespace sytevel.Common.Dateitransfer.Model.FileTypes
{
    public enum Video
    {
        AVI,
        WMV,
        DIVX,
        M2TS
    }
}
