/*
 * Wraps a Windows handle so it is closed through kernel32 CloseHandle when released. Handle values
 * zero and -1 count as invalid.
 */
using System.Runtime.InteropServices;
using Microsoft.Win32.SafeHandles;

namespace sytevel.Client.Core.Win32
{
    internal class SafeTokenHandle : SafeHandleZeroOrMinusOneIsInvalid
    {
        private SafeTokenHandle()
            : base(true)
        {
        }

        internal SafeTokenHandle(nint handle)
            : base(true)
        {
            SetHandle(handle);
        }

        [DllImportAttribute("kernel32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        [return: MarshalAsAttribute(UnmanagedType.Bool)]
        internal static extern bool CloseHandle(nint handle);

        /// <summary>
        /// The SafeHandle base calls this for a valid handle and uses the result to report whether
        /// the close succeeded.
        /// </summary>
        protected override bool ReleaseHandle()
        {
            return CloseHandle(handle);
        }
    }
}
