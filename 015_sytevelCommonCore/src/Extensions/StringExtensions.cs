/*
 * Extension wrappers that hand encryption and decryption of strings with a shared secret to
 * SecurityHelper. DecryptSecured first decrypts to an ordinary String and only then converts it
 * with ToSecureString, so the result passes through a String before becoming a SecureString.
 */
using System;
using System.Security;
using sytevel.Common.Core.Security;
using sytevel.Common.Extensions;

namespace sytevel.Common.Core.Extensions
{
    /// <summary>
    /// Klassenerweiterung für die <see cref="String">-Klasse.
    /// </summary>
    public static class StringExtensions
    {
        public static String Encrypt(this String plainText, SecureString sharedSecret)
        {
            return SecurityHelper.EncryptString(plainText, sharedSecret);
        }

        public static String Decrypt(this String cipherText, SecureString sharedSecret)
        {
            return SecurityHelper.DecryptString(cipherText, sharedSecret);
        }

        public static SecureString DecryptSecured(this String cipherText, SecureString sharedSecret)
        {
            return SecurityHelper.DecryptString(cipherText, sharedSecret).ToSecureString();
        }
    }
}
