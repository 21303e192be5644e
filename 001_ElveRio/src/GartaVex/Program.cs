/*
 * Command-line entry point that runs one TWAIN task chosen by its arguments and reports the result
 * through INI files in the profile folder. "scan" copies a ScanOptions instance into a
 * DeviceSettings object field by field, adds the region edges and the TWAIN 2 flag, and passes
 * both to VintasoftBridge.Scan with a temporary destination path. Without "scan", "savescanners"
 * writes the bridge's scanner list to Scanners.ini. Failing that, "pagesizes" writes the page
 * sizes of the selected scanner. Both of these then set the status entry in ScanStatus.ini to 0.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ElveRio;
using System.Drawing;
using System.Drawing.Imaging;
using Vintasoft.Twain;
using System.Windows.Forms;
using TWLogging;
using TwainConsoleDemo;

namespace GartaVex
{
    class Program
    {
        /// <summary>
        /// Arguments are matched exactly and in any order. The flags are then checked with scan
        /// first, then savescanners, then pagesizes, so only one task runs even when several are
        /// given. Unknown arguments are ignored, and with no recognised argument no task runs.
        /// </summary>
        static void Main(string[] args)
        {

            bool perform_scan = false;
            bool save_scanners = false;
            bool grab_pagesizes = false;
            bool getcaps = false;


            //check cmd arguments
            foreach (string arg in args)
            {
                if (arg == "scan")
                {
                    perform_scan = true;
                }
                else if (arg == "savescanners")
                {
                    save_scanners = true;
                }
                else if (arg == "pagesizes")
                {
                    grab_pagesizes = true;
                }
                else if (arg == "getcaps")
                {
                    getcaps = true;
                }

            }
            //ini for updates
            string IniDIR = Functions.profilelocation("");
            // Both INI files sit in the folder returned by Functions.profilelocation;
            // ScanStatus.ini carries the status value, and Scanners.ini the scanner list and
            // selection.
            IniFile INIStatus = new IniFile(IniDIR + "ScanStatus.ini");
            IniFile INI_Scanners = new IniFile(IniDIR + "Scanners.ini");


            //create scanner bridge
            VintasoftBridge vintasoftBridge = new VintasoftBridge();
            if (perform_scan == true)
            {

                TWLog.Instance.Debug("ScanOptions: 1", LogLevel.INFO, true);
                ScanOptions scanOptions = new ScanOptions();
                // The DeviceSettings defaults are overwritten field by field below, so any field
                // not copied keeps its initializer value.
                DeviceSettings vintasoftSetting = new DeviceSettings();
                TWLog.Instance.Debug("ScanOptions: 2", LogLevel.INFO, true);
                //assign scanner options
                vintasoftSetting.ADF = scanOptions.ADF;
                vintasoftSetting.ADFSetup = scanOptions.adfsetup;
                vintasoftSetting.Ask = scanOptions.Ask;
                vintasoftSetting.AutoBrightness = scanOptions.AutoBrightness;
                vintasoftSetting.AutoCrop = scanOptions.AutoCrop;
                vintasoftSetting.Brightness = scanOptions.Brightness;
                vintasoftSetting.BrightnessSetup = scanOptions.brightnesssetup;
                vintasoftSetting.Color = scanOptions.Color;
                vintasoftSetting.ColorSetup = scanOptions.colorsetup;
                vintasoftSetting.Contrast = scanOptions.Contrast;
                vintasoftSetting.ContrastSetup = scanOptions.contrastsetup;
                vintasoftSetting.DataSourceCompression = scanOptions.DataSourceCompression;
                vintasoftSetting.Compression = scanOptions.Compression;
                vintasoftSetting.PDFCompression = scanOptions.PDFCompressionINI;                
                vintasoftSetting.DataSourceNoUI = scanOptions.Datasourcenoui;
                vintasoftSetting.DSAsk = scanOptions.DSAsk;
                vintasoftSetting.Duplex = scanOptions.duplex;
                vintasoftSetting.DuplexSetup = scanOptions.duplexsetup;
                vintasoftSetting.Format = scanOptions.Format;
                vintasoftSetting.Invert = scanOptions.Invert;
                vintasoftSetting.PageSize = scanOptions.PSize;
                vintasoftSetting.PaperSizeSetup = scanOptions.papersizesetup;
                vintasoftSetting.RegionSetup = scanOptions.regionsetup;
                vintasoftSetting.RegionSetupDriver = scanOptions.regionsetupdriver;
                vintasoftSetting.Resolution = scanOptions.Resolution;
                vintasoftSetting.ResolutionSetup = scanOptions.resolutionsetup;
                vintasoftSetting.ShowUI = scanOptions.ShowUI;
                vintasoftSetting.SkipIfBlank = scanOptions.SkipIfBlank;
                vintasoftSetting.Threshold = scanOptions.Threshold;
                vintasoftSetting.ThresholdSetup = scanOptions.thresholdsetup;
                vintasoftSetting.JpegQuality = scanOptions.Quality;
                //update region to scoptions
                vintasoftSetting.regionTop = scanOptions.GetIniScanRegion("top");
                vintasoftSetting.regionBottom = scanOptions.GetIniScanRegion("bottom");
                vintasoftSetting.regionLeft = scanOptions.GetIniScanRegion("left");
                vintasoftSetting.regionRight = scanOptions.GetIniScanRegion("right");

                TWLog.Instance.Debug("ScanOptions: 3", LogLevel.INFO, true);

                //TWAIN2 or TWAIN1
                vintasoftSetting.IsTwain2Compatible = Functions.DSM();

                //get temp filename
                string dest = Functions.tempfile("");

                TWLog.Instance.Debug("Scan using scanner: " + scanOptions.ScannerName, LogLevel.INFO, true);
                // Scan receives the scanner name, the filled settings and the temporary path from
                // Functions.tempfile.
                vintasoftBridge.Scan(scanOptions.ScannerName, vintasoftSetting, dest);

            }
            else
            {

                if (save_scanners == true)
                {

                    //save to INI
                    List<string> lscanners = vintasoftBridge.GetScannerList();

                    // The previously selected scanner name, or empty if none is stored.
                    string lscanners_lstr = INI_Scanners.IniReadValue("Scanners", "Last", "");

                    bool found_default = false;
                    // Writes the entries Scanner0 to ScannerN-1. Count is rewritten on each pass,
                    // so it ends at the list length; for example, three scanners leave Count at 3.
                    for (int i = 0; i < lscanners.Count; i++)
                    {
                        INI_Scanners.IniWriteValue("Scanners", "Scanner" + i, lscanners[i]);
                        INI_Scanners.IniWriteValue("Scanners", "Count", (1 + i).ToString());

                        if (found_default == false)
                        {
                            if (lscanners[i] == lscanners_lstr)
                            {
                                found_default = true;
                            }
                        }
                    }
                    // If the stored Last scanner is no longer listed, Last becomes the first
                    // listed scanner, or empty when none are found.
                    if (found_default == false)
                    {
                        if (lscanners.Count > 0)
                        {
                            INI_Scanners.IniWriteValue("Scanners", "Last", lscanners[0]);
                        }
                        else
                        {
                            INI_Scanners.IniWriteValue("Scanners", "Last", "");
                        }
                    }

                    //check to create at leaast
                    if (lscanners.Count == 0)
                    {
                        // The loop writes no Count for an empty list, so Count is written as 0
                        // here.
                        INI_Scanners.IniWriteValue("Scanners", "Count", "0");
                    }

                    //save status
                    INIStatus.IniWriteValue("status", "info", "0");
                }
                else
                {
                    if (grab_pagesizes == true)
                    {
                        //get pagesizes 
                        string curscanner = INI_Scanners.IniReadValue("SelectedScanner", "scanner", "");
                        // Any "?" in the stored name is turned into "®" before the name is passed
                        // to GetScannerPageSizes.
                        if (curscanner.Contains("?")) { curscanner = curscanner.Replace("?", "®"); }
                        string ps_list = vintasoftBridge.GetScannerPageSizes(curscanner);
                        // The page sizes are stored as one string under SelectedScanner, in
                        // whatever form GetScannerPageSizes returns them.
                        INI_Scanners.IniWriteValue("SelectedScanner", "pagesizes", ps_list);

                        //save status
                        INIStatus.IniWriteValue("status", "info", "0");
                    }
                }
            }

        }


    }
}
