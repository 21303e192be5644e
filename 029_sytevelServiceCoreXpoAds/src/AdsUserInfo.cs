/*
 * Resolves a user name to stored credentials. The single-argument constructor compares the name
 * against four built-in accounts and, on a match, fills UserID, Password and ExtraInfo from
 * encrypted constants decrypted with DecryptSecured. The two-argument constructor instead takes
 * the password from the caller and leaves ExtraInfo null. Every value is held as a SecureString
 * and released together by Dispose.
 */
using System;
using System.Security;
using sytevel.Common.Core.Extensions;
using sytevel.Common.Extensions;

namespace sytevel.Service.Core.Xpo.Ads
{
    public class AdsUserInfo : IDisposable
    {
        /// <summary>
        /// Stored in encrypted form; Initialize accepts either this text or its decrypted value as
        /// the user name.
        /// </summary>
        public const string ADS_ADSSYS_USERID = "EAAAAO7_J28-eVi_MjN37BGlZdPVLjDK9gZ9HOrK6jhHWGDa0";
        private const string ADS_ADSSYS_PASSWORD_DEFAULT = "EAWDWJGlxryPYPonLH_IMv8bufQ9-l0AqFAYXogTCPw4ufP_5";
        private const string ADS_ADSSYS_PASSWORD_SECURE = "EAABFYjGEi1Nrg_25I1sReO6w9xOmb6synoGU6bEGkt41rcKT2BENBei6kCRmspesBstfs3";
        public const string ADS_TPBCL_USERID = "EAAAAMbtDOUF68qIoQJeYviuYOEcPI3teMPBYSjNdWe8dVCj0";
        private const string ADS_TPBCL_PASSWORD_DEFAULT = "EAAAAERbfHapezqnv9-_tpkbhtv_fo2O-Zwul6AhHKUbcJuc0";
        private const string ADS_TPBCL_PASSWORD_SECURE = "EAAEXLDf5u9IijA1hYVnX4ywJoSzcqAS5OS5BGoD6PaoBrOfGk6PfG-4-yiri8ovmuPUMG0";
        public const string ADS_XMIG_USERID = "EAAAAKw57d9OGGexNxrNJXG6rBdqosjuej_u7hxlXEeazDpw0";
        private const string ADS_XMIG_PASSWORD_DEFAULT = "EAAAAERbfHapezqnv9-_tpkbhtv_fo2O-Zwul6AhHKUbcJuc0";
        private const string ADS_XMIG_PASSWORD_SECURE = "EAAFCPV_ASSJMG-r5F95KzhtF5OqyUK9d8KTTluVqt6XvT30o7OH2OuE20lSla6oz7wkhH6";
        public const string ADS_CRYSTAL_USERID = "EAAAACThGKW5IYPn5c8ktwj1jWyhLmL1wRHGG1uiUKlJX76D0";
        private const string ADS_CRYSTAL_PASSWORD_DEFAULT = "EAAAAERbfHapezqnv9-_tpkbhtv_fo2O-Zwul6AhHKUbcJuc0";
        private const string ADS_CRYSTAL_PASSWORD_SECURE = "EAAWDD_fhXjYUgA2ciuhVXV0sIAAyA1zKI-3238_wkcPI-2N31xpVid4WPIjPx0GHwawEh2";

        /// <summary>
        /// Throws ArgumentException when userID matches none of the built-in accounts.
        /// </summary>
        public AdsUserInfo(string userID)
        {
            Initialize(userID.ToSecureString());
        }

        /// <summary>
        /// No lookup takes place, and ExtraInfo stays null; Dispose later disposes the passed
        /// password too, so the caller should not use it after this object is disposed.
        /// </summary>
        public AdsUserInfo(string userID, SecureString password)
        {
            UserID = userID.ToSecureString();
            Password = password;
        }

        public SecureString UserID
        {
            get;
            private set;
        }

        public SecureString Password
        {
            get;
            private set;
        }

        public SecureString ExtraInfo
        {
            get;
            private set;
        }

        /// <summary>
        /// Builds a new SecureString on each read and is passed as the second argument to every
        /// DecryptSecured call.
        /// </summary>
        private SecureString Extra
        {
            get
            {
                return "ENCRYPTION_KEY_PLACEHOLDER".ToSecureString();
            }
        }

        /// <summary>
        /// Checks the accounts in the fixed order ADSSYS, TPBCL, XMIG, CRYSTAL and stops at the
        /// first match. UserID is then set to the decrypted name, so a caller who passes the
        /// encrypted form gets back the decrypted one.
        /// </summary>
        private void Initialize(SecureString userID)
        {
            SecureString decryptedUser = null;
            // The using blocks dispose the four SecureString copies of the encrypted names on
            // every exit, whether a match returns or the final throw runs.
            using (SecureString adshsysUser = ADS_ADSSYS_USERID.ToSecureString())
            {
                using (SecureString tpbclUser = ADS_TPBCL_USERID.ToSecureString())
                {
                    using (SecureString xmigUser = ADS_XMIG_USERID.ToSecureString())
                    {
                        using (SecureString crystalUser = ADS_CRYSTAL_USERID.ToSecureString())
                        {
                            decryptedUser = ADS_ADSSYS_USERID.DecryptSecured(Extra);
                            // Either form matches: the decrypted name, or the encrypted constant
                            // exactly as stored.
                            if (decryptedUser.IsEqualTo(userID) || userID.IsEqualTo(adshsysUser))
                            {
                                Password = ADS_ADSSYS_PASSWORD_DEFAULT.DecryptSecured(Extra);
                                ExtraInfo = ADS_ADSSYS_PASSWORD_SECURE.DecryptSecured(Extra);
                                UserID = decryptedUser;
                                return;
                            }

                            decryptedUser = ADS_TPBCL_USERID.DecryptSecured(Extra);
                            if (decryptedUser.IsEqualTo(userID) || userID.IsEqualTo(tpbclUser))
                            {
                                Password = ADS_TPBCL_PASSWORD_DEFAULT.DecryptSecured(Extra);
                                ExtraInfo = ADS_TPBCL_PASSWORD_SECURE.DecryptSecured(Extra);
                                UserID = decryptedUser;
                                return;
                            }

                            decryptedUser = ADS_XMIG_USERID.DecryptSecured(Extra);
                            if (decryptedUser.IsEqualTo(userID) || userID.IsEqualTo(xmigUser))
                            {
                                Password = ADS_XMIG_PASSWORD_DEFAULT.DecryptSecured(Extra);
                                ExtraInfo = ADS_XMIG_PASSWORD_SECURE.DecryptSecured(Extra);
                                UserID = decryptedUser;
                                return;
                            }

                            decryptedUser = ADS_CRYSTAL_USERID.DecryptSecured(Extra);
                            if (decryptedUser.IsEqualTo(userID) || userID.IsEqualTo(crystalUser))
                            {
                                Password = ADS_CRYSTAL_PASSWORD_DEFAULT.DecryptSecured(Extra);
                                ExtraInfo = ADS_CRYSTAL_PASSWORD_SECURE.DecryptSecured(Extra);
                                UserID = decryptedUser;
                                return;
                            }

                            // Reached only when no account matched; the German message says the
                            // user is not defined and includes the given name in readable text.
                            throw new ArgumentException(string.Format("Der Benutzer '{0}' ist nicht definiert.", userID.ToUnsecureString()));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Disposes each SecureString that is set, so none of the credentials can be used
        /// afterwards.
        /// </summary>
        public void Dispose()
        {
            if (UserID != null)
            {
                UserID.Dispose();
            }

            if (Extra != null)
            {
                Extra.Dispose();
            }

            if (ExtraInfo != null)
            {
                ExtraInfo.Dispose();
            }

            if (Password != null)
            {
                Password.Dispose();
            }
        }
    }
}
