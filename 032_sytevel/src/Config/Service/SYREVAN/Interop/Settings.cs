namespace sytevel.Config.Service.SYREVAN.Interop
{
    /// <summary>
    /// Settings of the connector to the legacy application: its main program (tpbcl) with arguments,
    /// the helper program (crufltpw), the launcher configuration file (LauncherConfig as XML) and the
    /// seconds given to a process to end by itself.
    /// </summary>
    public class Settings : SettingsBase
    {
        public string tpbclExecutable { get; set; } = "";

        public string tpbclExecutableArguments { get; set; } = "";

        public string crufltpwExecutable { get; set; } = "";

        public string LauncherConfig { get; set; } = "";

        public int endProcessTimeout { get; set; } = 10;
    }
}
