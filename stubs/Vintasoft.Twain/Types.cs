// Stand-in for the Vintasoft.Twain SDK: the enums, small value types, exceptions and event
// arguments the scanner program uses.
using System;

namespace Vintasoft.Twain
{
    public enum AcquireModalState { NotAcquiring, ImageAcquired, ScanFinished, ScanCanceled, UserInterfaceClosed, ScanFailed }

    public enum DeviceState { Closed, Opened }

    public enum DeviceManagerState { Closed, Opened }

    /// <summary>Pixel types of TWAIN (ICAP_PIXELTYPE); BlackWhite is another name for BW.</summary>
    public enum PixelType { BW = 0, Gray = 1, RGB = 2, BlackWhite = BW }

    /// <summary>Page sizes by their TWAIN numbers (ICAP_SUPPORTEDSIZES).</summary>
    public enum PageSize
    {
        None = 0, A4 = 1, JISB5 = 2, USLetter = 3, USLegal = 4, A5 = 5, ISOB4 = 6, ISOB6 = 7,
        USLedger = 9, USExecutive = 10, A3 = 11, ISOB3 = 12, A6 = 13, C4 = 14, C5 = 15, C6 = 16,
        A0 = 19, A1 = 20, A2 = 21, A7 = 22, A8 = 23, A9 = 24, A10 = 25, USStatement = 52, BusinessCard = 53
    }

    public enum DuplexMode { No, OnePass, TwoPass }

    public enum TransferMode { Native }

    public enum BorderColor { White, Black }

    /// <summary>Horizontal and vertical resolution in dots per inch.</summary>
    public class Resolution
    {
        public Resolution(float horizontal, float vertical)
        {
            Horizontal = horizontal;
            Vertical = vertical;
        }

        public float Horizontal { get; }

        public float Vertical { get; }
    }

    public class TwainException : Exception
    {
        public TwainException(string message) : base(message) { }
    }

    public class TwainDeviceException : TwainException
    {
        public TwainDeviceException(string message) : base(message) { }
    }

    public class ImageAcquiringProgressEventArgs : EventArgs
    {
        internal ImageAcquiringProgressEventArgs(int progress) { Progress = progress; }

        /// <summary>Percent of the current page transferred.</summary>
        public int Progress { get; }
    }

    /// <summary>
    /// SDK registration. The stand-in has no licensing of its own, so there is nothing to register with.
    /// </summary>
    public class TwainGlobalSettings
    {
        public void Register(string user, string email, string registrationCode)
        {
        }
    }
}
