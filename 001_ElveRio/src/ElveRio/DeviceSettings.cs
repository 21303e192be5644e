/*
 * Holds the scan options for one acquisition and pushes them onto an opened TWAIN Device. A caller
 * fills the public fields and then calls InitializeDeviceSettings. That method checks each
 * capability against what the device reports, through the private IsResolutionSupported,
 * IsPageSizeSupported, IsPixelTypeSupported and HasFeeder helpers, before setting it. It logs
 * failures instead of rethrowing them, so one rejected capability does not stop the rest.
 * GetScanRegion and GetScanRegionDriver turn the region fields into a layout rectangle.
 * GetTiffCompression and GetPdfImageCompression map the Compression and PDFCompression strings to
 * encoder enums for saving.
 */
using System;
using Vintasoft.Twain;
using Vintasoft.Twain.ImageEncoders;
using System.Drawing;
using Vintasoft.Twain.ImageFilters;
using System.Xml.Serialization;
using Vintasoft.Twain.ImageEncoders.PdfEncoder;
using Vintasoft.Twain.ImageEncoders.JpegEncoder;
using TWLogging;
using TwainConsoleDemo;


namespace ElveRio
{
    /// <summary>
    /// Settings holder whose field initializers act as defaults when a caller does not overwrite
    /// them, such as 300 resolution, black-and-white pixels and the flatbed source.
    /// </summary>
    public class DeviceSettings
    {

        public DeviceSettings()
        {

        }

        public int Brightness=0;
        public int Contrast=0;
        public string Format = "Auto";
        public bool Ask=false;
        public bool DSAsk=false;
        public bool DataSourceNoUI=false;
        /// <summary>
        /// Must be assigned before GetTiffCompression is called, because it has no initializer and
        /// the mapping calls Equals on it; the same holds for PDFCompression and
        /// GetPdfImageCompression.
        /// </summary>
        public string Compression { get; internal set; }
        public string PDFCompression { get; internal set; }
        public string DataSourceCompression = "";
        public int Resolution=300;
        public bool AutoBrightness=false;
        public bool AutoCrop=false;
        public bool ShowUI=false;
        public bool Invert=false;
        public bool SkipIfBlank=false;
        public PageSize PageSize = PageSize.USLetter;
        public bool ADFSetup=false;
        public bool BrightnessSetup=false;
        public bool ColorSetup=false;
        public bool DuplexSetup=false;
        public bool ResolutionSetup=false;
        public bool PaperSizeSetup=false;
        public bool ContrastSetup=false;
        public bool RegionSetup=false;
        public bool RegionSetupDriver=false;
        public bool ThresholdSetup=false;
        /// <summary>
        /// A value of 128 leaves the device threshold unchanged; InitializeDeviceSettings scales
        /// and applies other values only when Color is BW.
        /// </summary>
        public int Threshold=128;
        /// <summary>
        /// Matched by exact string in InitializeDeviceSettings against "Auto Detect", "Feeder" or
        /// "Flatbed"; any other text leaves the feeder's enabled state as the device has it.
        /// </summary>
        public string ADF="Flatbed";
        public PixelType Color = PixelType.BW;
        public bool Duplex=false;
        internal int JpegQuality = 100;
        internal bool IsTwain2Compatible = false;

        //region scoptions
        public float regionTop = 0f;
        /// <summary>
        /// Region edges, read by GetScanRegion, which scales them against the device layout, and by
        /// GetScanRegionDriver, which passes them as given.
        /// </summary>
        public float regionBottom = 0f;
        public float regionRight = 0f;
        public float regionLeft = 0f;

        /// <summary>
        /// Returns true on an exact match, or on the first listed resolution above the request,
        /// which it writes back into Resolution so the caller sets that value instead. For example,
        /// a request of 250 against [100, 200, 300, 600] sets Resolution to 300. If every listed
        /// value is lower, or the query throws, it returns false and Resolution stays as requested.
        /// The list is walked in the order the device reports it.
        /// </summary>
        private bool IsResolutionSupported(ref Device device, float resolution)
        {
            bool result = false;
            try
            {
                float[] resolutions = device.GetSupportedHorizontalResolutions().GetAsFloatArray();
                foreach (float supportedResolution in resolutions)
                {
                    if (supportedResolution == resolution)
                    {
                        result = true;
                        break;
                    }

                    if (supportedResolution > resolution)
                    {
                        this.Resolution = (int)supportedResolution;
                        result = true;
                        break;
                    }

                }
            }
            catch (Exception e) { result = false; }
            return result;
        }

        /// <summary>
        /// Looks only for an exact match in the device's page-size list; a TwainException gives
        /// false.
        /// </summary>
        private bool IsPageSizeSupported(ref Device device, PageSize pageSize)
        {
            bool result = false;
            try
            {
                PageSize[] pageSizes = device.GetSupportedPageSizes();
                foreach (PageSize supportedPageSize in pageSizes)
                {
                    if (supportedPageSize == pageSize)
                    {
                        result = true;
                        break;
                    }
                }
            }
            catch (TwainException) { result = false; }

            return result;
        }

        /// <summary>
        /// With ShowUI true, only the UI flag, DisableAfterAcquire and the transfer mode are set,
        /// and the driver dialog handles the rest. Otherwise each capability is set in its own try
        /// block that logs and continues, so later capabilities are still attempted after one
        /// fails.
        /// </summary>
        internal void InitializeDeviceSettings(ref Device currentDevice)
        {
            currentDevice.ShowUI = this.ShowUI;

            if (ShowUI == false)
            {

                if ((this.ResolutionSetup))
                {
                    // Resolution is read after the check, since the check may have raised it to
                    // the next supported value.
                    if (IsResolutionSupported(ref currentDevice, Resolution))
                    {
                        try
                        {
                            currentDevice.Resolution = new Resolution(Resolution, Resolution);
                        }
                        catch (TwainException e)
                        {                            
                            Functions.log(e.Message, "Set Resolution", currentDevice.Info.ProductName, Resolution.ToString());
                        }
                    }
                }

                // Page size is skipped when RegionSetup is on, so the page size and the region
                // layout are not both applied.
                if ((this.PaperSizeSetup) && !(this.RegionSetup))
                {

                    if (IsPageSizeSupported(ref currentDevice, PageSize))
                    {
                        try
                        {
                            currentDevice.PageSize = PageSize;
                        }
                        catch (TwainException e)
                        {
                            Functions.log(e.Message, "Set Page Size", currentDevice.Info.ProductName, PageSize.ToString());
                        }
                    }

                }

                // The threshold is touched only for black-and-white scans with a Threshold other
                // than the 128 default.
                if (this.Color == PixelType.BW && this.Threshold != 128)
                {
                    float[] tsupport = null;
                    
                    // Support is queried only on an opened device; a failure is logged and leaves
                    // tsupport null, so no threshold is set.
                    try { if (currentDevice.State == DeviceState.Opened && (currentDevice.GetSupportedThresholdValues() != null))
                {
                         tsupport = currentDevice.GetSupportedThresholdValues().GetAsFloatArray();
                    }
             

                    }
                    catch (Exception t) {

                        
                        TWLog.Instance.Debug("GetSupportedThresholdValues 1 exception, message: " + t.Message, LogLevel.INFO, true);
                        Functions.log(t.Message, "GetSupportedThresholdValues", currentDevice.Info.ProductName, PageSize.ToString());
                    }

                    if (tsupport != null)
                    {
                        // Scales Threshold by the count of supported threshold values divided by
                        // 256. For example, 256 values and Threshold 100 give 100, while 128
                        // values give 50.
                        float ts = (((float)tsupport.Length) / 256) * (float)this.Threshold;

                        try
                        {
                            // The scaled value is written only when the device currently reports a
                            // nonzero threshold.
                            if (currentDevice.Threshold != 0.0F)
                            {
                                currentDevice.Threshold = ts;
                            }
                        }
                        catch (Exception t1) {
                            TWLog.Instance.Debug("GetSupportedThresholdValues 2 exception, message: " + t1.Message, LogLevel.INFO, true);
                            Functions.log(t1.Message, "Get Set Threshold", currentDevice.Info.ProductName, PageSize.ToString());
                        }
                    }

                }


                // Duplex and feeder settings apply only when HasFeeder reports true; HasFeeder
                // returns false if its query throws.
                if (HasFeeder(ref currentDevice))
                {

                    if (Duplex)
                    {
                        try
                        {
                            // Duplex is enabled only when the device reports a duplex mode other
                            // than No; otherwise it is turned off even though Duplex was
                            // requested.
                            if (currentDevice.DocumentFeeder.DuplexMode != DuplexMode.No)
                            {
                                currentDevice.DocumentFeeder.DuplexEnabled = true;
                            }
                            else
                            {
                                currentDevice.DocumentFeeder.DuplexEnabled = false;
                            }
                        }
                        catch (TwainException e)
                        {
                            Functions.log(e.Message, "Set Get Duplex", currentDevice.Info.ProductName, "");
                        }
                    }
                    else
                    {
                        try
                        {
                            currentDevice.DocumentFeeder.DuplexEnabled = false;
                        }
                        catch (TwainException e)
                        {
                            Functions.log(e.Message, "Set False Duplex", currentDevice.Info.ProductName, "");
                        }
                    }

                    if (ADF.Equals("Auto Detect"))
                    {
                        try
                        {
                            // Auto Detect turns the feeder on only when paper is loaded and the
                            // source is not WIA; otherwise the feeder state is left alone.
                            if (currentDevice.DocumentFeeder.Loaded == true && currentDevice.Info.IsWIA == false)
                            {
                                currentDevice.DocumentFeeder.Enabled = true;

                                // A transfer count of -1 follows the TWAIN convention of accepting
                                // all available pages instead of a fixed number.
                                currentDevice.XferCount = -1;
                            }
                        }

                        catch (TwainException e)
                        {
                            Functions.log(e.Message, "Feeder Loaded", currentDevice.Info.ProductName, "");
                        }


                    }
                    else if (ADF.Equals("Feeder"))
                    {
                        try
                        {
                            currentDevice.DocumentFeeder.Enabled = true;
                            currentDevice.XferCount = -1;
                        }

                        catch (TwainException e)
                        {
                            Functions.log(e.Message, "Set Feeder Enabled", currentDevice.Info.ProductName, "");
                        }
                    }
                    else if (ADF.Equals("Flatbed"))
                    {
                        try
                        {
                            currentDevice.DocumentFeeder.Enabled = false;
                        }

                        catch (TwainException e)
                        {
                            Functions.log(e.Message, "Set Feeder Enabled", currentDevice.Info.ProductName, "");
                        }
                    }
                }

                // When ColorSetup is off, the pixel type is forced to RGB whatever Color holds;
                // when it is on, Color is set only if the device lists it.
                if (this.ColorSetup)
                {
                    if (IsPixelTypeSupported(ref currentDevice, this.Color))
                    {
                        try
                        {
                            currentDevice.PixelType = this.Color;
                        }
                        catch (TwainException e)
                        {
                            Functions.log(e.Message, "Set Color Mode", currentDevice.Info.ProductName, Color.ToString());
                        }
                    }
                }

                else
                {
                    try { currentDevice.PixelType = PixelType.RGB; }
                    catch (TwainException e)
                    {
                        Functions.log(e.Message, "Set Color Mode", currentDevice.Info.ProductName, Color.ToString());
                    }
                }
                try
                { currentDevice.ShowIndicators = false; }
                catch (TwainException) { }
                // RegionSetup and RegionSetupDriver are checked independently; if both are on, the
                // driver region is applied second and is the one left on the device.
                if ((this.RegionSetup))
                {
                    try
                    {
                        // The current layout is read first because GetScanRegion scales the region
                        // fields against its right and bottom edges.
                        RectangleF scr = GetScanRegion(currentDevice.ImageLayout.Get());
                        currentDevice.ImageLayout.Set(scr);
                    }

                    catch (TwainException e)
                    {
                        Functions.log(e.Message, "Set Image Layout", currentDevice.Info.ProductName, "");
                    }
                }

                if ((this.RegionSetupDriver))
                {
                    try
                    {
                        RectangleF rfScr = GetScanRegionDriver();
                        // The rectangle's Width and Height carry regionRight and regionBottom
                        // unchanged, as GetScanRegionDriver builds it.
                        currentDevice.ImageLayout.Set(rfScr.X, rfScr.Y, rfScr.Width, rfScr.Height);
                    }

                    catch (TwainException e)
                    {
                        Functions.log(e.Message, "Set Image Layout", currentDevice.Info.ProductName, "");
                    }
                }
            }
            //after option assignmentn
            currentDevice.DisableAfterAcquire = true;
            // Runs whether or not ShowUI is set; a rejected transfer mode is logged.
            try { currentDevice.TransferMode = TransferMode.Native; }
            catch (TwainException e)
            {
                Functions.log(e.Message, "Set TransferMode", currentDevice.Info.ProductName, "");
            }
        }


        /// <summary>
        /// Maps Compression by exact, case-sensitive match. "JPG" and "JPG(in TIFF)" both give
        /// Jpeg, and unrecognised text falls back to Auto, the same as "AUTO".
        /// </summary>
        public TiffCompression GetTiffCompression()
        {
            TiffCompression compression;

            if (this.Compression.Equals("JPG"))
            {
                compression = TiffCompression.Jpeg;
            }
            else if (this.Compression.Equals("JPG(in TIFF)"))
            {
                compression = TiffCompression.Jpeg;
            }
            else if (this.Compression.Equals("LZW"))
            {
                compression = TiffCompression.Lzw;
            }
            else if (this.Compression.Equals("NONE"))
            {
                compression = TiffCompression.Uncompressed;
            }
            else if (this.Compression.Equals("CCITT4FAX"))
            {
                compression = TiffCompression.CcittGroup4Fax;
            }
            else if (this.Compression.Equals("ZIP"))
            {
                compression = TiffCompression.Zip;
            }
            else if (this.Compression.Equals("AUTO"))
            {
                compression = TiffCompression.Auto;
            }
            else
            {
                compression = TiffCompression.Auto;
            }
            return compression;
        }

        /// <summary>
        /// Same mapping as GetTiffCompression, but it reads PDFCompression, and "ZIP" gives Flate.
        /// </summary>
        public PdfImageCompression GetPdfImageCompression()
        {
            PdfImageCompression compression;

            if (this.PDFCompression.Equals("JPG"))
            {
                compression = PdfImageCompression.Jpeg;
            }
            else if (this.PDFCompression.Equals("JPG(in TIFF)"))
            {
                compression = PdfImageCompression.Jpeg;
            }
            else if (this.PDFCompression.Equals("LZW"))
            {
                compression = PdfImageCompression.Lzw;
            }
            else if (this.PDFCompression.Equals("NONE"))
            {
                compression = PdfImageCompression.Uncompressed;
            }
            else if (this.PDFCompression.Equals("CCITT4FAX"))
            {
                compression = PdfImageCompression.CcittGroup4Fax;
            }
            else if (this.PDFCompression.Equals("ZIP"))
            {
                compression = PdfImageCompression.Flate;
            }
            else if (this.PDFCompression.Equals("AUTO"))
            {
                compression = PdfImageCompression.Auto;
            }
            else
            {
                compression = PdfImageCompression.Auto;
            }
            return compression;
        }

        /// <summary>
        /// Builds the rectangle straight from the region fields with no scaling: left and top
        /// become X and Y, and right and bottom become Width and Height.
        /// </summary>
        private RectangleF GetScanRegionDriver()
        {

            return new RectangleF(this.regionLeft, this.regionTop, this.regionRight, this.regionBottom);
        }

        /// <summary>
        /// Divides 216 by the layout's right edge and 279 by its bottom edge, then divides each
        /// region value by the matching factor. For example, layout.Right 108 gives rights 2, so
        /// regionLeft 20 becomes 10 and regionRight 100 becomes 50. Any exception yields an empty
        /// rectangle at the origin.
        /// </summary>
        private RectangleF GetScanRegion(RectangleF layout)
        {
            try
            {
                float left = 0;
                float top = 0;
                float bottom = 0;
                float right = 0;


                TWLog.Instance.Debug("GetScanRegion -> layout.Left: " + layout.Left + ", layout.Top: " + layout.Top + ", layout.Right: " + layout.Right + ", layout.Bottom: " + layout.Bottom, LogLevel.INFO, true);

                float rights = 216.0f / layout.Right;
                float bottoms = 279.0f / layout.Bottom;

                TWLog.Instance.Debug("GetScanRegion -> rights: " + rights + ", bottoms: " + bottoms, LogLevel.INFO, true);


                TWLog.Instance.Debug("GetScanRegion -> regionLeft: " + regionLeft + ", regionTop: " + regionTop + ", regionRight: " + regionRight + ", regionBottom: " + regionBottom, LogLevel.INFO, true);

                left = regionLeft / rights;
                top = regionTop / bottoms;
                right = regionRight / rights;
                bottom = regionBottom / bottoms;


                TWLog.Instance.Debug("GetScanRegion -> left: " + left + ", top: " + top + ", right: " + right + ", bottom: " + bottom, LogLevel.INFO, true);
                // FromLTRB takes edges, so the width is right minus left and the height is bottom
                // minus top.
                return RectangleF.FromLTRB(left, top, right, bottom);

            }
            catch (Exception k) { return new RectangleF(0.0f, 0.0f, 0.0f, 0.0f); }
        }

        /// <summary>
        /// Looks for an exact match in the device's pixel-type list; a TwainException leaves the
        /// result false.
        /// </summary>
        private bool IsPixelTypeSupported(ref Device currentDevice, PixelType color)
        {
            bool result = false; try
            {
                PixelType[] types = currentDevice.GetSupportedPixelTypes();
                foreach (PixelType type in types)
                {
                    if (type == color)
                    {
                        result = true;
                        break;
                    }
                }
            }
            catch (TwainException) { }
            return result;
        }

        /// <summary>
        /// A TwainException from the query is logged and treated as no feeder.
        /// </summary>
        private bool HasFeeder(ref Device currentDevice)
        {

            try { return currentDevice.HasFeeder; }
            catch (TwainException e)
            {
                Functions.log(e.Message, "Feeder Present", currentDevice.Info.ProductName, PageSize.ToString());
            }
            return false;

        }



    }
}
