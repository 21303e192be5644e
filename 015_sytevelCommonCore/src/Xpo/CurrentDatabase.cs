/*
 * Holds process-wide data state in static fields: the default data layer that other code fetches
 * by type, a registry of units of work with a description for each, and a memory guard. Units of
 * work are added and removed by their ToString text. Dump logs the private memory and every
 * registered entry. CollectAsync checks memory on a pool thread and forces a full garbage
 * collection only above a fixed byte limit, and a shared flag keeps overlapping calls from
 * starting a second check.
 */
using DevExpress.Xpo;

using NLog;

using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Threading.Tasks;

namespace sytevel.Common.Core.Xpo
{
    public static class CurrentDatabase
    {
        private readonly static Logger _logger = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Keyed by the unit of work's ToString text, so two units of work with equal text share
        /// one entry and the first description stays.
        /// </summary>
        private static readonly ConcurrentDictionary<string, string> unitOfWorks = new ConcurrentDictionary<string, string>();

        /// <summary>
        /// Set inside the running task and cleared in the finally block; a call that finds it set
        /// returns at once.
        /// </summary>
        private static bool _isInCollect = false;

        private static IDataLayer _defaultDataLayer;

        /// <summary>
        /// Registers the process-wide default data layer; a program calls this once it has built
        /// its data layer, before contexts and entities ask for it.
        /// </summary>
        public static void SetDefaultDataLayer(IDataLayer dataLayer)
        {
            _defaultDataLayer = dataLayer;
            _logger.Trace("default data layer: '{0}'", dataLayer);
        }

        /// <summary>
        /// The registered default data layer as T; throws when none is registered or it is of
        /// another type.
        /// </summary>
        public static T GetDefaultDataLayer<T>() where T : class
        {
            var dataLayer = _defaultDataLayer as T;
            ExceptionFactory.ThrowIf(dataLayer == null, "Es ist keine Standard-Datenschicht vom Typ '{0}' registriert.", typeof(T));
            return dataLayer;
        }

        /// <summary>
        /// An existing key keeps its old description. If another thread adds the same key between
        /// the lookup and TryAdd, TryAdd fails and nothing is logged.
        /// </summary>
        public static void AddUnitOfWork(XPUnitOfWork unitOfWork, string unitOfWorkDescription)
        {
            string key = unitOfWork.ToString();
            if (!unitOfWorks.TryGetValue(key, out string _))
            {
                if (unitOfWorks.TryAdd(key, unitOfWorkDescription))
                {
                    _logger.Trace("added '{0}' - '{1}'", key, unitOfWorkDescription);
                }
            }
        }

        public static void RemoveUnitOfWork(XPUnitOfWork unitOfWork)
        {
            string key = unitOfWork.ToString();
            if (unitOfWorks.TryRemove(key, out string removedDescription))
            {
                _logger.Trace("removed '{0}' - '{1}'", key, removedDescription);
            }
        }

        public static void Dump()
        {
            _logger.Info("UnitOfWork Information Dump ...");

            long currentMemory = Process.GetCurrentProcess().PrivateMemorySize64;

            _logger.Info("Current Memory used: '{0}'", currentMemory);

            foreach (var kvp in unitOfWorks)
            {
                _logger.Info("'{0}' - '{1}'", kvp.Key, kvp.Value);
            }
            _logger.Info("UnitOfWork Information Dump finished.");
        }

        /// <summary>
        /// Being async void, it returns to the caller at its first await, and callers cannot wait
        /// for it. Example: at 600,000,000 bytes of private memory, which is above the
        /// 536,870,912-byte (512 MiB) limit, it waits one second, collects and logs; at 400,000,000
        /// bytes it does nothing.
        /// </summary>
        public static async void CollectAsync()
        {
            if (_isInCollect)
                return;

            try
            {
                await Task.Run(async () =>
                {
                    _isInCollect = true;

                    var currentProcess = Process.GetCurrentProcess();

                    long currentMemory = currentProcess.PrivateMemorySize64;

                    if (currentMemory > 536870912)
                    {
                        await Task.Delay(1000).ConfigureAwait(false);

                        GC.Collect();
                        // Waits until the finalizers queued by the collection have run before
                        // memory is read again.
                        GC.WaitForPendingFinalizers();

                        currentMemory = currentProcess.PrivateMemorySize64;
                        _logger.Trace("GC collect in Task finished, '{0}'", currentMemory);
                    }
                })
                .ConfigureAwait(false);
            }
            finally
            {
                _isInCollect = false;
            }
        }
    }
}
