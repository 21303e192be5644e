/*
 * Drives TWAIN scanners through the Vintasoft library. Scan opens a device manager and a device,
 * runs one or more acquisition batches, encodes and saves each page into a directory, and records
 * the outcome in ScanStatus.ini and Scanners.ini in the profile folder. GetScannerList and
 * GetScannerPageSizes each open a short-lived device manager to read product names or page sizes.
 * Every method closes what it opened in a finally block. While pages arrive, the device's progress
 * event drives a static counter that Scan resets after each page, and progress text is passed to
 * the registry through Functions.ScanningUpdate.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

using Vintasoft.Twain;
using Vintasoft.Twain.ImageEncoders;

using TWLogging;

namespace ElveRio
{
    public class VintasoftBridge
    {
        /// <summary>
        /// Progress threshold shared by all instances. The progress handler only acts when the
        /// reported percentage is above it, then raises it by 5. Scan sets it back to 0 after each
        /// page and after ScanFinished, so the next page starts from 0.
        /// </summary>
        private static int imageAcquiringProgress;

        /// <summary>
        /// Registers the Vintasoft library through a TwainGlobalSettings instance, so it runs each
        /// time a bridge is constructed, before any device work.
        /// </summary>
        public VintasoftBridge()
        {
            TwainGlobalSettings settings = new TwainGlobalSettings();

            settings.Register("Registered User", "registration@vendor.example", "YOUR-VINTASOFT-REGISTRATION-CODE");
        }

        /// <summary>
        /// Scans from the named scanner, or from the default device when no device has that name,
        /// into directoryForImages. The outer loop runs one acquisition batch per pass and repeats
        /// only while bFinish is false. bFinish starts from the Ask or DSAsk setting, and a "No" to
        /// the "scan more pages?" prompt sets it. The inner loop pumps AcquireModal until it
        /// reports NotAcquiring, and handles each state on the way: saving a page, or writing
        /// status codes to ScanStatus.ini. Any exception is logged and recorded as info=3, and the
        /// finally block closes the device before the manager.
        /// </summary>
        public void Scan(string scannerName, DeviceSettings deviceSettings, string directoryForImages)
        {
            DeviceManager deviceManager = null;
            Device currentDevice = null;
            // Start value only. It is always overwritten before the outer loop tests it.
            bool bFinish = true;
            // Counts saved JPEG pages only. It names JPEG files and is written as "copies" to the
            // status file.
            int imageCounter = 0;
           
            // Kept across pages. On the "Auto" path, a DataSourceCompression matching none of the
            // three known values leaves the previous page's value in place.
            String fileFormat = "";

            // profilelocation returns the AppData TSScan folder with a trailing backslash, so file
            // names are appended directly.
            string scanSettingsPath = TwainConsoleDemo.Functions.profilelocation("");

            IniFile obj_status = new IniFile(scanSettingsPath + "ScanStatus.ini");
            IniFile obj_scanners = new IniFile(scanSettingsPath + "Scanners.ini");

            try
            {
                //open DeviceManager
                deviceManager = new DeviceManager();
                deviceManager.ApplicationProductName = "QuaroRio TSScan";
                deviceManager.IsTwain2Compatible = deviceSettings.IsTwain2Compatible;
                // The product name and TWAIN 2 compatibility flag are set before Open so that they
                // apply to this session.
                deviceManager.Open();

                TWLog.Instance.Debug("Opened device manager.", LogLevel.INFO, true);

                // Each '?' becomes '®' before the lookup, so a name stored with '?' where '®'
                // belongs still matches the product name.
                if (scannerName.Contains("?")) scannerName = scannerName.Replace("?","®");

                currentDevice = deviceManager.Devices.Find(scannerName);

                if (currentDevice == null)
                {
                    // Fallback when no device has the name. A nonexistent name therefore scans
                    // from the system's default source, not failing.
                    currentDevice = deviceManager.DefaultDevice;
                }

                if (currentDevice.State == DeviceState.Closed)
                {
                    currentDevice.Open();
                }

                TWLog.Instance.Debug("Opened device: " + currentDevice.Info.ProductName, LogLevel.INFO, true);

                // Progress events for each page go to CurrentDevice_ImageAcquiringProgress, which
                // throttles them and writes them to the registry.
                currentDevice.ImageAcquiringProgress += new System.EventHandler<ImageAcquiringProgressEventArgs>(CurrentDevice_ImageAcquiringProgress);

                AcquireModalState state = AcquireModalState.NotAcquiring;

                // Counts pages that passed the blank test. It is never reset within Scan, so "copy
                // == 0" below holds only until the first page of the whole call is saved.
                int copy = 0;
                // Start value, e.g. "image00.pdf". ScanFinished writes this name to the status
                // file if no page has been saved by then.
                string filename = System.IO.Path.Combine(directoryForImages, "image0" + copy + "." + deviceSettings.Format) ;

                // Passed by ref, so the settings method can replace the device reference used from
                // here on.
                deviceSettings.InitializeDeviceSettings(ref currentDevice);

                do
                {
                    TWLog.Instance.Debug("Engine 3 -> deviceSettings.DataSourceNoUI: " + deviceSettings.DataSourceNoUI.ToString(), LogLevel.INFO, true);
                    TWLog.Instance.Debug("Engine 3 -> deviceSettings.DSAsk: " + deviceSettings.DSAsk.ToString(), LogLevel.INFO, true);
                    TWLog.Instance.Debug("Engine 3 -> deviceSettings.Ask: " + deviceSettings.Ask.ToString(), LogLevel.INFO, true);
                    TWLog.Instance.Debug("Engine 3 -> deviceSettings.Compression: " + deviceSettings.Compression, LogLevel.INFO, true);
                    TWLog.Instance.Debug("Engine 3 -> deviceSettings.PDFCompression: " + deviceSettings.PDFCompression, LogLevel.INFO, true);
                    TWLog.Instance.Debug("Engine 3 -> deviceSettings.Resolution: " + deviceSettings.Resolution, LogLevel.INFO, true);
                    TWLog.Instance.Debug("Engine 3 -> deviceSettings.ResolutionSetup: " + deviceSettings.ResolutionSetup.ToString(), LogLevel.INFO, true);
                    TWLog.Instance.Debug("Engine 3 -> deviceSettings.GetTiffCompression: " + deviceSettings.GetTiffCompression(), LogLevel.INFO, true);
                    TWLog.Instance.Debug("Engine 3 -> deviceSettings.GetPdfImageCompression: " + deviceSettings.GetPdfImageCompression(), LogLevel.INFO, true);
                    TWLog.Instance.Debug("Engine 3 -> deviceSettings.DataSourceCompression: " + deviceSettings.DataSourceCompression, LogLevel.INFO, true);
                    TWLog.Instance.Debug("Engine 3 -> currentDevice.TransferMode: " + currentDevice.TransferMode, LogLevel.INFO, true);
                    
                    // Chooses the flag that decides whether to offer another batch: DSAsk when the
                    // data source runs without its UI, Ask otherwise. For example, with
                    // DataSourceNoUI=false and Ask=true, bFinish is false and the prompt appears
                    // after the batch.
                    if (deviceSettings.DataSourceNoUI)                        
                    {
                        bFinish = !deviceSettings.DSAsk;
                    }
                    else
                    {
                        bFinish = !deviceSettings.Ask;

                        if (!bFinish)
                        {
                            try
                            {
                                // Only when another batch may follow. If the device has been
                                // closed, it is reopened and the settings are applied again before
                                // AcquireModal. A TwainDeviceException here only shows a warning,
                                // and the batch still goes on.
                                if (currentDevice.State == DeviceState.Closed)
                                {
                                    currentDevice.Open();
                                    deviceSettings.InitializeDeviceSettings(ref currentDevice);
                                }

                            }
                            catch (TwainDeviceException f)
                            {
                                System.Windows.Forms.MessageBox.Show("Exception while scanning. Message: " + f.Message + Environment.NewLine + "Stack Trace: " + f.StackTrace, "TSScan Client - Engine 3", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Warning);
                            }
                        }
                    }

                    do
                    {

                    // Each call advances the modal acquisition by one step and returns its state.
                    // The loop ends when the state returns to NotAcquiring.
                    state = currentDevice.AcquireModal();

                        switch (state)
                    {
                        case AcquireModalState.ImageAcquired:
                            TWLog.Instance.Debug("Engine 3 -> ImageAcquired", LogLevel.INFO, true);

                            //Encode image if necessary
                            object encoderSettings = null;

                            // Brightness and contrast are adjusted in software only when the
                            // driver UI is hidden, auto brightness is off, brightness setup is on,
                            // and the page is not 1-bit black and white.
                            if (!deviceSettings.ShowUI && !deviceSettings.AutoBrightness && deviceSettings.BrightnessSetup && (currentDevice.AcquiredImage.ImageInfo.PixelType != PixelType.BlackWhite))
                            {
                                TWLog.Instance.Debug("Engine 3 -> ImageAcquired -> ChangeBrightness and ChangeContrast ", LogLevel.INFO, true);
                                currentDevice.AcquiredImage.ChangeBrightness(deviceSettings.Brightness);
                                currentDevice.AcquiredImage.ChangeContrast(deviceSettings.Contrast);
                            }

                            //encode and save image based on format setting
                            TWLog.Instance.Debug("Engine 3 -> ImageAcquired -> deviceSettings.Format: " + deviceSettings.Format + ", deviceSettings.DataSourceCompression: " + deviceSettings.DataSourceCompression, LogLevel.INFO, true);

                            // "Auto" picks the file type from the page itself. 1-bit pages become
                            // Group4 multi-page TIFF. Other pages follow DataSourceCompression:
                            // "JPG" gives a JPEG file, "JPG(in TIFF)" gives an old-style JPEG
                            // TIFF, and "NONE" gives an uncompressed TIFF.
                            if (deviceSettings.Format.Equals("Auto"))
                            {
                                if (currentDevice.AcquiredImage.ImageInfo.PixelType == PixelType.BlackWhite)            // 1-bit (tif)
                                {
                                    fileFormat = "tif";

                                    TwainTiffEncoderSettings tempSettings = new TwainTiffEncoderSettings();
                                    
                                    tempSettings.TiffCompression = TiffCompression.Group4;
                                    tempSettings.JpegQuality = deviceSettings.JpegQuality;
                                    tempSettings.TiffMultiPage = true;

                                    encoderSettings = tempSettings;
                                }
                                else
                                {
                                    TWLog.Instance.Debug("Engine 3 -> ImageAcquired -> deviceSettings.DataSourceCompression: " + deviceSettings.DataSourceCompression, LogLevel.INFO, true);
                                    if (deviceSettings.DataSourceCompression.Equals("JPG"))         // jpeg (jpg)
                                    {
                                        fileFormat = "jpg";

                                        TwainJpegEncoderSettings tempSettings = new TwainJpegEncoderSettings();
                                        tempSettings.JpegQuality = deviceSettings.JpegQuality;

                                        encoderSettings = tempSettings;
                                    }
                                    else if (deviceSettings.DataSourceCompression.Equals("JPG(in TIFF)")) // jpeg + old style (tif)
                                    {
                                        fileFormat = "tif";

                                        TwainTiffEncoderSettings tempSettings = new TwainTiffEncoderSettings();
                                        tempSettings.JpegQuality = deviceSettings.JpegQuality;
                                        tempSettings.TiffCompression = TiffCompression.JpegOldStyle;
                                        tempSettings.TiffMultiPage = true;

                                        encoderSettings = tempSettings;
                                    }
                                    else if (deviceSettings.DataSourceCompression.Equals("NONE"))                       // tiffuncompressed (tif)
                                    {
                                        fileFormat = "tif";

                                        TwainTiffEncoderSettings tempSettings = new TwainTiffEncoderSettings();
                                        tempSettings.JpegQuality = deviceSettings.JpegQuality;
                                        tempSettings.TiffCompression = TiffCompression.Uncompressed;
                                        tempSettings.TiffMultiPage = true;

                                        encoderSettings = tempSettings;
                                    }
                                }

                                TWLog.Instance.Debug("Engine 3 -> ImageAcquired -> fileFormat: " + fileFormat, LogLevel.INFO, true);
                            }
                            else
                            {
                                // A fixed format is used as the extension as-is. "tif" and "pdf"
                                // get multi-page encoders, so later pages are appended to the same
                                // file name.
                                fileFormat = deviceSettings.Format;

                                if (deviceSettings.Format.Equals("jpg"))                                                // jpeg (jpg)
                                {
                                    TwainJpegEncoderSettings tempSettings = new TwainJpegEncoderSettings();
                                    tempSettings.JpegQuality = deviceSettings.JpegQuality;

                                    encoderSettings = tempSettings;

                                    TWLog.Instance.Debug("Engine 3 -> ImageAcquired -> using jpeg encoder", LogLevel.INFO, true);
                                }
                                else if (deviceSettings.Format.Equals("tif") || deviceSettings.Format.Equals("pdf"))   // tif or pdf
                                {
                                    // 1-bit pages get Mono PDF compression or Group4 TIFF. Other
                                    // pixel types use the compression the settings object derives
                                    // for PDF or TIFF.
                                    if (currentDevice.AcquiredImage.ImageInfo.PixelType == PixelType.BlackWhite)        // ccitt4 (tif) or pdf
                                    {
                                        if (deviceSettings.Format.Equals("pdf"))
                                        {
                                            TwainPdfEncoderSettings tempSettings = new TwainPdfEncoderSettings();
                                            tempSettings.PdfImageCompression = PdfImageCompression.Mono;
                                            tempSettings.PdfDocumentInfo.Creator = "QuaroRio TSScan";
                                            tempSettings.PdfMultiPage = true;
                                            tempSettings.JpegQuality = deviceSettings.JpegQuality;

                                            encoderSettings = tempSettings;

                                            TWLog.Instance.Debug("Engine 3 -> ImageAcquired -> using pdf encoder", LogLevel.INFO, true);
                                        }
                                        else
                                        {
                                            TwainTiffEncoderSettings tempSettings = new TwainTiffEncoderSettings();
                                            tempSettings.TiffCompression = TiffCompression.Group4;
                                            tempSettings.TiffMultiPage = true;
                                            tempSettings.JpegQuality = deviceSettings.JpegQuality;

                                            encoderSettings = tempSettings;

                                            TWLog.Instance.Debug("Engine 3 -> ImageAcquired -> using tif encoder", LogLevel.INFO, true);
                                        }
                                    }
                                    else // gray, color, palette, custom
                                    {
                                        if (deviceSettings.Format.Equals("pdf"))                                        // pdf
                                        {
                                            TwainPdfEncoderSettings tempSettings = new TwainPdfEncoderSettings();
                                            tempSettings.PdfImageCompression = deviceSettings.GetPdfImageCompression();
                                            tempSettings.PdfDocumentInfo.Creator = "QuaroRio TSScan";
                                            tempSettings.PdfMultiPage = true;
                                            tempSettings.JpegQuality = deviceSettings.JpegQuality;

                                            encoderSettings = tempSettings;

                                            TWLog.Instance.Debug("Engine 3 -> ImageAcquired -> using pdf encoder", LogLevel.INFO, true);
                                        }
                                        else if (deviceSettings.Format.Equals("tif"))                                   // tif
                                        {
                                            TwainTiffEncoderSettings tempSettings = new TwainTiffEncoderSettings();
                                            
                                            tempSettings.TiffCompression = deviceSettings.GetTiffCompression();

                                            
                                            tempSettings.TiffMultiPage = true;
                                            tempSettings.JpegQuality = deviceSettings.JpegQuality;

                                            encoderSettings = tempSettings;

                                            TWLog.Instance.Debug("Engine 3 -> ImageAcquired -> using tif encoder (1) -> " + tempSettings.TiffCompression, LogLevel.INFO, true);
                                        }
                                    }
                                }

                            }


                            bool blank = false;

                            // The blank test runs only when SkipIfBlank is set, with a fixed 0.02
                            // threshold passed to IsBlank.
                            if (deviceSettings.SkipIfBlank)
                            {
                                blank = currentDevice.AcquiredImage.IsBlank(0.02f);
                            }

                            // Non-blank pages are always saved. A blank page is saved only while
                            // copy is 0, so the first page of the call is kept even if it is
                            // blank.
                            if (!blank || (blank && copy == 0))
                            {
                                copy ++;
                                // The JPEG counter goes up only for a page that is saved, so JPEG
                                // files are numbered from 1 and each page gets its own file.
                                if (fileFormat.Equals("jpg")) imageCounter++;
                                //encode image in filename
                                filename = System.IO.Path.Combine(directoryForImages, "Image0" + imageCounter + "." + deviceSettings.Format);
                                // Replaces the Format extension with the chosen type, e.g.
                                // "Image00.Auto" becomes "Image00.tif". For TIFF and PDF,
                                // imageCounter stays 0, so every page goes to the same name. JPEG
                                // pages get Image01.jpg, Image02.jpg and so on.
                                filename = System.IO.Path.ChangeExtension(filename, fileFormat);

                                //autocrop when scanning single image
                                if (deviceSettings.AutoCrop && !deviceSettings.ShowUI)
                                {
                                    // Cleanup runs only when AutoCrop is set and the driver UI is
                                    // hidden, in this order: despeckle, then deskew, then border
                                    // detection.
                                    currentDevice.AcquiredImage.Despeckle(8,25,30,400);
                                    currentDevice.AcquiredImage.Deskew(BorderColor.White, 5, 5);

                                    currentDevice.AcquiredImage.DetectBorder(5);
                                }

                                if (deviceSettings.Invert)
                                {
                                    currentDevice.AcquiredImage.Invert();
                                }


                                // Saves the image with the chosen encoder settings. info=0 then
                                // marks that at least one page has been written.
                                currentDevice.AcquiredImage.Save(filename, (TwainImageEncoderSettings)encoderSettings);

                                obj_status.IniWriteValue("status", "info", "0");

                            }

                            // Resets the progress threshold so the next page's progress is
                            // reported from 0.
                            imageAcquiringProgress = 0;

                            break;

                        // info=1 marks a finished scan. The last file name and the JPEG count are
                        // stored, and the device's product name is recorded as the last scanner in
                        // Scanners.ini.
                        case AcquireModalState.ScanFinished:

                            obj_status.IniWriteValue("status", "info", "1");
                            obj_status.IniWriteValue("status", "filename", filename);
                            obj_status.IniWriteValue("status", "copies", imageCounter.ToString());

                            imageAcquiringProgress = 0;

                            obj_scanners.IniWriteValue("Scanners", "Last", currentDevice.Info.ProductName);

                            break;
                        // info=2 marks a cancel. Setting bFinish stops the outer loop, so no "scan
                        // more" prompt follows.
                        case AcquireModalState.ScanCanceled:

                            TWLog.Instance.Debug("Engine 3 -> ScanCanceled", LogLevel.INFO, true);


                            obj_status.IniWriteValue("status", "info", "2");
                            obj_status.IniWriteValue("status", "copies", imageCounter.ToString());

                            bFinish = true;

                            break;

                        case AcquireModalState.UserInterfaceClosed:

                            TWLog.Instance.Debug("Engine 3 -> UserInterfaceClosed", LogLevel.INFO, true);

                            // Closing the UI writes info=2 only if the status is not already 1, so
                            // a finished scan is not overwritten by the UI closing afterwards.
                            string info = obj_status.IniReadValue("status", "info", "");

                            if (!info.Equals("1"))
                            {
                                obj_status.IniWriteValue("status", "info", "2");
                            }

                            break;

                        // info=3 marks a failed scan. The JPEG count is stored and no further
                        // batch is offered.
                        case AcquireModalState.ScanFailed:

                            TWLog.Instance.Debug("Engine 3 -> ScanFailed", LogLevel.INFO, true);

                            obj_status.IniWriteValue("status", "info", "3");
                            obj_status.IniWriteValue("status", "copies", imageCounter.ToString());

                            bFinish = true;
 
                            break;

                        default: break;
                    }

                    } while (state != AcquireModalState.NotAcquiring);


                    // Reached only when Ask or DSAsk allowed more batches and no cancel or failure
                    // ended this one. The prompt uses a top-most message box so it appears above
                    // other windows.
                    if (!bFinish)
                    {
                        if (TSScan_Server.TopMostMessageBox.Show("Would you like to scan more pages?", "TSScan Question", MessageBoxButtons.YesNo) == DialogResult.No) bFinish = true;
                    }

                } while (!bFinish);
            }

            catch (Exception f)
            {
                // Any exception, including a failed Open or a null device, is logged. The message
                // is stored under "error" along with info=3, and the finally block still closes
                // the device and manager.
                TWLog.Instance.Debug("Exception while scanning. Message: " + f.Message + Environment.NewLine + "Stack trace: " + f.StackTrace, LogLevel.INFO, true);

                obj_status.IniWriteValue("status", "error", f.Message);
                obj_status.IniWriteValue("status", "info", "3");
            }

            finally
            {
                // The device is closed before the manager that owns it. Both are checked for null
                // because the exception may occur before either is created.
                if ((currentDevice != null) && (currentDevice.State != DeviceState.Closed))
                    currentDevice.Close();

                if ((deviceManager != null) && (deviceManager.State != DeviceManagerState.Closed))
                    deviceManager.Close();
            }
        }

        /// <summary>
        /// Throttles progress reports. The threshold rises by only 5 per accepted event. For
        /// example, with the threshold at 0, progress 3 is reported and the threshold becomes 5.
        /// Progress 4 is then skipped, and progress 6 is reported and raises the threshold to 10.
        /// DoEvents keeps the UI message loop running during the modal scan.
        /// </summary>
        private void CurrentDevice_ImageAcquiringProgress(object sender, ImageAcquiringProgressEventArgs e)
        {

            if (int.Parse(e.Progress.ToString()) > imageAcquiringProgress)
            {
                imageAcquiringProgress = imageAcquiringProgress + 5;

                TwainConsoleDemo.Functions.ScanningUpdate(e.Progress.ToString());

                Application.DoEvents();
            }
        }

        /// <summary>
        /// Opens a manager with default settings and returns the product names in device-collection
        /// order. On any exception, a warning box is shown and the names gathered so far are
        /// returned, which may be an empty list.
        /// </summary>
        public List<string> GetScannerList()
        {
            List<string> result = new List<string>();

            DeviceManager deviceManager = null;

            try
            {
                deviceManager = new DeviceManager();

                deviceManager.Open();
                
                DeviceCollection devices = deviceManager.Devices;

                for (int iDeviceIndex = 0; iDeviceIndex < devices.Count; iDeviceIndex++)
                {
                    result.Add(devices[iDeviceIndex].Info.ProductName);
                }

            }

            catch (Exception errMessage)
            {
                System.Windows.Forms.MessageBox.Show("Exception while retrieving scanner list. Message: " + errMessage.Message, "TSScan Client - Engine 3", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Warning);
            }

            finally
            {
                if ((deviceManager != null) && (deviceManager.State != DeviceManagerState.Closed))
                    deviceManager.Close();
            }

            return result;
        }

        /// <summary>
        /// Returns the current page size first, followed by every other supported size, each ending
        /// in '!'. For example, with current size A4 and support for A4 and Letter, it returns
        /// "A4!Letter!". There is no fallback to the default device. Any exception shows a warning
        /// and returns the text built so far, "" if it failed before the current size was read.
        /// </summary>
        public string GetScannerPageSizes(string scannerName)
        {
            string result = "";
            DeviceManager deviceManager = null;
            Device currentDevice = null;

            try
            {
                deviceManager = new DeviceManager();
                deviceManager.Open();

                if (scannerName.Contains("?")) scannerName = scannerName.Replace("?", "®");

                currentDevice = deviceManager.Devices.Find(scannerName);

                if (currentDevice.State == DeviceState.Closed)
                {
                    currentDevice.Open();
                }

                result = currentDevice.PageSize.ToString() + "!";

                foreach (var pagesize in currentDevice.GetSupportedPageSizes())
                {
                    if (pagesize != currentDevice.PageSize)
                    {
                        result = result + pagesize.ToString() + "!";
                    }
                }

            }

            catch (Exception errMessage)
            {
                System.Windows.Forms.MessageBox.Show("Exception retrieving scanner settiong. Message: " + errMessage.Message, "TSScan Client - Engine 3", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Warning);
            }

            finally
            {
                if ((currentDevice != null) && (currentDevice.State != DeviceState.Closed))
                    currentDevice.Close();

                if ((deviceManager != null) && (deviceManager.State != DeviceManagerState.Closed))
                    deviceManager.Close();
            }

            return result;
        }
    }
}
