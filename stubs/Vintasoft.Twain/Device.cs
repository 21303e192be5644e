// Stand-in for the Vintasoft.Twain SDK: one simulated TWAIN scanner (configured in the
// TWAIN_SIMULATOR settings file, see DeviceManager.cs). Acquisition delivers its pages one per
// AcquireModal call, raising ImageAcquiringProgress for each, then ScanFinished (and
// UserInterfaceClosed when the UI was asked for) and finally NotAcquiring.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using System.Linq;
using Vintasoft.Twain.ImageFilters;

namespace Vintasoft.Twain
{
    public class Device
    {
        private static readonly string[] ImageExtensions = { ".jpg", ".jpeg", ".png", ".bmp", ".gif", ".tif", ".tiff" };

        private readonly PageSize[] _pageSizes;
        private readonly float[] _resolutions;
        private readonly string _pages;
        private readonly string _baseFolder;
        private PageSize _pageSize;
        private Queue<AcquireModalState> _pending;
        private List<Func<Bitmap>> _pageSources;
        private int _nextPage;

        internal Device(string productName, IDictionary<string, string> settings, string baseFolder)
        {
            string value;
            Info = new DeviceInfo(productName);
            _baseFolder = baseFolder;
            _pageSizes = (settings.TryGetValue("PageSizes", out value) ? value : "USLetter")
                .Split(',').Select(s => (PageSize)Enum.Parse(typeof(PageSize), s.Trim(), true)).ToArray();
            _resolutions = (settings.TryGetValue("Resolutions", out value) ? value : "300")
                .Split(',').Select(s => float.Parse(s.Trim(), CultureInfo.InvariantCulture)).ToArray();
            _pages = settings.TryGetValue("Pages", out value) ? value : "1";
            HasFeeder = settings.TryGetValue("Feeder", out value) && value.Equals("true", StringComparison.OrdinalIgnoreCase);
            _pageSize = _pageSizes[0];
            CurrentResolution = _resolutions[0];
            ImageLayout = new DeviceImageLayout(this);
            DocumentFeeder = new DeviceDocumentFeeder(HasFeeder);
        }

        public event EventHandler<ImageAcquiringProgressEventArgs> ImageAcquiringProgress;

        public DeviceInfo Info { get; }

        public DeviceState State { get; private set; } = DeviceState.Closed;

        public AcquiredImage AcquiredImage { get; private set; }

        public TransferMode TransferMode { get; set; } = TransferMode.Native;

        public bool ShowUI { get; set; }

        public bool ShowIndicators { get; set; }

        public bool DisableAfterAcquire { get; set; }

        public int XferCount { get; set; } = -1;

        public bool HasFeeder { get; }

        public DeviceDocumentFeeder DocumentFeeder { get; }

        public DeviceImageLayout ImageLayout { get; }

        public PixelType PixelType { get; set; } = PixelType.RGB;

        public float Threshold { get; set; } = 128;

        internal float CurrentResolution { get; private set; }

        public Resolution Resolution
        {
            set
            {
                if (!_resolutions.Contains(value.Horizontal)) throw new TwainDeviceException("Resolution not supported: " + value.Horizontal);
                CurrentResolution = value.Horizontal;
            }
        }

        public PageSize PageSize
        {
            get { return _pageSize; }
            set
            {
                if (!_pageSizes.Contains(value)) throw new TwainDeviceException("Page size not supported: " + value);
                _pageSize = value;
                ImageLayout.Reset();
            }
        }

        public PageSize[] GetSupportedPageSizes() { return (PageSize[])_pageSizes.Clone(); }

        public DeviceCapabilityValues GetSupportedHorizontalResolutions() { return new DeviceCapabilityValues(_resolutions); }

        public DeviceCapabilityValues GetSupportedThresholdValues()
        {
            return new DeviceCapabilityValues(Enumerable.Range(0, 256).Select(i => (float)i).ToArray());
        }

        public PixelType[] GetSupportedPixelTypes() { return new[] { PixelType.BW, PixelType.Gray, PixelType.RGB }; }

        public void Open() { State = DeviceState.Opened; }

        public void Close()
        {
            State = DeviceState.Closed;
            _pending = null;
        }

        /// <summary>Runs the acquisition one step and tells what happened.</summary>
        public AcquireModalState AcquireModal()
        {
            if (State != DeviceState.Opened) throw new TwainDeviceException("Device is not open.");
            if (_pending == null) StartAcquisition();

            AcquireModalState state = _pending.Dequeue();
            if (state == AcquireModalState.ImageAcquired)
            {
                for (int progress = 10; progress <= 100; progress += 10)
                    ImageAcquiringProgress?.Invoke(this, new ImageAcquiringProgressEventArgs(progress));
                try
                {
                    AcquiredImage = new AcquiredImage(ScanPage(_pageSources[_nextPage++]), PixelType);
                }
                catch (Exception e) when (!(e is TwainException))
                {
                    // A page that can't be read fails the scan, as a paper jam would.
                    _pending.Clear();
                    _pending.Enqueue(AcquireModalState.NotAcquiring);
                    state = AcquireModalState.ScanFailed;
                }
            }
            if (state == AcquireModalState.NotAcquiring) _pending = null;
            return state;
        }

        private void StartAcquisition()
        {
            _pageSources = new List<Func<Bitmap>>();
            int blankPages;
            if (int.TryParse(_pages, out blankPages))
            {
                for (int i = 0; i < blankPages; i++) _pageSources.Add(BlankPage);
            }
            else
            {
                string folder = Path.Combine(_baseFolder, _pages);
                foreach (string file in Directory.GetFiles(folder).OrderBy(f => f, StringComparer.Ordinal))
                {
                    if (ImageExtensions.Contains(Path.GetExtension(file).ToLowerInvariant()))
                        _pageSources.Add(() => new Bitmap(file));
                }
            }
            // The flatbed glass holds one page; the feeder (or a scanner without one) gives them all.
            if (HasFeeder && !DocumentFeeder.Enabled && _pageSources.Count > 1) _pageSources.RemoveRange(1, _pageSources.Count - 1);
            if (XferCount > 0 && _pageSources.Count > XferCount) _pageSources.RemoveRange(XferCount, _pageSources.Count - XferCount);

            _nextPage = 0;
            _pending = new Queue<AcquireModalState>();
            foreach (var page in _pageSources) _pending.Enqueue(AcquireModalState.ImageAcquired);
            _pending.Enqueue(AcquireModalState.ScanFinished);
            if (ShowUI) _pending.Enqueue(AcquireModalState.UserInterfaceClosed);
            _pending.Enqueue(AcquireModalState.NotAcquiring);
        }

        private Bitmap BlankPage()
        {
            SizeF inches = PageSizeInches(_pageSize);
            var page = new Bitmap((int)Math.Round(inches.Width * CurrentResolution), (int)Math.Round(inches.Height * CurrentResolution), PixelFormat.Format24bppRgb);
            using (Graphics g = Graphics.FromImage(page)) g.Clear(Color.White);
            return page;
        }

        /// <summary>The page as scanned: RGB at the current resolution, cut to the image layout, in the pixel type set.</summary>
        private Bitmap ScanPage(Func<Bitmap> source)
        {
            Bitmap scanned;
            using (Bitmap original = source())
            {
                RectangleF frame = ImageLayout.Frame ?? new RectangleF(0, 0, original.Width / CurrentResolution, original.Height / CurrentResolution);
                var area = Rectangle.Intersect(new Rectangle(0, 0, original.Width, original.Height), Rectangle.Round(new RectangleF(
                    frame.X * CurrentResolution, frame.Y * CurrentResolution, frame.Width * CurrentResolution, frame.Height * CurrentResolution)));
                if (area.Width <= 0 || area.Height <= 0) throw new TwainDeviceException("The image layout lies outside the page.");
                scanned = new Bitmap(area.Width, area.Height, PixelFormat.Format24bppRgb);
                using (Graphics g = Graphics.FromImage(scanned))
                    g.DrawImage(original, new Rectangle(0, 0, area.Width, area.Height), area, GraphicsUnit.Pixel);
            }
            scanned.SetResolution(CurrentResolution, CurrentResolution);
            if (PixelType == PixelType.BW) PixelFilters.ToBlackWhite(scanned, (int)Threshold);
            else if (PixelType == PixelType.Gray) PixelFilters.ToGray(scanned);
            return scanned;
        }

        internal static SizeF PageSizeInches(PageSize pageSize)
        {
            float[] mm;
            switch (pageSize)
            {
                case PageSize.A0: mm = new[] { 841f, 1189f }; break;
                case PageSize.A1: mm = new[] { 594f, 841f }; break;
                case PageSize.A2: mm = new[] { 420f, 594f }; break;
                case PageSize.A3: mm = new[] { 297f, 420f }; break;
                case PageSize.A4: mm = new[] { 210f, 297f }; break;
                case PageSize.A5: mm = new[] { 148f, 210f }; break;
                case PageSize.A6: mm = new[] { 105f, 148f }; break;
                case PageSize.A7: mm = new[] { 74f, 105f }; break;
                case PageSize.A8: mm = new[] { 52f, 74f }; break;
                case PageSize.A9: mm = new[] { 37f, 52f }; break;
                case PageSize.A10: mm = new[] { 26f, 37f }; break;
                case PageSize.ISOB3: mm = new[] { 353f, 500f }; break;
                case PageSize.ISOB4: mm = new[] { 250f, 353f }; break;
                case PageSize.ISOB6: mm = new[] { 125f, 176f }; break;
                case PageSize.JISB5: mm = new[] { 182f, 257f }; break;
                case PageSize.C4: mm = new[] { 229f, 324f }; break;
                case PageSize.C5: mm = new[] { 162f, 229f }; break;
                case PageSize.C6: mm = new[] { 114f, 162f }; break;
                case PageSize.USLegal: mm = new[] { 215.9f, 355.6f }; break;
                case PageSize.USLedger: mm = new[] { 279.4f, 431.8f }; break;
                case PageSize.USExecutive: mm = new[] { 184.15f, 266.7f }; break;
                case PageSize.USStatement: mm = new[] { 139.7f, 215.9f }; break;
                case PageSize.BusinessCard: mm = new[] { 50.8f, 88.9f }; break;
                default: mm = new[] { 215.9f, 279.4f }; break;
            }
            return new SizeF(mm[0] / 25.4f, mm[1] / 25.4f);
        }
    }

    public class DeviceInfo
    {
        internal DeviceInfo(string productName) { ProductName = productName; }

        public string ProductName { get; }

        public bool IsWIA { get { return false; } }
    }

    public class DeviceDocumentFeeder
    {
        private readonly bool _present;

        internal DeviceDocumentFeeder(bool present) { _present = present; }

        public DuplexMode DuplexMode { get { return DuplexMode.No; } }

        public bool DuplexEnabled { get; set; }

        /// <summary>The simulated feeder always holds the configured pages.</summary>
        public bool Loaded { get { return _present; } }

        public bool Enabled { get; set; }
    }

    /// <summary>The scan frame in inches (left, top, right, bottom as a RectangleF).</summary>
    public class DeviceImageLayout
    {
        private readonly Device _device;

        internal DeviceImageLayout(Device device) { _device = device; }

        internal RectangleF? Frame { get; private set; }

        internal void Reset() { Frame = null; }

        /// <summary>The frame set, else the whole current page.</summary>
        public RectangleF Get()
        {
            return Frame ?? new RectangleF(PointF.Empty, Device.PageSizeInches(_device.PageSize));
        }

        public void Set(RectangleF frame) { Frame = frame; }

        public void Set(float left, float top, float right, float bottom)
        {
            Frame = RectangleF.FromLTRB(left, top, right, bottom);
        }
    }

    /// <summary>Values of a device capability.</summary>
    public class DeviceCapabilityValues
    {
        private readonly float[] _values;

        internal DeviceCapabilityValues(float[] values) { _values = values; }

        public float[] GetAsFloatArray() { return _values.ToArray(); }
    }
}
