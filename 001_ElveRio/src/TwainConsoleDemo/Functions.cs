/*
 * Static helpers for the scanning client. They build paths under the temp folder, the install
 * folder and the roaming AppData TSScan folder, and they read or create values under HKCU
 * Software\QuaroRio\TSScan. Some of these values pick the scan engine and the data source manager,
 * and others carry scan progress, which VintasoftBridge writes during acquisition through
 * ScanningUpdate. They also test whether a file can be opened exclusively and append error entries
 * to TSScanLog.txt in the profile folder.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing.Imaging;
using System.IO;

using Microsoft.Win32;

using TWLogging;

namespace TwainConsoleDemo
{
    class Functions
    {
        public static string tempfile(string file)
        {
            string randomFilename = System.IO.Path.GetRandomFileName();
            // GetRandomFileName returns an 8.3 name. Removing everything from index 8 keeps the
            // eight-character stem, e.g. "k3j5mz1q.4rt" becomes "k3j5mz1q". That stem becomes a
            // fresh subfolder of %TEMP%\tsscan.
            string randomTempFilename = randomFilename.Remove(8, randomFilename.Length - 8); 		
            string path = System.IO.Path.Combine(System.IO.Path.GetTempPath() + "tsscan\\" + randomTempFilename, file);

            try
            {
                // Directory creation errors are swallowed, so the path is returned even if its
                // folder could not be made.
                if (!(Directory.Exists(System.IO.Path.GetTempPath() + "tsscan\\" + randomTempFilename)))
                {
                    Directory.CreateDirectory(System.IO.Path.GetTempPath() + "tsscan\\" + randomTempFilename);
                }
            }
            catch (Exception)
            {
            }

            return path;
        }

        public static string installdir(string file)
        {
            // ProgramFiles(x86) is set on 64-bit Windows, so the 32-bit Program Files folder is
            // preferred there.
            if (Environment.GetEnvironmentVariable("ProgramFiles(x86)") != null)
            {
                return Environment.GetEnvironmentVariable("ProgramFiles(x86)") + "\\QuaroRio\\TSScan\\" + file;
            }
            else
            {
                return System.Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles).ToString() + "\\QuaroRio\\TSScan\\" + file;
            }
        }

        public static string GetScanEngine()
        {
            // A missing key, a missing value, or any value other than exactly "V3.0" or "V2.5"
            // gives "V2.0".
            RegistryKey rk = Registry.CurrentUser.OpenSubKey("Software\\QuaroRio\\TSScan", true);

            if (rk == null) { return "V2.0"; }
            if ((string)rk.GetValue("ScanEngine") == null) { return "V2.0"; }
            string se = (string)rk.GetValue("ScanEngine");

            if (se == "V3.0") { return "V3.0"; }            
            if (se == "V2.5") { return "V2.5"; }
            
            return "V2.0";
        }


        public static string profilelocation(string foldertype)
        {
            string profilepatch = System.Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData).ToString();
            string path = profilepatch + "\\TSScan\\";
            // Both branches build the same path, so every argument gives AppData\TSScan\ with a
            // trailing backslash.
            if (foldertype == "root") { path = profilepatch + "\\TSScan\\"; }

            return path;
        }

        /// <summary>
        /// Returns true when the file is read-only, when it cannot be opened without sharing, or
        /// when any IOException occurs, including a missing file at GetAttributes. Returns false
        /// only if an exclusive read open succeeds. An empty file still gives false, because
        /// ReadByte returns -1 rather than throwing.
        /// </summary>
        public static bool isFileOpenOrReadOnly(string file)
        {
            try
            {
                if ((File.GetAttributes(file) & FileAttributes.ReadOnly) != FileAttributes.ReadOnly)
                {
                    using (FileStream fs = new FileStream(file, FileMode.OpenOrCreate, FileAccess.Read, FileShare.None))
                    {
                        try
                        {
                            fs.ReadByte();
                            return false;
                        }
                        catch (IOException)
                        {
                            return true;
                        }
                        finally
                        {
                            fs.Close();
                            fs.Dispose();
                        }

                    }
                }
                return true;
            }
            catch (IOException)
            {
                return true;
            }
        }

        public static void ScanningUpdate(string progress)
        {

            // Stores the progress text as a string value, creating the TwainProgress key first if
            // it is absent.
            RegistryKey key = Registry.CurrentUser.OpenSubKey("Software\\QuaroRio\\TSScan\\TwainProgress", true);
            if (key == null)
            {
                key = Registry.CurrentUser.CreateSubKey("Software\\QuaroRio\\TSScan\\TwainProgress");
            }
            key.SetValue("progress", progress);
            key.Close();

        }

        /// <summary>
        /// Only makes sure the TwainCancel and TwainProgress keys exist. No values are written.
        /// </summary>
        public static void CreateRegistry()
        {
            RegistryKey key2 = Registry.CurrentUser.OpenSubKey("Software\\QuaroRio\\TSScan\\TwainCancel", true);
            if (key2 == null)
            {
                key2 = Registry.CurrentUser.CreateSubKey("Software\\QuaroRio\\TSScan\\TwainCancel");
            }

            RegistryKey key = Registry.CurrentUser.OpenSubKey("Software\\QuaroRio\\TSScan\\TwainProgress", true);
            if (key == null)
            {
                key = Registry.CurrentUser.CreateSubKey("Software\\QuaroRio\\TSScan\\TwainProgress");
            }


        }

        public static void log(string errormessage, string type, string scanner, string other = "")
        {
            //logging errors for scanning purposes
            StreamWriter file2 = new StreamWriter(profilelocation("") + "TSScanLog.txt", true);
            // Each entry appends four lines to TSScanLog.txt: timestamp, scanner, function and
            // message.
            file2.WriteLine(DateTime.Now);
            file2.WriteLine("ScannerName=" + scanner);
            file2.WriteLine("Function=" + type);
            file2.WriteLine("Error Message=" + errormessage);
            file2.Close();
        }

        public static bool DSM()
        {
            RegistryKey rk = Registry.CurrentUser.OpenSubKey("Software\\QuaroRio\\TSScan", true);

            if (rk == null) { return false; }
            // True only when the DSM value is exactly "TWAIN2 DSM". A missing key or value gives
            // false.
            if ((string)rk.GetValue("DSM") == "TWAIN2 DSM") { return true; }

            return false;
        }

    }
}
