/*
 * Holds one client certificate request as a record saved through DevExpress XPO: the subject
 * fields, the base64 request and response, dates, retry counters, status and the last error text.
 * A request is made in one of two ways. CreateRenewRequest copies subject values from an existing
 * certificate and builds the request from its thumbprint. CreateRequest checks subject fields the
 * caller has already set and builds a new request from a composed subject string. Both then record
 * the time, machine, Windows user and OS, and set Status to Requested. Once Status is Issued and
 * Response holds the answer, InstallRespone installs it, but only on the same machine and for the
 * same user that made the request.
 */
using DevExpress.Xpo;
using sytevel.Common.Core.Extensions;
using sytevel.Common.Core.Win32;
using sytevel.Common.Core.Xpo;
using sytevel.Common.Extensions;
using sytevel.Management.CloudService.Tools.CertService.bl.Common.CertEnroll;
using sytevel.Management.CloudService.Tools.CertService.bl.Common.Model.Enumerations;
using System;
using System.Security.Cryptography.X509Certificates;
using X509NameType = sytevel.Common.Core.Extensions.X509NameType;

namespace sytevel.Management.CloudService.Tools.CertService.bl.Common.Model
{
    /// <summary>
    /// Repräsentiert einen Client-Zertifkats-Antrag für die Zertifizierungsstelle der Kassenzahnärztlichen Vereinigung Deutschlands.
    /// </summary>
    [Persistent("CertificationRequest")]
    public class CertificationRequest : DBLiteEntity
    {
        #region Constructor

        /// <summary>
        /// XPO needs a constructor that takes a Session, so the object is tracked by that session.
        /// Every setter below goes through SetPropertyValue, which marks the object as changed for
        /// its next commit.
        /// </summary>
        public CertificationRequest(Session session) :
            base(session)
        { }

        #endregion

        #region Properties

        /// <summary>
        /// Identifiziert die Art des Antrages, CSR oder Verlängerung.
        /// </summary>
        private RequestType requestType;
        /// <summary>
        /// Set to Renewal by CreateRenewRequest and to Request by CreateRequest, so stored rows
        /// show which path produced them.
        /// </summary>
        [Persistent("RequestType")]
        public RequestType RequestType
        {
            get
            {
                return requestType;
            }
            set
            {
                SetPropertyValue<RequestType>("RequestType", ref requestType, value);
            }
        }

        /// <summary>
        /// Identifiziert den Antragsteller bei der Kassenzahnärztlichen Vereinigung Deutschlands.
        /// </summary>
        private string register;
        /// <summary>
        /// The column is five characters wide. CreateRequest rejects an empty or illegal-character
        /// value but does not check the length.
        /// </summary>
        [Persistent("Register"), Size(5)]
        public string Register
        {
            get
            {
                return register;
            }
            set
            {
                SetPropertyValue<string>("Register", ref register, value);
            }
        }

        /// <summary>
        /// Der Name des Windows-Clientcomputers der den Antrag initiiert hat.
        /// </summary>
        private string clientMachineName;
        /// <summary>
        /// Filled from Environment.MachineName, whose NetBIOS form is at most 15 characters, which
        /// matches this column width. InstallRespone compares it with the current machine name.
        /// </summary>
        [Persistent("ClientMachineName"), Size(15)]
        public string ClientMachineName
        {
            get
            {
                return clientMachineName;
            }
            set
            {
                SetPropertyValue<string>("ClientMachineName", ref clientMachineName, value);
            }
        }

        /// <summary>
        /// Der Name des Windows-Clientbenutzers der den Antrag initiiert hat.
        /// </summary>
        private string clientUserName;
        [Persistent("ClientUserName"), Size(104)]
        public string ClientUserName
        {
            get
            {
                return clientUserName;
            }
            set
            {
                SetPropertyValue<string>("ClientUserName", ref clientUserName, value);
            }
        }

        /// <summary>
        /// Beschreibt das Betriebssystem des Clientcomputers der den Antrag initiiert hat.
        /// </summary>
        private string clientOSVersion;
        [Persistent("ClientOSVersion"), Size(100)]
        public string ClientOSVersion
        {
            get
            {
                return clientOSVersion;
            }
            set
            {
                SetPropertyValue<string>("ClientOSVersion", ref clientOSVersion, value);
            }
        }

        /// <summary>
        /// Der Vorname des Arztes für den der Zertifikatsantrag gestellt wird.
        /// </summary>
        private string firstName;
        [Persistent("FirstName"), Size(100)]
        public string FirstName
        {
            get
            {
                return firstName;
            }
            set
            {
                SetPropertyValue<string>("FirstName", ref firstName, value);
            }
        }

        /// <summary>
        /// Der Nachname des Arztes für den der Zertifikatsantrag gestellt wird.
        /// </summary>
        private string lastName;
        [Persistent("LastName"), Size(100)]
        public string LastName
        {
            get
            {
                return lastName;
            }
            set
            {
                SetPropertyValue<string>("LastName", ref lastName, value);
            }
        }

        /// <summary>
        /// Die öffentliche Telefonnummer der Praxis des Arztes für den der Zertifikatsantrag gestellt wird.
        /// </summary>
        private string telephone;
        /// <summary>
        /// Required and checked for illegal characters by CreateRequest, yet it is not part of the
        /// certificate subject built there.
        /// </summary>
        [Persistent("Telephone"), Size(100)]
        public string Telephone
        {
            get
            {
                return telephone;
            }
            set
            {
                SetPropertyValue<string>("Telephone", ref telephone, value);
            }
        }

        /// <summary>
        /// Der Name der Praxis des Arztes für den der Zertifikatsantrag gestellt wird.
        /// </summary>
        private string organisation;
        [Persistent("Organisation"), Size(100)]
        public string Organisation
        {
            get
            {
                return organisation;
            }
            set
            {
                SetPropertyValue<string>("Organisation", ref organisation, value);
            }
        }

        /// <summary>
        /// Der Ort der Praxis des Arztes für den der Zertifikatsantrag gestellt wird.
        /// </summary>
        private string locality;
        [Persistent("Locality"), Size(100)]
        public string Locality
        {
            get
            {
                return locality;
            }
            set
            {
                SetPropertyValue<string>("Locality", ref locality, value);
            }
        }

        /// <summary>
        /// Die Strasse der Praxis des Arztes für den der Zertifikatsantrag gestellt wird.
        /// </summary>
        private string street;
        [Persistent("Street"), Size(100)]
        public string Street
        {
            get
            {
                return street;
            }
            set
            {
                SetPropertyValue<string>("Street", ref street, value);
            }
        }

        /// <summary>
        /// Identifiziert den aktuellen Status des Zertifikatsantrages.
        /// </summary>
        private RequestStatus status;
        /// <summary>
        /// Both create methods set Requested. InstallRespone only proceeds from Issued, and only
        /// moves to Installed when the install helper reports success.
        /// </summary>
        [Persistent("Status")]
        public RequestStatus Status
        {
            get
            {
                return status;
            }
            set
            {
                SetPropertyValue<RequestStatus>("Status", ref status, value);
            }
        }

        /// <summary>
        /// Identifiziert den Zertifikatsantrag bei der Kassenzahnärztlichen Vereinigung Deutschlands.
        /// </summary>
        private int requestId;
        /// <summary>
        /// Stays 0 until assigned, because none of the methods in this class sets it.
        /// </summary>
        [Persistent("RequestId")]
        public int RequestId
        {
            get
            {
                return requestId;
            }
            set
            {
                SetPropertyValue<int>("RequestId", ref requestId, value);
            }
        }

        /// <summary>
        /// Der Zertifikatsantrag in base64-String Darstellung.
        /// </summary>
        private string request;
        /// <summary>
        /// Declared as a text column so the base64 request is not cut to the default string column
        /// size.
        /// </summary>
        [Persistent("Request"), DbType("text")]
        public string Request
        {
            get
            {
                return request;
            }
            set
            {
                SetPropertyValue<string>("Request", ref request, value);
            }
        }

        /// <summary>
        /// Der Zertifikats-Antwort von der Zertifikatsstelle in als base64 String.
        /// </summary>
        private string response;
        /// <summary>
        /// InstallRespone passes this value unchanged to CertEnrollHelper.InstallResponse, so it
        /// must hold the answer in the form that helper expects.
        /// </summary>
        [Persistent("Response"), DbType("text")]
        public string Response
        {
            get
            {
                return response;
            }
            set
            {
                SetPropertyValue<string>("Response", ref response, value);
            }
        }

        /// <summary>
        /// Das Erstellungedatum des Zertifikatsantrages.
        /// </summary>
        private DateTime requestDate;
        /// <summary>
        /// Both create methods set it from local time (DateTime.Now), not UTC.
        /// </summary>
        [Persistent("RequestDate")]
        public DateTime RequestDate
        {
            get
            {
                return requestDate;
            }
            set
            {
                SetPropertyValue<DateTime>("RequestDate", ref requestDate, value);
            }
        }

        /// <summary>
        /// Das Übermittlungsdatum des Zertifikatantrages an die Zertifikatstelle.
        /// </summary>
        private DateTime submitDate;
        /// <summary>
        /// None of the methods here assigns this date, so it keeps DateTime.MinValue until set
        /// through the property.
        /// </summary>
        [Persistent("SubmitDate")]
        public DateTime SubmitDate
        {
            get
            {
                return submitDate;
            }
            set
            {
                SetPropertyValue<DateTime>("SubmitDate", ref submitDate, value);
            }
        }

        /// <summary>
        /// Das Abhohlungsdatum der Zertifikatsantwort von der Zertifikatstelle.
        /// </summary>
        private DateTime responseDate;
        /// <summary>
        /// Not written by the methods of this class. It keeps DateTime.MinValue until assigned
        /// through the property.
        /// </summary>
        [Persistent("ResponseDate")]
        public DateTime ResponseDate
        {
            get
            {
                return responseDate;
            }
            set
            {
                SetPropertyValue<DateTime>("ResponseDate", ref responseDate, value);
            }
        }

        /// <summary>
        /// Das Installationsdatum des ausgestellten Zertifikates.
        /// </summary>
        private DateTime installDate;
        /// <summary>
        /// InstallRespone changes only Status, so this date stays DateTime.MinValue unless set
        /// through the property.
        /// </summary>
        [Persistent("InstallDate")]
        public DateTime InstallDate
        {
            get
            {
                return installDate;
            }
            set
            {
                SetPropertyValue<DateTime>("InstallDate", ref installDate, value);
            }
        }

        /// <summary>
        /// Die Anzahl der Übertragungsversuche an die Zertifizierungsstelle.
        /// </summary>
        private int submitRetries;
        /// <summary>
        /// Plain counter with no limit enforced here. The methods of this class neither raise nor
        /// reset it.
        /// </summary>
        [Persistent("SubmitRetries")]
        public int SubmitRetries
        {
            get
            {
                return submitRetries;
            }
            set
            {
                SetPropertyValue<int>("SubmitRetries", ref submitRetries, value);
            }
        }

        /// <summary>
        /// Die Anzahl der Abholungsversuche von der Zertifizierungsstelle.
        /// </summary>
        private int responseRetries;
        /// <summary>
        /// Like SubmitRetries, this is only stored here and is never incremented by the methods of
        /// this class.
        /// </summary>
        [Persistent("ResponseRetries")]
        public int ResponseRetries
        {
            get
            {
                return responseRetries;
            }
            set
            {
                SetPropertyValue<int>("ResponseRetries", ref responseRetries, value);
            }
        }

        /// <summary>
        /// Der Fehler-Text zur letzten fehlgeschlagenen Antrags-Operation.
        /// </summary>
        private string errorMessage;
        /// <summary>
        /// Text column, so a long error description is not cut short.
        /// </summary>
        [Persistent("ErrorMessage"), DbType("text")]
        public string ErrorMessage
        {
            get
            {
                return errorMessage;
            }
            set
            {
                SetPropertyValue<string>("ErrorMessage", ref errorMessage, value);
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Erstellt einen Erneuerungszertifikatsantrag für ein Zertifikat im Zertifikatsspeicher
        /// </summary>
        public bool CreateRenewRequest(X509Certificate2 certificate)
        {
            // The method either returns true or throws. The false start value is never returned,
            // because every failure leaves through an exception.
            bool result = false;
            try
            {
                // Each distinguished-name part is read, and it overwrites the property only when
                // it is non-empty. A value already on the object therefore survives when the
                // certificate lacks that part; for example, a certificate with no Street keeps
                // whatever Street was set before.
                if (!string.IsNullOrEmpty(certificate.GetDistinguishedNameInfo(X509NameType.CommonName)))
                {
                    Register = certificate.GetDistinguishedNameInfo(X509NameType.CommonName);
                }
                if (!string.IsNullOrEmpty(certificate.GetDistinguishedNameInfo(X509NameType.FirstName)))
                {
                    FirstName = certificate.GetDistinguishedNameInfo(X509NameType.FirstName);
                }
                if (!string.IsNullOrEmpty(certificate.GetDistinguishedNameInfo(X509NameType.LastName)))
                {
                    LastName = certificate.GetDistinguishedNameInfo(X509NameType.LastName);
                }
                if (!string.IsNullOrEmpty(certificate.GetDistinguishedNameInfo(X509NameType.Organisation)))
                {
                    Organisation = certificate.GetDistinguishedNameInfo(X509NameType.Organisation);
                }
                if (!string.IsNullOrEmpty(certificate.GetDistinguishedNameInfo(X509NameType.Locality)))
                {
                    Locality = certificate.GetDistinguishedNameInfo(X509NameType.Locality);
                }
                if (!string.IsNullOrEmpty(certificate.GetDistinguishedNameInfo(X509NameType.Street)))
                {
                    Street = certificate.GetDistinguishedNameInfo(X509NameType.Street);
                }
                // Renewal requires only Register, Organisation and Locality after the copy, fewer
                // fields than CreateRequest. An empty string fails the same way as null, with an
                // ArgumentNullException naming the property.
                if (string.IsNullOrEmpty(Register))
                {
                    throw new ArgumentNullException("Register");
                }
                if (string.IsNullOrEmpty(Organisation))
                {
                    throw new ArgumentNullException("Organisation");
                }
                if (string.IsNullOrEmpty(Locality))
                {
                    throw new ArgumentNullException("Locality");
                }

                // The renewal request is built from the thumbprint alone. The subject values
                // copied above are only stored on this record and are not passed to the helper.
                Request = CertEnrollHelper.CreateRenewRequest(certificate.Thumbprint);
                // The stamps below are set only after the request string is created, so a failure
                // in the helper leaves date, machine, user and OS unchanged.
                RequestDate = DateTime.Now;
                ClientMachineName = Environment.MachineName;
                if (String.IsNullOrEmpty(Environment.UserDomainName))
                {
                    ClientUserName = String.Format("{0}", Environment.UserName);
                }
                else
                {
                    ClientUserName = String.Format("{0}\\{1}", Environment.UserDomainName, Environment.UserName);
                }
                // Fills a 100-character column with whatever text the helper returns about the OS.
                ClientOSVersion = EnvironmentHelper.GetOSFullInfo();
                RequestType = RequestType.Renewal;
                // Requested marks the record as ready for the next step. Nothing in this class
                // submits it.
                Status = RequestStatus.Requested;
                result = true;
            }
            catch (Exception)
            {
                // Rethrows with the original stack, so callers see the exception exactly as raised
                // by the checks or helpers.
                throw;
            }
            return result;
        }

        /// <summary>
        /// Erstellt einen Zertifikatsantrag für eine KZVD-Zertifikat.
        /// </summary>
        public bool CreateRequest(string userName, string password)
        {
            // As in CreateRenewRequest, the method returns true or throws; false is never
            // returned.
            bool result = false;
            try
            {
                // All seven fields are first checked for being present, then all of them for
                // illegal characters, each in a fixed order. The first failing field decides the
                // exception; for example, an empty Street with an illegal character in FirstName
                // reports Street.
                if (string.IsNullOrEmpty(Register))
                {
                    throw new ArgumentNullException("Register");
                }
                if (string.IsNullOrEmpty(FirstName))
                {
                    throw new ArgumentNullException("FirstName");
                }
                if (string.IsNullOrEmpty(LastName))
                {
                    throw new ArgumentNullException("LastName");
                }
                if (string.IsNullOrEmpty(Organisation))
                {
                    throw new ArgumentNullException("Organisation");
                }
                if (string.IsNullOrEmpty(Locality))
                {
                    throw new ArgumentNullException("Locality");
                }
                if (string.IsNullOrEmpty(Street))
                {
                    throw new ArgumentNullException("Street");
                }
                if (string.IsNullOrEmpty(Telephone))
                {
                    throw new ArgumentNullException("Telephone");
                }
                // The values are put into the subject text below without escaping, so a separator
                // character inside a value would change how the subject is read. This check
                // rejects any character listed by GetDistinguishedNameIllegalCharacters, compared
                // ordinally.
                if (Register.ContainsAny(X509CertificateExtensions.GetDistinguishedNameIllegalCharacters(), StringComparison.Ordinal))
                {
                    throw new ArgumentException(String.Format("Die Registriernummer enthält ein ungültiges Zeichen."));
                }
                if (FirstName.ContainsAny(X509CertificateExtensions.GetDistinguishedNameIllegalCharacters(), StringComparison.Ordinal))
                {
                    throw new ArgumentException(String.Format("Der Vorname enthält ein ungültiges Zeichen."));
                }
                if (LastName.ContainsAny(X509CertificateExtensions.GetDistinguishedNameIllegalCharacters(), StringComparison.Ordinal))
                {
                    throw new ArgumentException(String.Format("Der Nachname enthält ein ungültiges Zeichen."));
                }
                if (Organisation.ContainsAny(X509CertificateExtensions.GetDistinguishedNameIllegalCharacters(), StringComparison.Ordinal))
                {
                    throw new ArgumentException(String.Format("Die Praxisbezeichnung enthält ein ungültiges Zeichen."));
                }
                if (Locality.ContainsAny(X509CertificateExtensions.GetDistinguishedNameIllegalCharacters(), StringComparison.Ordinal))
                {
                    throw new ArgumentException(String.Format("Der Ort enthält ein ungültiges Zeichen."));
                }
                if (Street.ContainsAny(X509CertificateExtensions.GetDistinguishedNameIllegalCharacters(), StringComparison.Ordinal))
                {
                    throw new ArgumentException(String.Format("Die Strasse enthält ein ungültiges Zeichen."));
                }
                if (Telephone.ContainsAny(X509CertificateExtensions.GetDistinguishedNameIllegalCharacters(), StringComparison.Ordinal))
                {
                    throw new ArgumentException(String.Format("Die Telefonnummer enthält ein ungültiges Zeichen."));
                }
                Config.Common.Zertifikatsdienst.Settings settings = new Config.Common.Zertifikatsdienst.Settings();
                // Placeholders map Register to CN, FirstName to G, LastName to SN, Organisation to
                // O, Locality to L and Street to Street. For example, 12345, First, Last, Praxis,
                // Town and Main 1 give "CN=12345, G=First, SN=Last, O=Praxis, L=Town, Street=Main
                // 1".
                string subject = "CN={0}, G={1}, SN={2}, O={3}, L={4}, Street={5}";
                subject = String.Format(subject, Register, FirstName, LastName, Organisation, Locality, Street);
                // The helper's string result is stored as is. Request holds exactly what the
                // helper produced for this subject.
                Request = CertEnrollHelper.CreateRequest(subject);
                RequestDate = DateTime.Now;
                ClientMachineName = Environment.MachineName;
                // Same user-name rule as in CreateRenewRequest, and it must match the rule in
                // InstallRespone.
                if (String.IsNullOrEmpty(Environment.UserDomainName))
                {
                    ClientUserName = String.Format("{0}", Environment.UserName);
                }
                else
                {
                    ClientUserName = String.Format("{0}\\{1}", Environment.UserDomainName, Environment.UserName);
                }
                ClientOSVersion = EnvironmentHelper.GetOSFullInfo();
                // Unlike the renewal path, this marks a new request built from the composed
                // subject.
                RequestType = RequestType.Request;
                Status = RequestStatus.Requested;
                result = true;
            }
            catch (Exception)
            {
                // Rethrows unchanged, so validation messages and helper errors reach the caller as
                // raised.
                throw;
            }
            return result;

        }

        /// <summary>
        /// Importiert das ausgestellte Zertifikat in die Zertifikatsdatenbank
        /// </summary>
        public void InstallRespone()
        {
            // The checks run in order: status first, then machine, then user. The first failing
            // check throws InvalidOperationException, and Status stays as it was.
            try
            {
                // Only an Issued request can be installed; every other status is refused.
                if (Status != RequestStatus.Issued)
                {
                    throw new InvalidOperationException(String.Format("Das Zertifikat muss ausgestellt sein um es zu installieren."));
                }
                // Plain string inequality is ordinal and case-sensitive, so the stored machine
                // name must match Environment.MachineName exactly.
                if (ClientMachineName != Environment.MachineName)
                {
                    throw new InvalidOperationException(String.Format("Das Zertifikat wurde nicht von diesem PC angefordert."));
                }
                // Built with the same rule used when the request was created, so the same user on
                // the same domain gives the same text.
                string currentUserName = string.Empty;
                if (String.IsNullOrEmpty(Environment.UserDomainName))
                {
                    currentUserName = String.Format("{0}", Environment.UserName);
                }
                else
                {
                    currentUserName = String.Format("{0}\\{1}", Environment.UserDomainName, Environment.UserName);
                }
                // An exact, case-sensitive comparison. A different user, or the same user logged
                // in with or without a domain, is refused.
                if (ClientUserName != currentUserName)
                {
                    throw new InvalidOperationException(String.Format("Das Zertifikat passt nicht zu dem Windows-Benutzer der es angefordert hat."));
                }
                // Status moves to Installed only when the helper returns Installed. Any other
                // result leaves Status at Issued without an exception, so callers must check
                // Status afterwards. The method does not save the object; committing the change is
                // left to the session that owns it.
                if (CertEnrollHelper.InstallResponse(Response) == RequestStatus.Installed)
                {
                    Status = RequestStatus.Installed;
                }
            }
            catch (Exception)
            {
                // Rethrows unchanged, so callers see the original error from the checks or the
                // install helper.
                throw;
            }
        }

        #endregion
    }
}
