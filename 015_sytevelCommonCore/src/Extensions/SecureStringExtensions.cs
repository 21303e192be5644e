/*
 * Compares SecureString contents by turning each side into an ordinary String with
 * ToUnsecureString and applying String equality, which is ordinal and case-sensitive. The second
 * overload converts both operands.
 */
using System;
using System.Security;
using sytevel.Common.Extensions;

namespace sytevel.Common.Core.Extensions
{
    /// <summary>
    /// Klassenerweiterung für die <see cref="SecureString">-Klasse.
    /// </summary>
    public static class SecureStringExtensions
    {
        public static Boolean Compare(this SecureString secureString, String stringToCompare)
        {
            return secureString.ToUnsecureString() == stringToCompare;
        }

        public static Boolean Compare(this SecureString secureString, SecureString secureStringToCompare)
        {
            return secureString.ToUnsecureString() == secureStringToCompare.ToUnsecureString();
        }
    }
}
