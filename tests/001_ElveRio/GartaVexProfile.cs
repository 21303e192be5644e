using System;
using System.IO;
using System.Linq;

namespace sytevel.Tests.GartaVex
{
    /// <summary>
    /// A temporary user profile for GartaVex.exe: ApplicationData (the TSScan profile folder),
    /// the temp folder for scans, and two simulated scanners.
    /// </summary>
    public sealed class GartaVexProfile : IDisposable
    {
        private static readonly string[] Variables = { "XDG_CONFIG_HOME", "TMPDIR", "TWAIN_SIMULATOR" };
        private readonly string[] _saved = Variables.Select(Environment.GetEnvironmentVariable).ToArray();
        private readonly string _root = Path.Combine(Path.GetTempPath(), "gartavex-" + Guid.NewGuid().ToString("N"));

        public GartaVexProfile()
        {
            Profile = Path.Combine(_root, "config", "TSScan");
            Directory.CreateDirectory(Profile);
            Directory.CreateDirectory(Path.Combine(_root, "temp"));
            File.WriteAllText(Path.Combine(_root, "scanners.ini"),
                "[Office Flatbed]\nPageSizes=A6,A5\nResolutions=50,100\nPages=3\n\n[Photo Scanner®]\nPageSizes=USLetter,USLegal\nResolutions=50\nPages=2\n");
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(_root, "config"));
            Environment.SetEnvironmentVariable("TMPDIR", Path.Combine(_root, "temp"));
            Environment.SetEnvironmentVariable("TWAIN_SIMULATOR", Path.Combine(_root, "scanners.ini"));
        }

        public string Profile { get; }

        /// <summary>Runs GartaVex.exe's Main with these arguments.</summary>
        public void Run(params string[] args)
        {
            typeof(ElveRio.VintasoftBridge).Assembly.EntryPoint.Invoke(null, new object[] { args });
        }

        public void Write(string file, string text) => File.WriteAllText(Path.Combine(Profile, file), text);

        /// <summary>Value of key in [section] of the profile's INI file, or null.</summary>
        public string Read(string file, string section, string key)
        {
            string path = Path.Combine(Profile, file), current = null;
            if (!File.Exists(path)) return null;
            foreach (string line in File.ReadAllLines(path).Select(l => l.Trim()))
            {
                if (line.StartsWith("[")) current = line.Trim('[', ']');
                else if (current == section && line.StartsWith(key + "=")) return line.Substring(key.Length + 1);
            }
            return null;
        }

        public void Dispose()
        {
            for (int i = 0; i < Variables.Length; i++) Environment.SetEnvironmentVariable(Variables[i], _saved[i]);
            try { Directory.Delete(_root, true); } catch (IOException) { }
        }
    }
}
