using System.Security.Principal;

namespace sytevel.Client.Core.Win32
{
    /// <summary>
    /// Whether the program runs with administrator rights (elevated under UAC).
    /// </summary>
    public static class UACHelper
    {
        public static bool IsRunAsAdmin()
        {
            using (var identity = WindowsIdentity.GetCurrent())
            {
                return new WindowsPrincipal(identity).IsInRole(WindowsBuiltInRole.Administrator);
            }
        }
    }
}
