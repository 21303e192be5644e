/*
 * Declares P/Invoke entry points for opening, reading, writing, purging and closing virtual
 * channels through Wtsapi32.dll, plus open and write counterparts in wfapi.dll. A caller opens a
 * channel to get an IntPtr handle, passes that handle to the read, write and purge calls, and
 * closes it with WTSVirtualChannelClose. For functions marked SetLastError, the Win32 error code
 * can be read after a failure with Marshal.GetLastWin32Error.
 */
using System;

namespace TSAddinInCS
{
	internal class WtsWin32
	{
		/// <summary>
		/// The channel name is marshalled as an ANSI string, and a zero handle means the open
		/// failed.
		/// </summary>
		[System.Runtime.InteropServices.DllImport("Wtsapi32.dll", SetLastError=true)]
		public static extern IntPtr WTSVirtualChannelOpenEx(int sessionId, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPStr)] string virtualName, int flags);

		[System.Runtime.InteropServices.DllImport("Wtsapi32.dll", SetLastError=true)]
		public static extern IntPtr WTSVirtualChannelOpen(IntPtr server, int sessionId, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPStr)] string virtualName);

		[System.Runtime.InteropServices.DllImport("Wtsapi32.dll")]
		public static extern void WTSFreeMemory(IntPtr memory);

		[System.Runtime.InteropServices.DllImport("Wtsapi32.dll", SetLastError=true)]
		public static extern bool WTSVirtualChannelWrite(IntPtr channelHandle, byte[] data, int length, out int bytesWritten);

		/// <summary>
		/// Unlike the out parameter of WTSVirtualChannelWrite, bytesWritten here is passed by ref,
		/// so it must be initialised before the call.
		/// </summary>
		[System.Runtime.InteropServices.DllImport("wfapi.dll", SetLastError=true)]
		internal static extern bool WFVirtualChannelWrite(IntPtr channelHandle, byte[] data, int bufferSize, ref int bytesWritten);

		[System.Runtime.InteropServices.DllImport("wfapi.dll", SetLastError=true)]
		public static extern IntPtr WFVirtualChannelOpen(IntPtr serverHandle, int sessionId, string virtualName);

		/// <summary>
		/// TimeOut is in milliseconds, and bytesReaded gets the number of bytes placed in data,
		/// which may be fewer than length.
		/// </summary>
		[System.Runtime.InteropServices.DllImport("Wtsapi32.dll", SetLastError=true)]
		public static extern bool WTSVirtualChannelRead(IntPtr channelHandle, int TimeOut, byte[] data, int length, ref int bytesReaded);

		[System.Runtime.InteropServices.DllImport("Wtsapi32.dll")]
		public static extern bool WTSVirtualChannelClose(IntPtr channelHandle);

		[System.Runtime.InteropServices.DllImport("Wtsapi32.dll")]
		public static extern bool WTSVirtualChannelPurgeOutput(IntPtr channelHandle);

		[System.Runtime.InteropServices.DllImport("Wtsapi32.dll")]
		public static extern bool WTSVirtualChannelPurgeInput(IntPtr channelHandle);

		private static int len2;
	}
}
