using System;
using System.Runtime.InteropServices;

namespace sytevel.Client.Core.CardTerminal.Model
{
    /// <summary>
    /// A card reader by its PC/SC name.
    /// </summary>
    public class SmartCardReader
    {
        public SmartCardReader(string name)
        {
            Name = name;
        }

        public string Name { get; private set; }
    }

    /// <summary>
    /// The smart card readers of this machine, listed through PC/SC (winscard), and the reader the
    /// program uses.
    /// </summary>
    public class PCSCApi
    {
        private const uint SCARD_SCOPE_USER = 0;

        [DllImport("winscard.dll")]
        private static extern int SCardEstablishContext(uint scope, IntPtr reserved1, IntPtr reserved2, out IntPtr context);

        [DllImport("winscard.dll", CharSet = CharSet.Unicode, EntryPoint = "SCardListReadersW")]
        private static extern int SCardListReaders(IntPtr context, string groups, char[] readers, ref int length);

        [DllImport("winscard.dll")]
        private static extern int SCardReleaseContext(IntPtr context);

        /// <summary>Name of the reader in use; null while none is chosen.</summary>
        public string CurrentReaderName { get; set; }

        public string[] GetInstalledReaders()
        {
            if (SCardEstablishContext(SCARD_SCOPE_USER, IntPtr.Zero, IntPtr.Zero, out IntPtr context) != 0)
            {
                return new string[0];
            }

            try
            {
                int length = 0;
                if (SCardListReaders(context, null, null, ref length) != 0)
                {
                    return new string[0];
                }

                var buffer = new char[length];
                if (SCardListReaders(context, null, buffer, ref length) != 0)
                {
                    return new string[0];
                }

                return new string(buffer, 0, length).Split(new[] { '\0' }, StringSplitOptions.RemoveEmptyEntries);
            }
            finally
            {
                SCardReleaseContext(context);
            }
        }

        /// <summary>The reader in use, or null when none is chosen.</summary>
        public SmartCardReader GetSmartCardReader()
        {
            return string.IsNullOrEmpty(CurrentReaderName) ? null : new SmartCardReader(CurrentReaderName);
        }
    }
}
