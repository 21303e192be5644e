using System;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using sytevel.Common.Extensions;

namespace sytevel.Common.Core.Extensions
{
    public static class X509CertificateExtensions
    {
        /// <summary>
        /// Returns the value of the first subject component whose key matches nameType, or an empty
        /// string. Components are split at commas, so a value that itself contains a comma comes
        /// back cut short. Only the text between the first and second "=" is returned.
        /// </summary>
        public static String GetDistinguishedNameInfo(this X509Certificate2 certificate, X509NameType nameType)
        {
            var result = String.Empty;

            var dn = (from dnvalue in certificate.SubjectName.Name.Split(',')
                      where dnvalue.Trim().StartsWith(nameType.GetEnumValue<X509NameType>() + "=")
                      select dnvalue).FirstOrDefault();

            if (dn != null)
            {
                result = dn.Split('=')[1].Trim();
            }

            return result;            
        }

        /// <summary>
        /// Prüft, ob das angegebene Zertifikat gültig ist.
        /// </summary>
        /// <param name="certificate"></param>
        /// <returns></returns>
        public static Boolean IsValid(this X509Certificate2 certificate)
        {
            var result = false;

            // Both bounds are compared with local time. NotBefore is inclusive and NotAfter is
            // exclusive.
            if (certificate.NotBefore <= DateTime.Now && certificate.NotAfter > DateTime.Now)
            {
                result = true;
            }

            return result;
        }

        /// <summary>
        /// Liefert die unzulässigen Zeichen aus den Zertifikat-Subjects zurück.
        /// </summary>
        /// <returns>Unzulässige Zeichen</returns>
        public static String[] GetDistinguishedNameIllegalCharacters()
        {
            // A new array is returned on each call, so callers may change it freely.
            return new String[] { "!", "@", "#", "$", "%", "^", "*", "(", ")", "~", "?", "<", ">", @"\", ",", ";", ".", "\"", "'", "[", "]", "+" };
        }

        /// <summary>
        /// Liefert den "Common Name" (CN) aus den Zertifikat-Subjects zurück.
        /// </summary>
        /// <param name="certificate">Das Zertifikat.</param>
        /// <returns>"Common Name" (CN) aus den Zertifikat-Subjects</returns>
        public static String GetCommonName(this X509Certificate2 certificate)
        {
            // Takes the first component that contains "CN=" anywhere. The component is not
            // trimmed, so a leading space stays. Returns null when there is none.
            return (from i in certificate.SubjectName.Name.Split(',')
                    where i.Contains("CN=")
                    select i.Replace("CN=", "")).FirstOrDefault();
        }
    }
}
