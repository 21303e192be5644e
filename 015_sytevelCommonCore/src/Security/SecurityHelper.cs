using System;
using System.Security;

namespace sytevel.Common.Core.Security
{
    /// <summary>
    /// The code uses these two methods only to hide its own strings (built-in accounts, encrypted
    /// script files). The cipher behind them is not part of this code, so both refuse: nothing is
    /// encrypted or decrypted here.
    /// </summary>
    public static class SecurityHelper
    {
        private const string NOT_SUPPORTED = "Die Verschlüsselung für verborgene Zeichenfolgen ist nicht Bestandteil dieses Codes.";

        public static string EncryptString(string plainText, SecureString sharedSecret)
        {
            throw new NotSupportedException(NOT_SUPPORTED);
        }

        public static string DecryptString(string cipherText, SecureString sharedSecret)
        {
            throw new NotSupportedException(NOT_SUPPORTED);
        }
    }
}
