// Stand-in for the Vintasoft.Twain SDK: the TWAIN data source manager. Its scanners are simulated
// and come from the settings file named by the environment variable TWAIN_SIMULATOR (see README):
//
//   [DeviceManager]
//   Default=Office Flatbed           ; the manager's default source (none when left out)
//   [Office Flatbed]                 ; one section per scanner, the section name is the product name
//   PageSizes=A4,USLetter,A5         ; supported page sizes, the first is the current one
//   Resolutions=100,200,300          ; supported resolutions in dpi, the first is the current one
//   Pages=3                          ; blank pages per scan, or a folder whose images are the pages
//   Feeder=true                      ; has a document feeder (without it enabled: one page per scan)
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace Vintasoft.Twain
{
    public class DeviceManager
    {
        private DeviceCollection _devices;
        private Device _defaultDevice;

        public string ApplicationProductName { get; set; }

        public bool IsTwain2Compatible { get; set; }

        public DeviceManagerState State { get; private set; } = DeviceManagerState.Closed;

        public DeviceCollection Devices
        {
            get
            {
                if (State != DeviceManagerState.Opened) throw new TwainException("Device manager is not open.");
                return _devices;
            }
        }

        public Device DefaultDevice
        {
            get
            {
                if (State != DeviceManagerState.Opened) throw new TwainException("Device manager is not open.");
                return _defaultDevice;
            }
        }

        public void Open()
        {
            _devices = new DeviceCollection();
            _defaultDevice = null;
            string settingsFile = Environment.GetEnvironmentVariable("TWAIN_SIMULATOR");
            if (!string.IsNullOrEmpty(settingsFile))
            {
                if (!File.Exists(settingsFile)) throw new TwainException("Data source manager settings not found: " + settingsFile);
                string defaultName = null;
                foreach (var section in ReadSections(settingsFile))
                {
                    if (section.Key == "DeviceManager")
                    {
                        section.Value.TryGetValue("Default", out defaultName);
                        continue;
                    }
                    _devices.Add(new Device(section.Key, section.Value, Path.GetDirectoryName(Path.GetFullPath(settingsFile))));
                }
                if (defaultName != null) _defaultDevice = _devices.Find(defaultName);
            }
            State = DeviceManagerState.Opened;
        }

        public void Close()
        {
            if (_devices != null)
            {
                for (int i = 0; i < _devices.Count; i++)
                    if (_devices[i].State != DeviceState.Closed) _devices[i].Close();
            }
            State = DeviceManagerState.Closed;
        }

        private static List<KeyValuePair<string, Dictionary<string, string>>> ReadSections(string file)
        {
            var sections = new List<KeyValuePair<string, Dictionary<string, string>>>();
            Dictionary<string, string> current = null;
            foreach (string raw in File.ReadAllLines(file, Encoding.UTF8))
            {
                string line = raw;
                int comment = line.IndexOf(';');
                if (comment >= 0) line = line.Substring(0, comment);
                line = line.Trim();
                if (line.StartsWith("[") && line.EndsWith("]"))
                {
                    current = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                    sections.Add(new KeyValuePair<string, Dictionary<string, string>>(line.Substring(1, line.Length - 2).Trim(), current));
                }
                else if (current != null && line.Contains("="))
                {
                    int eq = line.IndexOf('=');
                    current[line.Substring(0, eq).Trim()] = line.Substring(eq + 1).Trim();
                }
            }
            return sections;
        }
    }

    public class DeviceCollection
    {
        private readonly List<Device> _devices = new List<Device>();

        internal void Add(Device device) { _devices.Add(device); }

        public int Count { get { return _devices.Count; } }

        public Device this[int index] { get { return _devices[index]; } }

        /// <summary>The device with this product name, or null.</summary>
        public Device Find(string productName)
        {
            return _devices.Find(d => d.Info.ProductName == productName);
        }
    }
}
