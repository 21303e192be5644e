using System;
using System.Threading;
using sytevel.Client.Dateitransfer.WorkerThreads;
using sytevel.Components.Dateitransfer.bl.Client.WorkerThreads;

namespace sytevel.Client.Dateitransfer
{
    /// <summary>
    /// Dateitransfer client: starts the upload worker (every Client.Dateitransfer.UploadFrequency seconds) and the
    /// download worker (every DownloadFrequency seconds), both on the service endpoint "wsHttpDateitransfer" of the
    /// config file, and keeps them running until Ctrl+C.
    /// </summary>
    public static class Program
    {
        public static void Main()
        {
            var stop = new ManualResetEvent(false);
            Console.CancelKeyPress += (sender, e) => { e.Cancel = true; stop.Set(); };

            using (new UploadWorkerThread())
            using (new DownloadWorkerThread())
            {
                Console.WriteLine("Dateitransfer: Upload- und Download-Worker laufen (Strg+C beendet).");
                stop.WaitOne();
            }
        }
    }
}
