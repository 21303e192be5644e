using System.Text;
using System.IO;
using Microsoft.Win32;
using System.Security.Cryptography;

namespace TWLogging
{
    /// <summary>
	/// Retrieve IniFile configuration values
	/// </summary>
    class IniFile
    {
        /// <summary>
        /// Location of the .ini file
        /// </summary>
        public string _Path;

        /// <summary>
        /// Writes to the IniFile
        /// </summary>
        /// <param name="section"></param>
        /// <param name="key"></param>
        /// <param name="val"></param>
        /// <param name="filePath"></param>
        /// <returns></returns>
        [System.Runtime.InteropServices.DllImport("kernel32")]
        private static extern long WritePrivateProfileString(string section, string key, string val, string filePath);

        /// <summary>
        /// Reads from the IniFile
        /// </summary>
        /// <param name="section"></param>
        /// <param name="key"></param>
        /// <param name="def"></param>
        /// <param name="retVal"></param>
        /// <param name="size"></param>
        /// <param name="filePath"></param>
        /// <returns></returns>
	    [System.Runtime.InteropServices.DllImport("kernel32")]
        private static extern int GetPrivateProfileString(string section, string key, string def, System.Text.StringBuilder retVal, int size, string filePath);
    
  
        #region IniFile (constructor)

        /// <summary>
        /// Iniaites IniFile
        /// </summary>
        /// <param name="IniPath"></param>
        public IniFile(string IniPath)
        { 
             // The path is stored unchanged and passed to every read and write, and this class
             // caches no values from the file.
             _Path = IniPath;
         } 

         #endregion

	        #region IniWriteValue (method)

        /// <summary>
        /// Writes ini file value
        /// <section>The section in which the iniFile is located</section>
        /// <Key>The Key witch the value has to be writen to</Key>
        /// <Value>Value to be writen</Value>
        /// </summary>
        public void IniWriteValue(string Section, string Key, string Value)
        {
            WritePrivateProfileString(Section, Key, Value, this._Path);
        }

        /// <summary>
        /// Read ini file value
        /// <section>The section in which the iniFile is located</section>
        /// <Key>The Key witch the value has to be read from</Key>
        /// <default>Default value to be given when the Key doesn't exits or its value is Empty</default>
        /// </summary>
        public string IniReadValue(string Section, string Key, string defualt = "")
        {
            // The buffer holds 1024 characters including the terminator, so longer values come
            // back cut to 1023.
            System.Text.StringBuilder temp = new System.Text.StringBuilder(1024);
            // The API default is "" rather than defualt, so a missing key and an empty value both
            // return a length of 0 and fall through to defualt.
            if (GetPrivateProfileString(Section, Key, "", temp, 1024, this._Path) > 0)
            {
                return temp.ToString();
                
            }
                return defualt;
        }  
        #endregion
       
        
    }
    
    /// <summary>
    /// references to the registry of the machine
    /// </summary>
    class RegistryLocation
    {
        RegistryHive hive;
        string path;
        string value;

         internal RegistryLocation(RegistryHive hive, string path, string value)
        {
            this.Hive = hive;
            this.Path = path;
            this.Value = value;
        }

        public RegistryHive Hive
        {
            get { return hive; }
            set { hive = value; }
        }

        public string Path
        {
            get { return path; }
            set { path = value; }
        }

        /// <summary>
        /// Name of our property
        /// </summary>
        public string Value
        {
            // Inside the getter, value names the field. Inside the setter the value keyword
            // shadows it, which is why the field is written as this.value.
            get { return value; }
            set { this.value = value; }
        }
    }

    /// <summary>
    /// To contain assembly specific settings
    /// </summary>
    class Settings
    {
        // Default setting for console window
        private bool _Console = false;

         /// <summary>
        /// Settings that determine logging output
        /// </summary>
        private LogLevel _LogLevel = TWLogging.LogLevel.INFO;

        // It means we can store only 1 old log file thereafter. (Current + 1 = 2).
        private int _MaxFileNumber = 1;

        // default value
        private int _MaxFileSize = 5;

        private bool _Crypted = true;

        private string _LogFolder = "";
        
        private string _LogFileName = "";

        // Default for Thread Info
        private bool _Thread = false;

        // Default for IncludedModules
        private string _IncludedModules;

        // Default for ExludedMethods
        private string _ExcludedModules;

        // Default for Private Key Location
        private string _PrivateKeyLocation;

        // Default for Is Logging Enabled
        private bool _IsLoggingEnabled;

        #region constructors

        public Settings()
        {
        }
        #endregion

        #region Properties

        public bool ShowThreadInfo
        {
            get { return this._Thread; }
            set { this._Thread = value; }
        }

        public string ExcludedModules
        {
            get { return this._ExcludedModules; }
            set { this._ExcludedModules = value; }
        }

        public string IncludedModules
        {
            get { return this._IncludedModules; }
            set { this._IncludedModules = value; }
        }

        public string LogFileName
        {
            get { return this._LogFileName; }
            set { this._LogFileName = value; }
        }

        public string LogFolder
        {
            get { return this._LogFolder; }
            set { this._LogFolder = value; }
        }

        public bool ShowInConsoleProp
        {
            get { return this._Console; }
            set { this._Console = value; }
        }

        public bool IsDebug
        {
            // IsDebug is the negation of _Crypted, so with _Crypted defaulting to true, IsDebug
            // starts false. Setting either one changes the other.
            get { return !this._Crypted; }
            set { this._Crypted = !value; }
        }


        public int MaxFileNumber
        {
            get { return this._MaxFileNumber; }
            set { this._MaxFileNumber = value; }
        }

        public int MaxFileSize
        {
            get { return this._MaxFileSize; }
            set { this._MaxFileSize = value; }
        }

        public LogLevel LogLevel   
        {
            get { return this._LogLevel; }
            set { this._LogLevel = value; }
        }

        public string PrivateKeyLocationProp
        {
            get { return this._PrivateKeyLocation; }
            set { this._PrivateKeyLocation = value; }
        }

        public bool IsLoggingEnabled
        {
            get { return this._IsLoggingEnabled; }
            // Only code in this assembly can change it, and it starts false.
            internal set { this._IsLoggingEnabled = value; }
        }
        #endregion
    }      
            
        
        
    
}
