using System.Threading;

namespace sytevel.Common.Core.Win32
{
    /// <summary>
    /// Named mutexes another program holds.
    /// </summary>
    public static class MutexHelper
    {
        /// <summary>
        /// Opens the existing mutex of that name; when there is none, it returns null, or throws
        /// when <paramref name="throwOnError"/> is set.
        /// </summary>
        public static Mutex OpenMutex(string name, bool throwOnError)
        {
            if (throwOnError)
            {
                return Mutex.OpenExisting(name);
            }
            return Mutex.TryOpenExisting(name, out Mutex mutex) ? mutex : null;
        }
    }
}
