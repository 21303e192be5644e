namespace sytevel.Asello.Client.Enums
{
    /// <summary>
    /// Keys of the commands sent to a connected device (Command.Key).
    /// </summary>
    public enum CommandKey
    {
        OpenReceipt,
    }
}
