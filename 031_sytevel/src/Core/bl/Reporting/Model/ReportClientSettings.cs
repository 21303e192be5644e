/*
 * Works out which printer, copy count, paper size and paper bin a report is printed with, from
 * settings held in plain properties. GetSelectedPrinter resolves the printer name and falls back
 * to a configured default and then a system default. UpdatePrinterSettings calls it and then
 * writes the name, copies, paper size and bin into a PrinterSettings that the caller supplies.
 * Sizes and bins are read from the printer named on that object, so the name must be set before
 * they are read.
 */
using NLog;
using System;
using System.Drawing.Printing;
using System.Linq;
using System.Xml.Serialization;

namespace sytevel.Core.bl.Reporting.Model
{
    public class ReportClientSettings
    {
        /// <summary>
        /// NLog logger for the debug traces in UpdatePrinterSettings; other messages go through
        /// Common.Core.Logging.Write.
        /// </summary>
        private static readonly Logger logger = LogManager.GetCurrentClassLogger();

        #region Properties

        public string FileName { get; set; }
        public string Caption { get; set; }
        public string Company { get; set; }
        public string Location { get; set; }
        public int FlagInteger { get; set; }
        public bool FlagLogic { get; set; }
        public string FlagString { get; set; }
        public DateTime FromDate { get; set; }
        public string FromString { get; set; }
        public DateTime ThroughDate { get; set; }
        public string ThroughString { get; set; }
        public bool AskForPaper { get; set; }
        public double LeftMarginCorrected { get; set; }
        public double TopMarginCorrected { get; set; }
        /// <summary>
        /// Backing value for Copies; the getter may report a value other than the one stored here.
        /// </summary>
        private int copies;

        public int Copies
        {
                // The file name match ignores case: FileName "CRRCPTA6.rpt" with a stored 0 reads
                // as 1, with 3 reads as 3, and any other file with 0 reads as 0.
                get
                {
                    // Note: Da Crystal Reports diesen RPT-Dateien zufolge keine Kopien liefert, muss eine Kopie angesetzt werden!

                    if (string.Equals(FileName, "crrcpta6.RPT", StringComparison.OrdinalIgnoreCase) && copies == 0)
                    {
                        return 1;
                    }
                    else
                    {
                        return copies;
                    }
                }
                set => copies = value;
        }
        public int PaperBin { get; set; }
        public int PaperSize { get; set; }
        public string Printer { get; set; }
        public string ExportFormat { get; set; }

        #endregion

        /// <summary>
        /// An empty Printer or the literal "Standarddrucker" (in any case) both mean a default is
        /// wanted. Example: Printer "" with configured default "P1" not installed gives the system
        /// default printer. Printer "P2" not installed throws ArgumentException, so only a default
        /// request may fall back.
        /// </summary>
        public string GetSelectedPrinter()
        {
            var selectedPrinter = string.Empty;

            try
            {
                if (string.IsNullOrEmpty(Printer) || string.Equals(Printer, "Standarddrucker", StringComparison.OrdinalIgnoreCase))
                {
                    selectedPrinter = ClientSettings.Default.DefaultPrinter;
                    Common.Core.Logging.Write(string.Format("report '{0}' in file '{1}': set selected printer to defaultprinter '{2}'", Caption, FileName, selectedPrinter));
                }
                else
                {
                    selectedPrinter = Printer;
                }

                bool printerAvailable = false;

                // InstalledPrinters yields names as objects; the comparison ignores case, so "p1"
                // finds "P1".
                foreach (var printerName in PrinterSettings.InstalledPrinters)
                {
                    if (string.Equals(printerName as string, selectedPrinter, StringComparison.OrdinalIgnoreCase))
                    {
                        printerAvailable = true;
                        Common.Core.Logging.Write(string.Format("report '{0}' in file '{1}': found selected printer '{2}'", Caption, FileName, selectedPrinter));
                        break;
                    }
                }

                // Repeats the default-request test, because only a requested default may be
                // replaced by the printer that a fresh PrinterSettings reports.
                if (!printerAvailable && (string.IsNullOrEmpty(Printer) || string.Equals(Printer, "Standarddrucker", StringComparison.OrdinalIgnoreCase)))
                {
                    var printerSettings = new PrinterSettings();

                    selectedPrinter = printerSettings.PrinterName;
                    printerAvailable = true;

                    Common.Core.Logging.Write(string.Format("report '{0}' in file '{1}': use system defaultprinter '{2}'", Caption, FileName, selectedPrinter));
                }

                if (!printerAvailable)
                {
                    throw new ArgumentException(string.Format("Der ausgewählte Drucker '{0}' ist ungültig. Bitte überprüfen Sie Ihre Einstellungen.", selectedPrinter));
                }
            }
            catch (Exception)
            {
                throw;
            }

            return selectedPrinter;
        }

        /// <summary>
        /// Throws on a null argument or an unavailable printer; otherwise changes the given
        /// PrinterSettings in place.
        /// </summary>
        public void UpdatePrinterSettings(PrinterSettings printerSettings)
        {
            ExceptionFactory.ThrowIfArgumentIsNull(printerSettings, nameof(printerSettings));

            var selectedPrinter = GetSelectedPrinter();

            // Set first, because PaperSizes and PaperSources below are read from the printer this
            // name selects.
            printerSettings.PrinterName = selectedPrinter;

            var copies = (short)Copies;

            logger.Debug("report '{0}' in file '{1}': set copies to '{2}'", Caption, FileName, copies);

            printerSettings.Copies = copies;
            printerSettings.DefaultPageSettings.PaperSize = GetPaperSize(printerSettings, PaperSize);

            logger.Debug("report '{0}' in file '{1}': set papersize to '{2}'", Caption, FileName, printerSettings.DefaultPageSettings.PaperSize.Kind);

            var printerSourceExists = false;

            // The bin is matched by raw kind; if no source matches, the printer's existing default
            // source stays and only a debug line is written.
            foreach (PaperSource paperSource in printerSettings.PaperSources)
            {
                if (paperSource.RawKind == PaperBin)
                {
                    printerSourceExists = true;
                    printerSettings.DefaultPageSettings.PaperSource = paperSource;

                    logger.Debug("report '{0}' in file '{1}': set papersource to '{2}'", Caption, FileName, PaperBin);

                    break;
                }
            }

            if (!printerSourceExists)
            {
                logger.Debug("report '{0}' in file '{1}': papersource '{2}' not available use default papersource '{3}' instead", Caption, FileName, PaperBin, printerSettings.DefaultPageSettings.PaperSource.RawKind);
            }
        }

        /// <summary>
        /// Takes the first size the printer lists with the requested raw kind; a request for 256 is
        /// looked up as 9. FirstOrDefault yields null when no size matches.
        /// </summary>
        private PaperSize GetPaperSize(PrinterSettings printerSetttings, int rawKind)
        {
            if (rawKind == 256)
            {
                rawKind = 9;
            }

            return printerSetttings.PaperSizes.Cast<PaperSize>().AsQueryable().Where(papersize => papersize.RawKind == rawKind).FirstOrDefault();
        }
    }
}
