using System;
using System.Net;
using System.Runtime.InteropServices;
using System.Security;

namespace sytevel.Common.Extensions
{
    /// <summary>
    /// Erweiterungsmethoden für ein <see cref="System.Security.SecureString"/> Objekt.
    /// </summary>
    public static class SecureStringExtensions
    {
        /// <summary>
        /// Verwandelt eine Zeichenfolge in ein <see cref="System.Security.SecureString"/> Objekt.
        /// </summary>
        /// <param name="input">Eingabezeichenfolge</param>
        /// <returns><see cref="System.Security.SecureString"/>.</returns>
        public static SecureString ToSecureString(this string input)
        {
            // NetworkCredential does the copying into a SecureString.
            return new NetworkCredential(string.Empty, input).SecurePassword;
        }

        /// <summary>
        /// Verwendelt eine <see cref="System.Security.SecureString"/> in eine Zeichenfolge.
        /// </summary>
        /// <param name="secureString"><see cref="System.Security.SecureString"/> die man in eine Zeichenfolge umwandeln möchte.</param>
        /// <returns>Eine Zeichenfolge.</returns>
        public static string ToUnsecureString(this SecureString secureString)
        {
            // The result is an ordinary string that stays in managed memory.
            return new NetworkCredential(string.Empty, secureString).Password;
        }

        /// <summary>
        /// Vergleicht den Wert einer <see cref="System.Security.SecureString"/> mit dem einer Zeichenfolge.
        /// </summary>
        /// <param name="secureString"><see cref="System.Security.SecureString"/> der Wert für den Vergleich.</param>
        /// <param name="stringToCompare">Zeichenfolge zum Vergleichen.</param>
        /// <returns>
        /// <c>true</c> wenn die <see cref="System.Security.SecureString"/> mit der Zeichenfolge übereinstimmt.<br/>
        /// <c>false</c> wenn die <see cref="System.Security.SecureString"/> nicht mit der Zeichenfolge übereinstimmt.
        /// </returns>
        public static bool IsEqualTo(this SecureString secureString, string stringToCompare)
        {
            return IsEqualTo(secureString, ToSecureString(stringToCompare));
        }

        /// <summary>
        /// Vergleicht den Wert zweier <see cref="System.Security.SecureString"/> Instanzen.
        /// </summary>
        /// <param name="input">Der Wert für den Vergleich.</param>
        /// <param name="secureStringToCompare">Die <see cref="System.Security.SecureString"/>, die mit 'input' verglichen werden soll.</param>
        /// <returns>
        /// <c>true</c> wenn der Inhalt übereinstimmt.<br/>
        /// <c>false</c> wenn der Inhalt nicht übereinstimmt.
        /// </returns>
        public static bool IsEqualTo(this SecureString input, SecureString secureStringToCompare)
        {
            // Pointers start at zero so the finally block frees only buffers that were actually
            // allocated.
            IntPtr unmanagedFirst = IntPtr.Zero;
            IntPtr unmanagedSecond = IntPtr.Zero;

            try
            {
                unmanagedFirst = Marshal.SecureStringToBSTR(input);
                unmanagedSecond = Marshal.SecureStringToBSTR(secureStringToCompare);

                // A BSTR stores its byte length in the four bytes before the pointer, e.g. "abc"
                // has length 6.
                int length1 = Marshal.ReadInt32(unmanagedFirst, -4);
                int length2 = Marshal.ReadInt32(unmanagedSecond, -4);

                if (length1 == length2)
                {
                    // Compares byte by byte and returns at the first mismatch, so the run time
                    // depends on where the strings differ.
                    for (int i = 0; i < length1; ++i)
                    {
                        byte b1 = Marshal.ReadByte(unmanagedFirst, i);
                        byte b2 = Marshal.ReadByte(unmanagedSecond, i);

                        if (b1 != b2)
                        {
                            return false;
                        }
                    }
                }
                else
                {
                    return false;
                }

                return true;
            }
            finally
            {
                if (unmanagedFirst != IntPtr.Zero)
                {
                    // ZeroFreeBSTR clears the plain text before freeing it.
                    Marshal.ZeroFreeBSTR(unmanagedFirst);
                }

                if (unmanagedSecond != IntPtr.Zero)
                {
                    Marshal.ZeroFreeBSTR(unmanagedSecond);
                }
            }
        }
    }
}
