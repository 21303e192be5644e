using System.Threading;
using System.Windows;

namespace sytevel.Client.Core.ui
{
    /// <summary>
    /// Lets a program run once per name (e.g. "PC01_user1_Launcher"): the first start holds a named
    /// mutex as long as the process lives, later starts with the same name are told so.
    /// </summary>
    public static class SingleInstanceExtensions
    {
        private static Mutex instanceMutex;

        public static bool IsOneTimeLaunch(this Application application, string uniqueName)
        {
            var mutex = new Mutex(true, "sytevel_" + uniqueName, out bool createdNew);
            if (createdNew)
            {
                instanceMutex = mutex;
            }
            else
            {
                mutex.Dispose();
            }

            return createdNew;
        }
    }
}
