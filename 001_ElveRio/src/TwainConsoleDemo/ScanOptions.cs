/*
 * Loads scanning preferences from a ScanOptions.ini file once, in the constructor, and exposes
 * them as properties and public setup flags. Each recognised ini value sets its field, and for
 * several settings also sets a matching setup flag, so callers can tell a configured value from a
 * built-in default. A missing or unrecognised value leaves the default in place. Some values are
 * kept in two forms: one for Vintasoft.Twain types and one as integer EZ codes. The ini handle is
 * kept in a field, so the scan-region methods can re-read the left, top, right and bottom keys on
 * each call and turn them into comma-decimal text for nl-NL parsing.
 */
using System;
using Vintasoft.Twain;
using System.Drawing;
using System.Globalization;
using TWLogging;

namespace TwainConsoleDemo
{
    /// <summary>
    /// Instances are fully populated by the constructor. Apart from the few setters, later edits to
    /// the ini file are seen only by the scan-region methods, which read it again.
    /// </summary>
    public class ScanOptions
    {
        /// <summary>
        /// Each flag starts false and becomes true only when the constructor (or ChechPagesize, for
        /// papersizesetup) finds a recognised value for its key, so false means the default field
        /// value is in effect.
        /// </summary>
        public bool adfsetup;
        public bool colorsetup;
        public bool duplexsetup;
        public bool resolutionsetup;
        public bool papersizesetup;
        public bool brightnesssetup;
        public bool contrastsetup;
        public bool regionsetup;
        public bool regionsetupdriver;
        public bool thresholdsetup;

        /// <summary>
        /// Kept after construction because GetScanregionDriver, GetIniScanRegion and GetScanRegion
        /// read the region keys again on every call.
        /// </summary>
        private TWLogging.IniFile ini;

        private string _compression = "";
        private string _PDFcompression = "";
        private string _DataSourceCompression;
        /// <summary>
        /// Static, so one value is shared by every ScanOptions instance; each new instance
        /// overwrites it, and the Resolution property returns this shared value.
        /// </summary>
        public static int _Resolution = 300;
        private int _Quality = 60;
        private int _Brightness;
        private int _EZBrightness;
        private int _EZContrast;
        private int _EZPageSize;
        private int _Contrast;
        /// <summary>
        /// Public fields that sit next to the read-only Deskew, Crop and Invert properties; the
        /// constructor only ever sets them to true, when the ini holds the matching word.
        /// </summary>
        public bool _Deskew = false;
        public bool _Crop = false;
        public bool _Invert = false;
        /// <summary>
        /// Never read from the ini, so EZTiffCompression always returns 100.
        /// </summary>
        private int _EZTiffCompression =100;
        private RectangleF _ScanRegion;
        private PixelType _Color;
        /// <summary>
        /// Stays USLetter unless ChechPagesize finds an enum member whose name equals the ini size
        /// value exactly.
        /// </summary>
        private PageSize _PSize = PageSize.USLetter;
        private bool _Datasourcenoui;
        private bool _Logging;
        private bool _Scan;
        private bool _Ask;
        private bool _DSAsk;
        private bool _OCR;
        private bool _ShowUI;
        private bool _Progress = false;
        private string _ScannerName = "";
        private string _ADF = "Flatbed";
        private string _Filename = "";
        private string _Format = "Auto";
        private bool _SkipIfBlank = false;
        private string _ResolutionName;
        private bool _duplex = false;
        private bool _AutoBrightness;
        private bool _AutoCrop;
        /// <summary>
        /// The constructor replaces this with the raw size value, which is an empty string when the
        /// key is missing, so this default does not survive construction.
        /// </summary>
        private string _RawPageSizeName = "Automatic";
        private int _Threshold = 128;
        /// <summary>
        /// Stays 1 when color is missing or unrecognised, while _Color keeps the default PixelType
        /// value rather than Gray, so the two can disagree whenever colorsetup is false.
        /// </summary>
        private int _EZColor = 1;

        /// <summary>
        /// Scan options for the scanner.
        /// </summary>
        public ScanOptions()
        {
            // The returned location is joined to the file name with no separator added, so it must
            // already end with one for the path to point inside that folder.
            string location = Functions.profilelocation("");
            this.ini = new TWLogging.IniFile(location + "ScanOptions.ini");
            
            
            // Flag checks are exact, case-sensitive string comparisons; any other value, including
            // a missing key (read as empty), leaves the flag false.
            if (ini.IniReadValue("scanoptions", "scan", "") == "true")
            {
                this._Scan = true;
            }
            
            // An empty value keeps the Flatbed default and leaves adfsetup false; any non-empty
            // text is stored as it is.
            string adf = ini.IniReadValue("scanoptions", "adf", "");
		        if (adf != "")
		        {
			        this._ADF = adf;
                    this.adfsetup = true;
		        }
            string color = ini.IniReadValue("scanoptions", "color", "");
                        // Only these three spellings are recognised; for example, "Color" gives
                        // PixelType.RGB with EZ code 2, and "Mono" gives Gray with code 1.
                        if (color == "Black/White")
                        {
                            this._Color = PixelType.BW;
                            this._EZColor = 0;
                            this.colorsetup = true;
                        }
                        else if (color == "Color")
                        {
                            this._Color = PixelType.RGB;
                            this._EZColor = 2;
                            this.colorsetup = true;
                        }
                        else if (color == "Mono")
                        {
                            this._EZColor = 1;
                            this._Color = PixelType.Gray;
                            this.colorsetup = true;
                        }
                    string duplex = ini.IniReadValue("scanoptions", "duplex", "");
                        if (duplex == "duplex")
                        {
                            this._duplex = true;
                            this.duplexsetup = true;
                        }
                    string resolution = ini.IniReadValue("scanoptions", "resolution", "");
                        this._ResolutionName = resolution;
                    // On failure TryParse has already written 0 into the shared static field, so
                    // the else branch must restore 300. For example, "600dpi" fails and leaves
                    // 300, while "600" sets 600 and resolutionsetup. _ResolutionName keeps the raw
                    // text in both cases.
                    if (int.TryParse(resolution, out _Resolution))
                    {
                        
                        this.resolutionsetup = true;
                        
                    }
                    else
                    {
                        this.resolutionsetup = false;
                        _Resolution = 300;
                    }
                        this._ScannerName = ini.IniReadValue("scanoptions", "scanner", "");
                    string pagesize = ini.IniReadValue("scanoptions", "size", "");
                    int quality;
                    // A non-numeric or missing quality falls back to 60; a parsed value is stored
                    // without any range check.
                    if (int.TryParse(ini.IniReadValue("scanoptions", "quality", ""), out quality))
                    {
                        this._Quality = quality;
                    }
                    else
                    {
                        this._Quality = 60;
                    }
                        // localdialog and progress use their own marker words, UIShow and
                        // ProgressShow; any other value keeps the false default.
                        if (ini.IniReadValue("scanoptions", "localdialog", "") == "UIShow")
                        {
                            this._ShowUI = true;
                        }

                        if (ini.IniReadValue("scanoptions", "progress", "") == "ProgressShow")
                        {
                            this._Progress = true;
                        }
                    // IniReadValue already returns empty text for a missing or empty key, so this
                    // maps both cases to Auto.
                    string sD = ini.IniReadValue("scanoptions", "format", "");
                        if (sD == "")
                        {
                            this._Format = "Auto";
                        }
                        else
                        {
                            this._Format = sD;
                        }
                    string comp = ini.IniReadValue("scanoptions", "compression", "");
                        this._compression = comp;
                    this._Filename = ini.IniReadValue("scanoptions", "filename", "");
                    int brightness;
                    // The ini value is stored in two scales: EZBrightness = value*10-1000 and
                    // Brightness = value-100. For example, 150 gives 500 and 50, and 100 gives 0
                    // and 0. On parse failure Brightness becomes 0, EZBrightness keeps its field
                    // default of 0, and brightnesssetup stays false.
                    if (int.TryParse(ini.IniReadValue("scanoptions", "brightness", ""), out brightness))
                    {
                        this._EZBrightness = brightness *10 - 1000;
                        brightness = brightness - 100;
                        this._Brightness = brightness;
                        this.brightnesssetup = true;
                    }
                    else
                    {
                    this._Brightness = 0;
                    }
                    int threshold;
                    // Unlike brightness and contrast, threshold is stored unchanged; a missing or
                    // non-numeric value gives 128.
                    if (int.TryParse(ini.IniReadValue("scanoptions", "threshold", ""), out threshold))
                    {
                        this._Threshold = threshold;
                        this.thresholdsetup = true;
                    }
                    else
                    {
                        this._Threshold = 128;
                    }

                    int contrast;
                    // Same two-scale conversion as brightness; for example, 80 gives EZContrast
                    // -200 and Contrast -20.
                    if (int.TryParse(ini.IniReadValue("scanoptions", "contrast", ""), out contrast))
                    {
                        this._EZContrast = contrast * 10 - 1000;
                        contrast = contrast - 100;
                        this._Contrast = contrast;
                        this.contrastsetup = true;
                    }
                    else
                    {
                        this._Contrast = 0;
                    }
                        // One size value drives both mappings: ChechPagesize sets _PSize and
                        // papersizesetup, EZChechPagesize returns the integer code, and both set
                        // _AutoCrop for "Auto Crop".
                        string pagesizename = ini.IniReadValue("scanoptions", "size", "");
                        this.ChechPagesize(pagesizename);
                        this._EZPageSize = this.EZChechPagesize(pagesizename);
                        this._RawPageSizeName = pagesizename;
                    string PDFCompression = ini.IniReadValue("scanoptions", "PDFCompression", "");
                        this._PDFcompression = PDFCompression;
                        // Key names and expected words differ from setting to setting: DSAsk also
                        // expects "ask", skipifblank expects "skip", and the region keys and
                        // datasourcenoui expect "true".
                        if (ini.IniReadValue("scanoptions", "ask", "") == "ask")
                        {
                            this._Ask = true;
                        }
                        if (ini.IniReadValue("scanoptions", "DSAsk", "") == "ask")
                        {
                            this._DSAsk = true;
                        }
                        if (ini.IniReadValue("scanoptions", "OCR", "") == "OCR")
                        {
                            this._OCR = true;
                        }
                        if (ini.IniReadValue("scanoptions", "deskew", "") == "deskew")
                        {
                            this._Deskew = true;
                        }

                        if (ini.IniReadValue("scanoptions", "crop", "") == "crop")
                        {
                            this._Crop = true;
                        }
                        if (ini.IniReadValue("scanoptions", "invert", "") == "invert")
                        {
                            this._Invert = true;
                        }
                        if (ini.IniReadValue("scanoptions", "autobright", "") == "autobright")
                        {
                            this._AutoBrightness = true;
                        }
                        // Only the flags are set here; the coordinates themselves are read later
                        // by the scan-region methods.
                        if (ini.IniReadValue("scanoptions", "region", "") == "true")
                        {
                            this.regionsetup = true;
                        }
                        if (ini.IniReadValue("scanoptions", "regiondriver", "") == "true")
                        {
                            this.regionsetupdriver = true;
                        }

                        // Stored as raw text with no validation; empty when the key is missing.
                        this._DataSourceCompression = ini.IniReadValue("scanoptions", "DataSourceCompression", "");
                        if (ini.IniReadValue("scanoptions", "datasourcenoui", "") == "true")
                        {
                            this._Datasourcenoui = true;
                        }
                        
                        if (ini.IniReadValue("scanoptions", "logging", "") == "logging")
                        {
                            this._Logging = true;
                        }
                        if (ini.IniReadValue("scanoptions", "skipifblank", "") == "skip")
                        {
                            this._SkipIfBlank = true;
                        }
        }

        /// <summary>
        /// Gets the scan region.
        /// </summary>
        public RectangleF ScanRegion
        {
            get { return this._ScanRegion; }
        }
        public bool Datasourcenoui
        {
            get { return this._Datasourcenoui; }
        }

        public bool Logging
        {
            get { return this._Logging; }
        }

        public bool Scan
        {
            get { return this._Scan; }
        }
        public bool Ask
        {
            get { return this._Ask; }
            set { this._Ask = value; }
        }
        public bool DSAsk 
        {
            get { return this._DSAsk; }

        }
        public bool OCR
        {
            get { return this._OCR; }
        }

        public int Quality
        {
            get { return this._Quality; }
            set { this._Quality = value; }
        }

        public string DataSourceCompression
        {
            get { return this._DataSourceCompression; }
        }

        public PageSize PSize
        {
            get { return this._PSize; }
        }

        public int EZTiffCompression
        {
            get { return this._EZTiffCompression; }
        }

        public string ScannerName
        {
            get { return this._ScannerName; }
        }
        public string ADF
        {
            get { return this._ADF; }
        }

        public string Filename
        {
            get { return this._Filename; }
        }

        public string Format
        {
            get { return this._Format; }
            set { this._Format = value; }
        }

        public int Brightness
        {
            get { return this._Brightness; }
        }
        public int EZBrightness
        {
            get { return this._EZBrightness; }
        }
        public int EZContrast
        {
            get { return this._EZContrast; }
        }
        public int EZPageSize
        {
            get { return this._EZPageSize; }
        }
        public string RawPageSizeName
        {
            get { return this._RawPageSizeName; }
            set { this._RawPageSizeName = value; }
        }

        public int Threshold
        {
            get { return this._Threshold; }
            set { this._Threshold = value; }
        }

        public int Contrast
        {
            get { return this._Contrast; }
        }

        public bool Progress
        {
            get { return this._Progress; }
        }

        public bool Deskew
        {
            get { return this._Deskew; }
        }

        public bool Crop
        {
            get { return this._Crop; }
        }

        public bool Invert
        {
            get { return this._Invert; }
        }

        public bool ShowUI
        {
            get { return this._ShowUI; }
        }

        public bool SkipIfBlank
        {
            get { return this._SkipIfBlank; }
            set { this._SkipIfBlank = value; }
        }

        public bool duplex
        {
            get { return this._duplex; }
            set { this._duplex = value; }
        }
        public bool AutoBrightness
        {
            get { return this._AutoBrightness; }
        }

        public bool AutoCrop
        {
            get { return this._AutoCrop; }
        }

        /// <summary>
        /// Returns the static field, so constructing a newer ScanOptions changes what older
        /// instances report.
        /// </summary>
        public int Resolution
        {
            get { return _Resolution; }
        }

        public string ResolutionName
        {
            get { return this._ResolutionName; }
            set { this._ResolutionName = value; }
        }


        public PixelType Color
        {
            get { return this._Color; }
            set { this._Color = value; }
        }
        public int EZColor
        {
            get { return this._EZColor; }
        }

        public string Compression
        {
            get { return this._compression; }
        }

        public string PDFCompressionINI
        {
            get { return this._PDFcompression; }
        }

        /// <summary>
        /// chechs the paper size and then set the _PSize to the papersizeCode
        /// </summary>
        /// <param name="pagesize"></param>
        private void ChechPagesize(string pagesize)
        {
                    // The two special names are tested inside the loop, so they return on the
                    // first pass. Any other name returns once an enum member's ToString matches it
                    // exactly. With no match, _PSize keeps USLetter and papersizesetup is left
                    // unchanged.
                    foreach (PageSize sizes in Enum.GetValues(typeof(PageSize)))
                    {
                        if (pagesize == "Automatic")
                        {
                            this.papersizesetup = false;
                            return;
                        }
                        // Auto Crop turns on _AutoCrop and leaves _PSize at its default.
                        if (pagesize == "Auto Crop")
                        {
                            this.papersizesetup = false;
                            this._AutoCrop = true;
                            return;
                        }
                        else if (pagesize == sizes.ToString())
                        {
                            this._PSize = sizes;
                            this.papersizesetup = true;
                            return;
                        }
                        
                    }
                    
        }

        /// <summary>
        /// chechs the paper size and then set the _EZPageSize to the EZPapersizeCode
        /// </summary>
        /// <param name="pagesize"></param>
        /// <returns></returns>
        private int EZChechPagesize(string pagesize)
        {
            // Unlike in ChechPagesize, the special names do not return here: they set the flags
            // and fall through to the final return of 0.
            if (pagesize == "Automatic")
            {
                this.papersizesetup = false;
                
            }
            if (pagesize == "Auto Crop")
            {
                this.papersizesetup = false;
                this._AutoCrop = true;
            }
            if (pagesize == "None")
            {
                return 0;
            }
            // Names are matched against these upper-case spellings, while ChechPagesize matches
            // enum member names as ToString gives them, so one ini value can be recognised by one
            // method and not the other. For example, "USLETTER" returns 3 here but only sets
            // _PSize if an enum member is spelled that way.
            if (pagesize == "USLEGAL")
            {
                return 4;
            }
            if (pagesize == "USLETTER")
            {
                return 3;
            }
            if (pagesize == "A0")
            {
                return 19;
            }
            if (pagesize == "A1")
            {
                return 20;
            }
            if (pagesize == "A2")
            {
                return 21;
            }
            if (pagesize == "A3")
            {
                return 2;
            }
            if (pagesize == "A4")
            {
                return 1;
            }
            if (pagesize == "A5")
            {
                return 5;
            }
            if (pagesize == "A6")
            {
                return 13;
            }
            if (pagesize == "A7")
            {
                return 22;
            }
            if (pagesize == "A8")
            {
                return 23;
            }
            if (pagesize == "BUSINESSCARD")
            {
                return 53;
            }
            if (pagesize == "USSTATEMENT")
            {
                return 52;
            }
            // Unknown names, empty text and the two special names all end here with 0, the same
            // code as "None".
            return 0;
        }

        /// <summary>
        /// Gets the scan region coordinates from the scanoptions.ini
        /// </summary>
        /// <returns></returns>
        public RectangleF GetScanregionDriver()
        {
            // Dots become commas and the text is cut to five characters before nl-NL parsing,
            // which uses a comma as the decimal separator. For example, "12.34567" becomes "12,34"
            // and parses as 12.34. With every dot replaced, none can be read as a grouping
            // separator.
            string left = ini.IniReadValue("scanoptions", "left", "").Replace(".", ",");
                if (left.Length > 5)
                {
                    left = left.Substring(0, 5);
                }
            string top = ini.IniReadValue("scanoptions", "top", "").Replace(".", ",");
                if (top.Length > 5)
                {
                    top = top.Substring(0, 5);
                }
            string right = ini.IniReadValue("scanoptions", "right", "").Replace(".", ",");
                if (right.Length > 5)
                {
                    right = right.Substring(0, 5);
                }
            string bottom = ini.IniReadValue("scanoptions", "bottom", "").Replace(".", ",");
                if (bottom.Length > 5)
                {
                    bottom = bottom.Substring(0, 5);
                }

            // There is no empty check here: a missing key leaves an empty string, which
            // float.Parse rejects with a FormatException that this method does not catch.
            float Left = float.Parse(left, new CultureInfo("nl-NL").NumberFormat);
            float Top = float.Parse(top, new CultureInfo("nl-NL").NumberFormat);
            float Right = float.Parse(right, new CultureInfo("nl-NL").NumberFormat);
            float Bottom = float.Parse(bottom, new CultureInfo("nl-NL").NumberFormat);

            // This constructor takes x, y, width and height, so the right and bottom values become
            // Width and Height, whereas GetScanRegion builds its rectangle from edges with
            // FromLTRB.
            return new RectangleF(Left, Top, Right, Bottom);
        }

        /// <summary>
        /// Gets the value top,bottom,right or left from the scanregions
        /// </summary>
        /// <param name="position"></param>
        public float GetIniScanRegion(string position)
        {
            // The position must be lower-case "top", "bottom", "left" or "right"; anything else
            // returns 0, as does a missing or empty key. Values follow the same dot-to-comma and
            // five-character rule as GetScanregionDriver.
            switch (position)
            {
                case "top":
                    {
                        string top = ini.IniReadValue("scanoptions", "top", "").Replace(".", ",");
                        if (top.Length > 5)
                        {
                            top = top.Substring(0, 5);
                        }

                        // Empty text would make float.Parse throw, so it is mapped to 0 first.
                        if (top.Length == 0)
                        {
                            return 0;
                        }
                        return float.Parse(top, new CultureInfo("nl-NL").NumberFormat);
                    }
                case "bottom":
                    {
                        string bottom = ini.IniReadValue("scanoptions", "bottom", "").Replace(".", ",");
                        if (bottom.Length > 5)
                        {
                            bottom = bottom.Substring(0, 5);
                        }
                        if (bottom.Length == 0)
                        {
                            return 0;
                        }
                        return float.Parse(bottom, new CultureInfo("nl-NL").NumberFormat);
                    }
                case "left":
                    {
                        string left = ini.IniReadValue("scanoptions", "left", "").Replace(".", ",");
                        if (left.Length > 5)
                        {
                            left = left.Substring(0, 5);
                        }

                        if (left.Length == 0)
                        {
                            return 0;
                        }
                        return float.Parse(left, new CultureInfo("nl-NL").NumberFormat);
                    }
                case "right":
                    {
                        string right = ini.IniReadValue("scanoptions", "right", "").Replace(".", ",");
                        if (right.Length > 5)
                        {
                            right = right.Substring(0, 5);
                        }
                        if (right.Length == 0)
                        {
                            return 0;
                        }
                        return float.Parse(right, new CultureInfo("nl-NL").NumberFormat);
                    }
                default:
                    return 0;
            }
        }
        /// <summary>
        /// calculates the scan region from the scanoptions.ini relative to the given layout
        /// </summary>
        /// <param name="layout"></param>
        /// <returns></returns>
        public RectangleF GetScanRegion(RectangleF layout)
        {
            // Any failure, such as an empty or non-numeric key, is caught below and turns into an
            // empty rectangle.
            try
            {
                float horizontalScale;
                float verticalScale;
                float Left;
                float Top;
                float Right;
                float Bottom;
                verticalScale = 0;
                horizontalScale = 0;
                Right = 0;
                Bottom = 0;
                string left = ini.IniReadValue("scanoptions", "left", "").Replace(".", ",");
                if (left.Length > 5)
                {
                    left = left.Substring(0, 5);
                }
                string top = ini.IniReadValue("scanoptions", "top", "").Replace(".", ",");
                if (top.Length > 5)
                {
                    top = top.Substring(0, 5);
                }
                string right = ini.IniReadValue("scanoptions", "right", "").Replace(".", ",");
                if (right.Length > 5)
                {
                    right = right.Substring(0, 5);
                }
                string bottom = ini.IniReadValue("scanoptions", "bottom", "").Replace(".", ",");
                if (bottom.Length > 5)
                {
                    bottom = bottom.Substring(0, 5);
                }
                // Each scale is 216 or 279 divided by the layout's right or bottom, so every ini
                // value is in effect multiplied by layout.Right/216 or layout.Bottom/279. For
                // example, a layout.Right of 432 gives a scale of 0.5, and a left value of 10
                // becomes 20. A layout.Right of 0 gives an infinite float scale, so the horizontal
                // results become 0 rather than throwing.
                horizontalScale = 216 / layout.Right;
                verticalScale = 279 / layout.Bottom;
                Left = float.Parse(left, new CultureInfo("nl-NL").NumberFormat) / horizontalScale;
                Top = float.Parse(top, new CultureInfo("nl-NL").NumberFormat) / verticalScale;
                Right = float.Parse(right, new CultureInfo("nl-NL").NumberFormat) / horizontalScale;
                Bottom = float.Parse(bottom, new CultureInfo("nl-NL").NumberFormat) / verticalScale;
                // FromLTRB takes edges, so Width and Height come out as scaled right minus left
                // and scaled bottom minus top.
                return RectangleF.FromLTRB(Left, Top, Right, Bottom);
            }
            catch (Exception e)
            {
                // The exception message goes to Functions.log with a label and the scanner name,
                // and the caller gets a zero-size rectangle at the origin instead of an exception.
                Functions.log(e.Message,"Scan region Calc",this.ScannerName);
                return new RectangleF(0, 0, 0, 0);
            }
        }
    }
}
