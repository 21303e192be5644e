/*
 * Bound from the NLogSettings configuration section; each property has a default that applies when
 * its key is absent.
 */
namespace sytevel.Common.Logging.Settings
{
    /// <summary>
    /// NLog settings instance.
    /// </summary>
    public class NLogSettings
    {
        public bool UseXmlConfigFile { get; set; }
        /// <summary>
        /// Tokens such as ${ClientMachineName} and ${ContextUserName} are the renderers the
        /// configuration factory registers.
        /// </summary>
        public string DefaultLayout { get; set; } =
            "${longdate} | ${ClientMachineName}#${ClientSessionID} | ${ContextUserName} | ${uppercase:${level}} | ${message} ${exception:format=tostring}";

        public string ConsoleLayout { get; set; } =
            "${longdate} | ${ContextUserName} | ${uppercase:${level}} | ${message} ${exception:format=tostring}";

        public string TraceLayout { get; set; } =
            "${longdate} | ${ClientMachineName}#${ClientSessionID} | ${ContextUserName} (${ContextUserId}) | ${callsite} ${callsite-linenumber} | ${uppercase:${level}} | ${message} ${exception:format=tostring}";

        public string LogDirectory { get; set; } = "./logs";
        public string LogFileSuffix { get; set; } = "${ClientMachineName}";
        /// <summary>
        /// ${logDirectory} and ${logfileSuffix} are replaced as text before the targets are built.
        /// ${processname} and the suffix's own renderers are evaluated by NLog when it writes, and
        /// {#} is the archive sequence number.
        /// </summary>
        public string LogFileName { get; set; } = "${logDirectory}/${processname}_${logfileSuffix}.log";
        public string LogFileArchiveName { get;set; } = "${logDirectory}/${processname}_${logfileSuffix}.{#}.log"; 

        public string XpoTraceFileName { get; set; } = "${logDirectory}/${processname}_${logfileSuffix}_xpoTrace.log";
        public string XpoTraceFileArchiveName { get; set; } = "${logDirectory}/${processname}_${logfileSuffix}_xpoTrace.{#}.log"; 
        /// <summary>
        /// Archive threshold in bytes (5 × 1024 × 1024), shared by the main and XPO trace files, as
        /// is MaxArchiveFiles.
        /// </summary>
        public int LogFileSize { get; set; } = 5242880; // 5 MB
        public int MaxArchiveFiles { get; set; } = 10;
    }
}
