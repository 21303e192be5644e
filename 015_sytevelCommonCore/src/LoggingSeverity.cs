namespace sytevel.Common.Core
{
    /// <summary>
    /// The values are single bits, so they can be combined; Always sets every bit up to 0x80.
    /// </summary>
    public enum LoggingSeverity
    {
        None = 0x00,
        Error = 0x01,
        Warning = 0x02,
        Information = 0x04,
        Detail = 0x08,
        Debug = 0x10,
        XtraDebug = 0x20,
        UltraDebug = 0x40,
        Always = 0xFF,

        // Further names the callers use; each is mapped onto an NLog level in Logging.Write.
        Info = 0x100,
        Success = 0x200,
        Trace = 0x400,
        Verbose = 0x800,
        Data = 0x1000,
        Fatal = 0x2000
    }
}
