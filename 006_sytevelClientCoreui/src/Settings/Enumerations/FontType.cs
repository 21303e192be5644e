namespace sytevel.Client.Core.ui.Settings.Enumerations
{
    /// <summary>
    /// Source of the client's UI font: the shell's default font, the system's icon title font, or
    /// the system font with the sizes set in the client window settings.
    /// </summary>
    public enum FontType
    {
        Shell,
        System,
        Custom
    }
}
