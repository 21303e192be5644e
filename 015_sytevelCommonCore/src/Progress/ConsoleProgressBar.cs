using System;

namespace sytevel.Common.Core.Progress
{
    /// <summary>
    /// Draws a progress bar for 0 to 100 percent on one console line, redrawn in place with a
    /// carriage return; disposing ends the line.
    /// </summary>
    public class ConsoleProgressBar : IProgress<double>, IDisposable
    {
        private const int BAR_WIDTH = 50;

        private readonly bool showPercentage;
        private string lastText;
        private bool isDisposed;

        public ConsoleProgressBar(bool showPercentage)
        {
            this.showPercentage = showPercentage;
        }

        /// <summary>
        /// Values outside 0 to 100 are clamped; the line is only rewritten when its text changes.
        /// </summary>
        public void Report(double value)
        {
            if (isDisposed)
            {
                return;
            }

            double percent = Math.Max(0, Math.Min(100, value));
            int filled = (int)(percent * BAR_WIDTH / 100);
            string text = "[" + new string('#', filled) + new string('-', BAR_WIDTH - filled) + "]";
            if (showPercentage)
            {
                text += string.Format(" {0,3:0}%", percent);
            }

            if (text != lastText)
            {
                Console.Write("\r" + text);
                lastText = text;
            }
        }

        public void Dispose()
        {
            if (!isDisposed)
            {
                if (lastText != null)
                {
                    Console.WriteLine();
                }

                isDisposed = true;
            }
        }
    }
}
